// Stand-in for the Codice merge library: writes the result of a merge whose changes all merge on their own, and
// picks the result encoding of three contributors (the side that changed the base's encoding wins).
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Codice.CM.Client.Differences.Merge
{
    public static class AutomaticMergeResultGenerator
    {
        public static void GenerateResultFile(
            MergeFileContent baseFile,
            MergeFileContent srcFile,
            MergeFileContent dstFile,
            FileConflicts conflicts,
            string resultFile,
            Encoding resultEncoding)
        {
            string result = conflicts.BuildResult(baseFile, srcFile, dstFile, new List<int>());
            File.WriteAllText(resultFile, result, resultEncoding ?? dstFile.Encoding);
        }
    }

    public static class MergeEncodingCalculator
    {
        public static Encoding CalculateResultEncoding(Encoding baseEncoding, Encoding srcEncoding, Encoding dstEncoding)
        {
            if (Equals(baseEncoding, dstEncoding))
                return srcEncoding;

            return dstEncoding;
        }
    }
}
