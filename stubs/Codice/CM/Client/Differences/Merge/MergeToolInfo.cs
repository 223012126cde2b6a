// Stand-in for the Codice merge tool library: the files a diff or merge tool is launched on (base, source and
// destination, each with its name and encoding), the result file and its encoding, the comparison method and options,
// how a merge was asked to be resolved, its progress among the merges of an operation, and where to report it.
using System.Text;

namespace Codice.CM.Client.Differences.Merge
{
    public enum MergeResolutionType
    {
        Pending,
        Partial,
        Automatic,
        CONFLICT,
        SMART_MERGE
    }

    public class MergeFileInfo
    {
        public string FileName { get; set; }
        public string SymbolicName { get; set; }
        public Encoding Encoding { get; set; }
    }

    public class MergeProgress
    {
        public string ProgressString { get; set; }
    }

    public class MergeToolInfo
    {
        public MergeFileInfo Base { get; set; } = new MergeFileInfo();
        public MergeFileInfo Left { get; set; } = new MergeFileInfo();
        public MergeFileInfo Right { get; set; } = new MergeFileInfo();
        public string ResultFile { get; set; }
        public Encoding ResultEncoding { get; set; }
        public ComparisonMethodTypes ComparisonMethod { get; set; }
        public bool IsReadOnly { get; set; }
        public bool AutoSave { get; set; }
        public bool bSplitConflictBlock { get; set; }
        public bool Automatic { get; set; }
        public MergeResolutionType MergeResolutionType { get; set; }
        public string SyntaxType { get; set; }
        public bool SilentMode { get; set; }
        public MergeProgress Progress { get; set; }
        public string ExtraInfo { get; set; }
        public string MergeInfoOutput { get; set; }
        public Encoding UserResultEncoding { get; set; }

        public static string GetLeftFileName(MergeToolInfo mergeToolInfo)
        {
            return mergeToolInfo.Left.FileName;
        }

        public static string GetBaseFileName(MergeToolInfo mergeToolInfo)
        {
            return mergeToolInfo.Base.FileName;
        }

        public static string GetRightFileName(MergeToolInfo mergeToolInfo)
        {
            return mergeToolInfo.Right.FileName;
        }
    }
}
