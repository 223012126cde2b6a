// Stand-in for the Codice model: a request to merge a branch, its status and the files its merge conflicts in.
namespace Codice.CM.Common
{
    public enum MergeRequestStatus
    {
        None,
        Open,
        InReview,
        Merged,
        Closed
    }

    public class MergeRequestInfo
    {
        public long BranchId { get; set; }
        public MergeRequestStatus Status { get; set; }
        public int ConflictedFiles { get; set; }
        public int FilesChangedOnBothSides { get; set; }
    }
}
