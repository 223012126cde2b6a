// Stand-in for PlasticGui's history list: an item's revisions, moves and removals, the newest first, sorted by date
// and filtered by text, branches and owners.
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.History
{
    public class HistoryRevisionList
    {
        public HistoryRevisionList(List<RepObjectInfo> revisions)
        {
            mAllRevisions = revisions.OrderByDescending(revision => revision.UtcTimeStamp).ToList();
            mRevisions = mAllRevisions;
        }

        public List<RepObjectInfo> GetRevisions()
        {
            return mRevisions;
        }

        public void Sort(string columnName, bool bAscending)
        {
            mAllRevisions = bAscending ?
                mAllRevisions.OrderBy(revision => revision.UtcTimeStamp).ToList() :
                mAllRevisions.OrderByDescending(revision => revision.UtcTimeStamp).ToList();
            mRevisions = mAllRevisions.Where(mRevisions.Contains).ToList();
        }

        public void Filter(
            Filter filter, List<string> columnNames, List<long> branchSelection, List<SEID> userSelection)
        {
            mRevisions = mAllRevisions
                .Where(revision => branchSelection == null || branchSelection.Contains(GetBranchId(revision)))
                .Where(revision => userSelection == null || userSelection.Any(user => user.Data == revision.Owner))
                .Where(revision => filter == null || filter.IsEmpty || GetTexts(revision).Any(filter.MatchFull))
                .ToList();
        }

        static long GetBranchId(RepObjectInfo revision)
        {
            HistoryRevision historyRevision = revision as HistoryRevision;

            if (historyRevision != null)
                return historyRevision.BranchId;

            MoveRealizationInfo move = revision as MoveRealizationInfo;

            return move != null ? move.DstDirRev.BranchId : ((RemovedRealizationInfo)revision).DirRev.BranchId;
        }

        static IEnumerable<string> GetTexts(RepObjectInfo revision)
        {
            yield return revision.Comment ?? string.Empty;
            yield return revision.Owner ?? string.Empty;
            yield return revision.LocalTimeStamp.ToString();

            HistoryRevision historyRevision = revision as HistoryRevision;

            if (historyRevision != null)
                yield return historyRevision.ChangeSet.ToString();
        }

        List<RepObjectInfo> mAllRevisions;
        List<RepObjectInfo> mRevisions;
    }
}
