// Stand-in for the Codice GUI model: what a line of a merge result came from (merged annotate), and one side of a
// reviewed difference (a revision in a repository and its spec, its owner, whether it is a merge, whether its content is local).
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
        public string Owner { get; set; }
        public string RevSpec
        {
            get { return Revision == null ? null : string.Format("revid:{0}@{1}", Revision.Id, Mount); }
        }
        public bool IsMergeType { get; set; }
        public bool bLocalData;
    }
}
