// Stand-in for PlasticGui's repository browser columns: the text of an item's column (name, size, type: directory or extension, branch, changeset, owner, date, repository) and their order.
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands;
using Codice.CM.Common;
using Codice.CM.Common.Tree;

namespace PlasticGui.WorkspaceWindow.BrowseRepository
{
    public static class BrowseRepositoryInfoView
    {
        public static bool IsDirectory(TreeNode node)
        {
            return node.IsDirectory();
        }

        public static string GetColumnText(TreeNode node, RepositorySpec repSpec, string columnName)
        {
            if (columnName == Column(PlasticLocalization.Name.ColumnSize))
                return node.IsDirectory() ? string.Empty : BaseServices.GetFileSizeStr(node.RevInfo.Size);

            if (columnName == Column(PlasticLocalization.Name.ColumnType))
                return node.IsDirectory() ?
                    Column(PlasticLocalization.Name.Directory) : Path.GetExtension(node.Name).TrimStart('.');

            if (columnName == Column(PlasticLocalization.Name.ColumnBranch))
                return BranchInfoCache.GetLoadedBranchName(repSpec, node.RevInfo.BranchId);

            if (columnName == Column(PlasticLocalization.Name.ColumnChangeset))
                return node.RevInfo.Changeset.ToString();

            if (columnName == Column(PlasticLocalization.Name.Owner))
                return node.RevInfo.Owner;

            if (columnName == Column(PlasticLocalization.Name.ColumnDate))
                return node.RevInfo.LocalTimeStamp.ToString();

            if (columnName == Column(PlasticLocalization.Name.ColumnRepository))
                return repSpec.ToString();

            return node.Name;
        }

        internal static int Compare(TreeNode x, TreeNode y, RepositorySpec repSpec, string columnName)
        {
            if (x.IsDirectory() != y.IsDirectory())
                return y.IsDirectory().CompareTo(x.IsDirectory());

            if (columnName == Column(PlasticLocalization.Name.ColumnSize))
                return x.RevInfo.Size.CompareTo(y.RevInfo.Size);

            if (columnName == Column(PlasticLocalization.Name.ColumnChangeset))
                return x.RevInfo.Changeset.CompareTo(y.RevInfo.Changeset);

            if (columnName == Column(PlasticLocalization.Name.ColumnDate))
                return x.RevInfo.UtcTimeStamp.CompareTo(y.RevInfo.UtcTimeStamp);

            return StringComparer.OrdinalIgnoreCase.Compare(
                GetColumnText(x, repSpec, columnName), GetColumnText(y, repSpec, columnName));
        }

        static string Column(PlasticLocalization.Name name)
        {
            return PlasticLocalization.GetString(name);
        }
    }

    public class BrowseRepositoryTreeNodeComparer : IComparer<BrowseRepositoryTreeNode>
    {
        public BrowseRepositoryTreeNodeComparer(string columnName)
        {
            mColumnName = columnName;
        }

        int IComparer<BrowseRepositoryTreeNode>.Compare(BrowseRepositoryTreeNode x, BrowseRepositoryTreeNode y)
        {
            return BrowseRepositoryInfoView.Compare(x.Node, y.Node, x.RepSpec, mColumnName);
        }

        readonly string mColumnName;
    }
}
