// Stand-in for the Codice client encodings: the UTF-8 encoding that writes no byte order mark.
using System.Text;

namespace Codice.Client.Common
{
    public static class EncodingManager
    {
        public static readonly Encoding UTF8WithoutBOM = new UTF8Encoding(false);
    }
}
