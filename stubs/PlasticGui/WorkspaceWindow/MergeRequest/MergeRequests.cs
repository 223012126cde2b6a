// Stand-in for PlasticGui's merge requests: a branch's merge requests loaded once from the local store, their status,
// and their health (conflicts known or likely).
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using Codice.LocalStore;

namespace PlasticGui.WorkspaceWindow.MergeRequest
{
    public static class MergeRequestHealth
    {
        public enum Status
        {
            Healthy,
            MostLikelyConflicts,
            WillConflict
        }

        public static Status Calculate(List<MergeRequestInfo> mergeRequests)
        {
            if (mergeRequests.Any(mergeRequest => mergeRequest.ConflictedFiles > 0))
                return Status.WillConflict;

            if (mergeRequests.Any(mergeRequest => mergeRequest.FilesChangedOnBothSides > 0))
                return Status.MostLikelyConflicts;

            return Status.Healthy;
        }
    }

    public class AsyncMergeRequestLoader
    {
        public RepositorySpec RepSpec { get { return mRepSpec; } }

        public AsyncMergeRequestLoader(RepositorySpec repSpec)
        {
            mRepSpec = repSpec;
        }

        public void RequestMergeRequestsForBranch(long branchId)
        {
            lock (mMergeRequests)
            {
                if (!mMergeRequests.ContainsKey(branchId))
                    mMergeRequests[branchId] = Store.Open().GetMergeRequests(mRepSpec, branchId);
            }
        }

        public List<MergeRequestInfo> GetMergeRequests(long branchId)
        {
            lock (mMergeRequests)
            {
                return mMergeRequests.TryGetValue(branchId, out List<MergeRequestInfo> result) ?
                    result : new List<MergeRequestInfo>();
            }
        }

        public MergeRequestStatus GetMergeRequestStatusForBranch(long branchId)
        {
            MergeRequestInfo first = GetMergeRequests(branchId).FirstOrDefault();
            return first == null ? MergeRequestStatus.None : first.Status;
        }

        public int GetAdditionalMergeRequestsCount(long branchId)
        {
            return GetMergeRequests(branchId).Count - 1;
        }

        readonly RepositorySpec mRepSpec;
        readonly Dictionary<long, List<MergeRequestInfo>> mMergeRequests =
            new Dictionary<long, List<MergeRequestInfo>>();
    }
}
