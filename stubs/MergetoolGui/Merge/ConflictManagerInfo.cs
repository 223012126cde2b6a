// Stand-in for the MergetoolGui library: a block of a merge as the merge tool shows it, the changed or conflicting
// lines of each contributor (source, base and destination), which of them the result holds and where it is shown.
using System.Collections.Generic;

using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Client.Differences.Merge;

namespace MergetoolGui.Merge
{
    public enum ContributorTypes
    {
        Src,
        Base,
        Dst,
        Result,
        Source = Src,
        Destination = Dst
    }

    public enum ContributorSelectorType
    {
        Source,
        Base,
        Destination,
        Result
    }

    public class ConflictManagerInfo
    {
        public FileConflict Conflict { get; }
        public List<ContributorManagerInfo> Contributors { get; }
        public ColorTextRegion ConflictRegion { get; internal set; }
        public int VirtualInitialPosition { get; internal set; }

        internal int VirtualEndPosition { get; set; }
        internal List<ContributorManagerInfo> SelectedContributors { get; } = new List<ContributorManagerInfo>();

        internal ConflictManagerInfo(
            FileConflict conflict, List<ContributorManagerInfo> contributors, ColorTextRegion conflictRegion)
        {
            Conflict = conflict;
            Contributors = contributors;
            ConflictRegion = conflictRegion;
        }

        internal bool ContainsVirtualLine(int virtualLine)
        {
            return virtualLine >= VirtualInitialPosition && virtualLine < VirtualEndPosition;
        }
    }

    public class ContributorManagerInfo
    {
        public ContributorTypes Type { get; }
        public bool Selected { get; internal set; }
        public int VirtualInitialPosition { get; internal set; }
        public ColorTextRegion ContributorDifferenceRegion { get; }

        public int RealInitialPosition
        {
            get { return ContributorDifferenceRegion.InitialLine + 1; }
        }

        public int NumRealLines
        {
            get { return ContributorDifferenceRegion.EndLine - ContributorDifferenceRegion.InitialLine; }
        }

        internal MergeFileContent File { get; }

        internal ContributorManagerInfo(ContributorTypes type, ColorTextRegion region, MergeFileContent file)
        {
            Type = type;
            ContributorDifferenceRegion = region;
            File = file;
        }

        internal string GetText()
        {
            return File.GetText(ContributorDifferenceRegion.InitialLine, NumRealLines);
        }
    }
}
