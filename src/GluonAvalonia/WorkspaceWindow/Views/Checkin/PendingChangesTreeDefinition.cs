/*
 * Builds the pieces of the pending-changes tree: columns, sort comparers, cell rendering, search
 * text, default expansion and default selection. Leaves are PendingChangeInfo items, grouped under
 * other nodes such as changelists. Columns are identified by their localized header text, which is
 * used both as a header and as the key for comparers and rendering. GetNodeKey gives each node a
 * string identity that the equality comparer and ExpandedNodesCache share, so two node objects
 * with the same key count as one node.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Avalonia.Controls;
using Avalonia.Media;

using Codice.Client.BaseCommands;

using AppUiFramework;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.CellPanels;

using PlasticGui;
using PlasticGui.WorkspaceWindow.PendingChanges;
using PlasticGui.WorkspaceWindow.PendingChanges.Changelists;

namespace GluonAvalonia.WorkspaceWindow.Views.Checkin
{
    internal static class PendingChangesTreeDefinition
    {
        internal static PlasticTableColumn[] BuildColumns(StackPanel itemsHeaderContent)
        {
            return new PlasticTableColumn[]
            {
                new PlasticTableColumn(PathColumn(), PATH_COLUMN_WIDTH, itemsHeaderContent,
                    PlasticTableColumn.Render.TextWithOwnerIcon),
                new PlasticTableColumn(StatusColumn(), STATUS_COLUMN_WIDTH, PlasticTableColumn.Render.Text)
            };
        }

        internal static Dictionary<string, IComparer<PendingChangeInfo>> BuildColumnComparers()
        {
            return new Dictionary<string, IComparer<PendingChangeInfo>>()
            {
                { PathColumn(), BuildPlasticTableComparer<PendingChangeInfo>.BuildStringComparer(
                    change => change.ChangeInfo.Path) },
                { StatusColumn(), BuildPlasticTableComparer<PendingChangeInfo>.BuildStringComparer(
                    change => change.ChangeInfo.Type.ToString()) }
            };
        }

        internal static Func<string, IPlasticTreeNode, PlasticTableCell> BuildCellRenderFunction(
            CheckablePlasticTableCell<IPlasticTreeNode>.OnCheckBoxClicked onCheckBoxClicked,
            Func<bool> isGroupInCategoriesEnabled)
        {
            return (columnName, node) =>
            {
                // Every column except the path column gets a plain text cell; the path column gets
                // a checkable cell with the node's check state and icon.
                if (columnName != PathColumn())
                    return new PlasticTableCell(GetColumnText(columnName, node), null,
                        PlasticTableCell.StyleType.Regular, PlasticTableCell.ColorType.Regular,
                        PlasticTableCell.Alignment.Left);

                return new CheckablePlasticTableCell<IPlasticTreeNode>(
                    CheckableItems.GetIsCheckedValue(node), GetColumnText(columnName, node), GetIcon(node),
                    PlasticTableCell.StyleType.Regular, PlasticTableCell.ColorType.Regular,
                    onCheckBoxClicked, null, null);
            };
        }

        internal static Func<IPlasticTreeNode, string> BuildSearchValueFunction()
        {
            return node => GetColumnText(PathColumn(), node);
        }

        internal static Func<IPlasticTree, IPlasticTreeNode, bool> BuildExpandFunction(
            ExpandedNodesCache expandedNodesCache)
        {
            // Pending-change leaves never expand. A group node expands when it is in the cache or
            // has at most 50 children, so a group of 50 opens by default and one of 51 stays
            // closed unless it is cached.
            return (tree, node) => !(node is PendingChangeInfo) &&
                (expandedNodesCache.IsNodeExpanded(node) || node.GetChildrenCount() <= NODES_TO_EXPAND);
        }

        internal static Func<IPlasticTreeNode, bool> BuildDefaultSelectionFunction()
        {
            // Only pending changes are eligible for default selection, never group nodes.
            return node => node is PendingChangeInfo;
        }

        internal static void UpdatePathInlinesInRealizedRows(TreeDataGrid tree)
        {
            // Only invalidates the grid's visual, which makes it redraw.
            tree.InvalidateVisual();
        }

        internal static string GetNodeKey(IPlasticTreeNode node)
        {
            // A change's key is its path. A changelist's key is the prefix "changelist:" plus its
            // name, so a changelist cannot share a key with a path. Any other node uses ToString,
            // and null gives an empty key.
            if (node is PendingChangeInfo change)
                return change.ChangeInfo.Path;

            if (node is ChangelistNode changelist)
                return "changelist:" + changelist.ChangelistInfo.Name;

            return node?.ToString() ?? string.Empty;
        }

        static string GetColumnText(string columnName, IPlasticTreeNode node)
        {
            PendingChangeInfo change = node as PendingChangeInfo;

            // A node that is not a change shows its changelist name, or its ToString, in the path
            // column and nothing in other columns.
            if (change == null)
                return columnName == PathColumn() ?
                    (node as ChangelistNode)?.ChangelistInfo.Name ?? node.ToString() : string.Empty;

            if (columnName == StatusColumn())
                return change.ChangeInfo.Type.ToString();

            return change.ChangeInfo.Path;
        }

        static IImage GetIcon(IPlasticTreeNode node)
        {
            PendingChangeInfo change = node as PendingChangeInfo;

            // Group nodes and directories get the directory icon; files get an icon chosen from
            // their file name.
            if (change == null || change.ChangeInfo.IsDirectory)
                return PlasticImages.GetDirectoryIcon();

            return PlasticImages.GetFileIcon(Path.GetFileName(change.ChangeInfo.Path));
        }

        static string PathColumn()
        {
            return PlasticLocalization.GetString(PlasticLocalization.Name.ConfigurationMappingPath);
        }

        static string StatusColumn()
        {
            return PlasticLocalization.GetString(PlasticLocalization.Name.StatusColumn);
        }

        internal class EqualityComparer : IEqualityComparer<IPlasticTreeNode>
        {
            /// <summary>
            /// Two nodes are equal when their keys match, and the hash is taken from the same key
            /// so the two stay consistent.
            /// </summary>
            bool IEqualityComparer<IPlasticTreeNode>.Equals(IPlasticTreeNode x, IPlasticTreeNode y)
            {
                return GetNodeKey(x) == GetNodeKey(y);
            }

            int IEqualityComparer<IPlasticTreeNode>.GetHashCode(IPlasticTreeNode obj)
            {
                return GetNodeKey(obj).GetHashCode();
            }
        }

        const int PATH_COLUMN_WIDTH = 500;
        const int STATUS_COLUMN_WIDTH = 150;
        /// <summary>
        /// Group nodes with at most this many children expand by default.
        /// </summary>
        const int NODES_TO_EXPAND = 50;
    }

    /// <summary>
    /// Remembers which nodes were expanded using their GetNodeKey strings, so the state survives
    /// when the tree is rebuilt with new node objects; expanding the same key twice is harmless.
    /// </summary>
    internal class ExpandedNodesCache
    {
        internal bool IsNodeExpanded(IPlasticTreeNode node)
        {
            return mExpanded.Contains(PendingChangesTreeDefinition.GetNodeKey(node));
        }

        internal void ExpandNode(IPlasticTreeNode node)
        {
            mExpanded.Add(PendingChangesTreeDefinition.GetNodeKey(node));
        }

        internal void CollapseNode(IPlasticTreeNode node)
        {
            mExpanded.Remove(PendingChangesTreeDefinition.GetNodeKey(node));
        }

        readonly HashSet<string> mExpanded = new HashSet<string>();
    }
}
