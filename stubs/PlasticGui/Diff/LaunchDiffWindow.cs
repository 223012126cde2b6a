// Stand-in for PlasticGui's diff window launch: what the program is asked to diff on its command line (a branch, a
// changeset or shelve, two changesets, two labels) and the launcher that opens a diff window for it.
using Codice.CM.Common;

using PlasticGui.LaunchDiffParameters;

namespace PlasticGui.LaunchDiffParameters
{
    public class BranchDiff
    {
        public RepositoryInfo RepInfo { get; set; }
        public BranchInfo BranchInfo { get; set; }
    }

    public class ChangesetDiff
    {
        public RepositoryInfo RepInfo { get; set; }
        public ChangesetInfo ChangesetInfo { get; set; }
    }

    public class TwoChangesetsDiff
    {
        public RepositoryInfo RepInfo { get; set; }
        public ChangesetInfo SourceChangesetInfo { get; set; }
        public ChangesetInfo DestinationChangesetInfo { get; set; }
    }

    public class TwoLabelsDiff
    {
        public RepositoryInfo RepInfo { get; set; }
        public MarkerInfo SourceLabelInfo { get; set; }
        public MarkerInfo DestinationLabelInfo { get; set; }
    }
}

namespace PlasticGui.Diff.LaunchDiffWindow
{
    public interface ILauncher
    {
        void LaunchBranchDiff(BranchDiff brParams);
        void LaunchChangesetDiff(ChangesetDiff csParams);
        void LaunchShelvesetDiff(ChangesetDiff csParams);
        void LaunchTwoChangesetDiff(TwoChangesetsDiff csParams);
        void LaunchTwoLabelsDiff(TwoLabelsDiff lbParams);
    }
}
