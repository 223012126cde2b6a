// Stand-in for the MergetoolGui library: builds what a diff tool works on from its command line options, -s/-d the
// source and destination files, -sn/-dn their names, -e the encoding, -i the comparison method and -ro a read-only
// destination; a merge adds -b/-bn the base, -r the result file, -a automatic and -silent.
using System.Collections.Specialized;
using System.Text;

using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.Merge;

namespace MergetoolGui.Merge
{
    public static class MergeToolInfoCreator
    {
        public static MergeToolInfo BuildMergeToolInfo(string[] args, bool bIsMerge)
        {
            StringDictionary commands = Codice.Client.Commands.CommandLineArguments.ParseCommands(args, 0);
            Encoding encoding = GetEncoding(commands["e"]);

            ComparisonMethod.TryGetTypeFromString(commands["i"], out ComparisonMethodTypes comparisonMethod);

            return new MergeToolInfo
            {
                Base = BuildContributor(commands["b"], commands["bn"], encoding),
                Left = BuildContributor(commands["s"], commands["sn"], encoding),
                Right = BuildContributor(commands["d"], commands["dn"], encoding),
                ResultFile = commands["r"],
                ComparisonMethod = comparisonMethod,
                Automatic = commands.ContainsKey("a"),
                SilentMode = commands.ContainsKey("silent"),
                ExtraInfo = commands["extrainfofile"]
            };
        }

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
