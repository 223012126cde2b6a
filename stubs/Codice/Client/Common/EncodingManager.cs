// Stand-in for the Codice client encodings: the UTF-8 encoding that writes no byte order mark, the default one, and the
// encodings offered in the preferences (the predefined ones, then the system's) and the one a name stands for.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Codice.Client.Common
{
    public static class EncodingManager
    {
        public static readonly Encoding UTF8WithoutBOM = new UTF8Encoding(false);
        public static readonly Encoding DefaultEncoding = UTF8WithoutBOM;

        public static List<string> GetEncodingValues()
        {
            return PREDEFINED_ENCODINGS.Concat(Encoding.GetEncodings()
                .Select(info => info.Name)
                .Where(name => !IsPredefinedEncoding(name))
                .OrderBy(name => name)).ToList();
        }

        public static Encoding GetEncodingFromType(string encodingName)
        {
            if (string.IsNullOrEmpty(encodingName) || encodingName.Equals("NONE", StringComparison.OrdinalIgnoreCase))
                return DefaultEncoding;

            if (encodingName.Equals("UNICODE", StringComparison.OrdinalIgnoreCase))
                return Encoding.Unicode;

            return Encoding.GetEncoding(encodingName);
        }

        public static bool IsPredefinedEncoding(string encodingName)
        {
            return PREDEFINED_ENCODINGS.Contains(encodingName, StringComparer.OrdinalIgnoreCase);
        }

        static readonly string[] PREDEFINED_ENCODINGS = { "NONE", "ASCII", "UNICODE", "UTF-8", "UTF-32" };
    }
}
