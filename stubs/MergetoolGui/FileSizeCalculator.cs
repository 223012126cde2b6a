// Stand-in for the MergetoolGui library: the size of the largest of some files, to leave very big texts unhighlighted.
using System.IO;

namespace MergetoolGui
{
    public static class FileSizeCalculator
    {
        public static long GetMaxFileSize(string[] files)
        {
            long result = 0;

            foreach (string file in files)
            {
                if (!string.IsNullOrEmpty(file) && File.Exists(file))
                    result = System.Math.Max(result, new FileInfo(file).Length);
            }

            return result;
        }
    }
}
