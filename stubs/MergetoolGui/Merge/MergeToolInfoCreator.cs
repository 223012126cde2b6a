// Stand-in for the MergetoolGui library: builds what a diff tool works on from its command line options, -s/-d the
// source and destination files, -sn/-dn their names, -e the encoding, -i the comparison method and -ro a read-only
// destination.
using System.Collections.Specialized;
using System.Text;

using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.Merge;

namespace MergetoolGui.Merge
{
    public static class MergeToolInfoCreator
    {
        public static MergeToolInfo GetMergeToolInfo(StringDictionary commands, bool bIsDiff)
        {
            Encoding encoding = GetEncoding(commands["e"]);

            ComparisonMethod.TryGetTypeFromString(commands["i"], out ComparisonMethodTypes comparisonMethod);

            MergeToolInfo result = new MergeToolInfo
            {
                Left = BuildContributor(commands["s"], commands["sn"], encoding),
                Right = BuildContributor(commands["d"], commands["dn"], encoding),
                ComparisonMethod = comparisonMethod,
                IsReadOnly = commands.ContainsKey("ro")
            };

            if (string.IsNullOrEmpty(result.Left.FileName) || string.IsNullOrEmpty(result.Right.FileName))
                throw new System.ArgumentException("The source (-s) and destination (-d) files are required.");

            return result;
        }

        static MergeFileInfo BuildContributor(string fileName, string symbolicName, Encoding encoding)
        {
            return new MergeFileInfo
            {
                FileName = fileName,
                SymbolicName = symbolicName,
                Encoding = encoding
            };
        }

        static Encoding GetEncoding(string name)
        {
            return string.IsNullOrEmpty(name) || name == "none" ? null : Encoding.GetEncoding(name);
        }
    }
}
