// Stand-in for the Codice client encodings: the UTF-8 encoding that writes no byte order mark, the default one.
using System.Text;

namespace Codice.Client.Common
{
    public static class EncodingManager
    {
        public static readonly Encoding UTF8WithoutBOM = new UTF8Encoding(false);
        public static readonly Encoding DefaultEncoding = UTF8WithoutBOM;
    }
}
