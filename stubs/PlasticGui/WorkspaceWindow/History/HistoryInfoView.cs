// Stand-in for PlasticGui's history view logic: the text of a history entry's column (a revision, a move or a removal).
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.History
{
    public static class HistoryInfoView
    {
        public static string GetColumnText(string wkPath, RepositorySpec repSpec, RepObjectInfo revision, string columnName)
        {
            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetColumn))
                return GetChangesetDirRevision(revision).Changeset.ToString();

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.DateColumn))
                return revision.LocalTimeStamp.ToString();

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.OwnerColumn))
                return Plastic.API.GetUserName(repSpec.Server, revision.Owner);

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.CommentColumn))
                return revision.Comment;

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.BranchColumn))
                return BranchInfoCache.GetBranch(repSpec, GetChangesetDirRevision(revision).BranchId).Name;

            return string.Empty;
        }

        static RevisionInfo GetChangesetDirRevision(RepObjectInfo revision)
        {
            HistoryRevision historyRevision = revision as HistoryRevision;

            if (historyRevision != null)
            {
                RevisionInfo result = new RevisionInfo();
                result.Changeset = historyRevision.ChangeSet;
                result.BranchId = historyRevision.BranchId;
                return result;
            }

            MoveRealizationInfo move = revision as MoveRealizationInfo;

            return move != null ? move.DstDirRev : ((RemovedRealizationInfo)revision).DirRev;
        }
    }
}
