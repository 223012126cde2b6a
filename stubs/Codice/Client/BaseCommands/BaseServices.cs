// Stand-in for the Codice client base commands: the encoding of a file, from its byte order mark or else the given one, and file sizes as text.
using System.IO;
using System.Text;

using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    public static class BaseServices
    {
        public static string GetFileSizeStr(long size)
        {
            string[] units = { "bytes", "KB", "MB", "GB", "TB" };
            double value = size;
            int unit = 0;

            while (value >= 1024 && unit < units.Length - 1)
            {
                value /= 1024;
                unit++;
            }

            return unit == 0 ?
                string.Format("{0} {1}", size, units[0]) :
                string.Format("{0:0.##} {1}", value, units[unit]);
        }

        public static Encoding CalcFileEncoding(string path, Encoding defaultEncoding)
        {
            Encoding encoding = defaultEncoding ?? EncodingManager.UTF8WithoutBOM;

            if (!File.Exists(path))
                return encoding;

            using (StreamReader reader = new StreamReader(path, encoding, true))
            {
                reader.Peek();
                return reader.CurrentEncoding;
            }
        }
    }
}
