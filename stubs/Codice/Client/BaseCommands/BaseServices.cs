// Stand-in for the Codice client base commands: the encoding of a file, from its byte order mark or else the given one.
using System.IO;
using System.Text;

using Codice.Client.Common;

namespace Codice.Client.BaseCommands
{
    public static class BaseServices
    {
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
