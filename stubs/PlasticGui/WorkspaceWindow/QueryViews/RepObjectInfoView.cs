// Stand-in for PlasticGui's query views: the text of a repository object's column, by the column's shown name.
using System;
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.QueryViews
{
    public static class RepObjectInfoView
    {
        public static RepObjectInfo GetRepObjectInfo(object objectInfo)
        {
            ViewQueryResult.ExtendedRepObjectInfo extended = objectInfo as ViewQueryResult.ExtendedRepObjectInfo;

            return extended != null ? extended.RepObjectInfo : (RepObjectInfo)objectInfo;
        }

        public static bool IsHighlighted(object highlightedTag, object objectInfo)
        {
            return highlightedTag != null && GetRepObjectInfo(highlightedTag).Equals(GetRepObjectInfo(objectInfo));
        }

        public static string GetColumnText(RepositorySpec repSpec, RepObjectInfo repObject, string columnName)
        {
            foreach (KeyValuePair<PlasticLocalization.Name, ColumnText> column in mColumns)
            {
                if (PlasticLocalization.GetString(column.Key) == columnName)
                    return column.Value(repSpec, repObject);
            }

            return string.Empty;
        }

        static string GetNumber(RepositorySpec repSpec, RepObjectInfo repObject)
        {
            ChangesetInfo changeset = repObject as ChangesetInfo;

            return Math.Abs(changeset != null ? changeset.ChangesetId : repObject.Id).ToString();
        }

        static string GetOwner(RepositorySpec repSpec, RepObjectInfo repObject)
        {
            return Plastic.API.GetUserName(repSpec?.Server, repObject.Owner);
        }

        static string GetChangeset(RepositorySpec repSpec, RepObjectInfo repObject)
        {
            RemovedRealizationInfo removed = repObject as RemovedRealizationInfo;

            return removed != null ? removed.DirRev.Changeset.ToString() : GetNumber(repSpec, repObject);
        }

        static string GetBranch(RepositorySpec repSpec, RepObjectInfo repObject)
        {
            RemovedRealizationInfo removed = repObject as RemovedRealizationInfo;
            long branchId = removed != null ? removed.DirRev.BranchId : ((ChangesetInfo)repObject).BranchId;

            return BranchInfoCache.GetBranch(repSpec, branchId).Name;
        }

        delegate string ColumnText(RepositorySpec repSpec, RepObjectInfo repObject);

        static readonly Dictionary<PlasticLocalization.Name, ColumnText> mColumns =
            new Dictionary<PlasticLocalization.Name, ColumnText>
            {
                { PlasticLocalization.Name.IdColumn, GetNumber },
                { PlasticLocalization.Name.ReviewIDColumn, GetNumber },
                { PlasticLocalization.Name.ShelveColumn, GetNumber },
                { PlasticLocalization.Name.OwnerColumn, GetOwner },
                { PlasticLocalization.Name.ShelveOwnerColumn, GetOwner },
                { PlasticLocalization.Name.CreatedByColumn, GetOwner },
                { PlasticLocalization.Name.CommentColumn, (rep, obj) => obj.Comment },
                { PlasticLocalization.Name.CreationDateColumn, (rep, obj) => obj.LocalTimeStamp.ToString() },
                { PlasticLocalization.Name.GUIDColumn, (rep, obj) => obj.GUID.ToString() },
                { PlasticLocalization.Name.RepositoryColumn, (rep, obj) => rep?.ToString() },
                { PlasticLocalization.Name.ItemColumn, (rep, obj) => ((RemovedRealizationInfo)obj).CmPath },
                { PlasticLocalization.Name.RemovedDateColumn, (rep, obj) => obj.LocalTimeStamp.ToString() },
                { PlasticLocalization.Name.DateModifiedColumn, (rep, obj) => obj.LocalTimeStamp.ToString() },
                { PlasticLocalization.Name.ChangesetColumn, GetChangeset },
                { PlasticLocalization.Name.BranchButton, GetBranch },
                { PlasticLocalization.Name.NameHeader, (rep, obj) => ((ObjectInfo)obj).Name },
                { PlasticLocalization.Name.Repository, (rep, obj) => rep?.ToString() },
                { PlasticLocalization.Name.CreatedBy, GetOwner },
                { PlasticLocalization.Name.CreationDate, (rep, obj) => obj.LocalTimeStamp.ToString() },
                { PlasticLocalization.Name.Comment, (rep, obj) => obj.Comment },
            };
    }
}
