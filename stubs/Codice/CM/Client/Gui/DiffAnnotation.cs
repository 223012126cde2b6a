// Stand-in for the Codice GUI model: what a line of a merge result came from (merged annotate), and one side of a
// reviewed difference (a revision in a repository, whether it is a merge, whether its content is local).
using Codice.CM.Common;

namespace Codice.CM.Client.Gui
{
    public enum DiffAnnotation
    {
        None,
        BranchChanges,
        ConflictChanges,
        MergedChanges
    }

    public class CodeReviewData
    {
        public RepositorySpec Mount { get; set; }
        public RevisionInfo Revision { get; set; }
        public bool IsMergeType { get; set; }
        public bool bLocalData;
    }
}
