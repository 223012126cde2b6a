// Stand-in for the Codice semantic merge library: temporary files for the texts handed to a diff tool.
using System.IO;

namespace Codice.CM.SemanticMerge
{
    public static class TmpFSHelper
    {
        public static string GetTmpFilePathWithExtension(string extension)
        {
            return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);
        }

        public static void DeleteTmpFile(string path)
        {
            if (File.Exists(path))
                File.Delete(path);
        }
    }
}
