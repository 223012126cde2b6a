// Stand-in for PlasticGui's method history list: the text of a method revision's column, by the column's shown name,
// that the list's filter matches.
using Codice.CM.Common;

using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.MethodHistory;

namespace PlasticGui.Gluon
{
    public static class MethodHistoryInfoView
    {
        public static string GetColumnText(
            string wkPath, RepositorySpec repSpec, MethodHistoryRevision revision, string columnName)
        {
            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.FilterColumnComment))
                return revision.Comment;

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.FilterColumnOwner))
                return Plastic.API.GetUserName(repSpec.Server, revision.Owner);

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.FilterColumnDate))
                return revision.Date.ToString();

            return string.Format("cs:{0}@{1}", revision.Changeset,
                BranchInfoCache.GetProtectedBranchName(repSpec, revision.Revision.BranchId));
        }
    }
}
