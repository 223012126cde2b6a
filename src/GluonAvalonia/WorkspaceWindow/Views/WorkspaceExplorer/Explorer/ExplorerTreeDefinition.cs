/*
 * Defines how the workspace explorer tree grid is laid out and how it behaves: its columns, its
 * sort comparers, how each cell is drawn, what text search matches, which nodes start expanded,
 * and when two nodes count as the same. Columns, comparers and the cell renderer are all tied
 * together by the same localized header strings, which serve as column names. Calculated fields
 * are fetched through a delegate at each use, so sorting and rendering always read the current
 * sizes and status loader. Nodes are identified by their workspace-relative path, both in AreEqual
 * and in the nested EqualityComparer, so equality and hashing agree.
 */
using System;
using System.Collections.Generic;

using Avalonia.Media;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.Theme;

using PlasticGui;
using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using Codice.Client.GameUI.Status;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Configuration;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Operations;

namespace GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    internal static class ExplorerTreeDefinition
    {
        internal const string NAME = "ExplorerTree";
        /// <summary>
        /// Items whose status is locked or retained use ITEM_LOCK_IMAGE_SIZE instead (see
        /// GetNodeIconHeight).
        /// </summary>
        public const double ITEM_IMAGE_SIZE = 16.0;
        public const double ITEM_LOCK_IMAGE_SIZE = 14.0;
        /// <summary>
        /// These indexes follow the column order in BuildColumns: item, then status, then size.
        /// </summary>
        internal const int ITEM_COLUMN_INDEX = 0;
        internal const int STATUS_COLUMN_INDEX = 1;
        internal const int SIZE_COLUMN_INDEX = 2;

        /// <summary>
        /// The status icon is drawn square, with this value as both its width and its height.
        /// </summary>
        const double STATUS_IMAGE_SIZE = 11.0;
        const int ITEM_COLUMN_WIDTH = 400;
        const int STATUS_COLUMN_WIDTH = 266;
        const int SIZE_COLUMN_WIDTH = 100;
        const int DATE_MODIFIED_COLUMN_WIDTH = 160;
        const int LAST_EDITED_BY_COLUMN_WIDTH = 200;
        const int CHANGESET_NUMBER_COLUMN_WIDTH = 90;

        /// <summary>
        /// The order of this array fixes the grid's column indexes: item, status and size must stay
        /// first, second and third for the *_COLUMN_INDEX constants and for
        /// RedrawColumnInRealizedRows. Each header string is also a key in BuildColumnComparers and
        /// the column name passed to the cell render function.
        /// </summary>
        internal static PlasticTableColumn[] BuildColumns()
        {
            return new PlasticTableColumn[]
            {
                new PlasticTableColumn(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.ItemColumn),
                    ITEM_COLUMN_WIDTH,
                    PlasticTableColumn.Render.LEFT),
                new PlasticTableColumn(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.StatusColumn),
                    STATUS_COLUMN_WIDTH,
                    PlasticTableColumn.Render.CENTER),
                new PlasticTableColumn(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.SizeColumn),
                    SIZE_COLUMN_WIDTH,
                    PlasticTableColumn.Render.RIGHT),
                new PlasticTableColumn(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.DateModifiedColumn),
                    DATE_MODIFIED_COLUMN_WIDTH,
                    PlasticTableColumn.Render.RIGHT),
                new PlasticTableColumn(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.ChangesetNumberColumn),
                    CHANGESET_NUMBER_COLUMN_WIDTH,
                    PlasticTableColumn.Render.RIGHT),
                new PlasticTableColumn(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.LastEditedByColumn),
                    LAST_EDITED_BY_COLUMN_WIDTH,
                    PlasticTableColumn.Render.RIGHT)
            };
        }

        /// <summary>
        /// Maps each localized header to a comparer built from a column type and a key selector on
        /// the wrapped node. The keys must match the headers from BuildColumns exactly, or that
        /// column gets no entry here.
        /// </summary>
        internal static Dictionary<
            string,
            System.Collections.Generic.IComparer<ExplorerTreeViewNode>>
                BuildColumnComparers(System.Func<WkExplorerCalculatedFields> getCalculatedFields)
        {
            return new Dictionary<
                string, System.Collections.Generic.IComparer<ExplorerTreeViewNode>>()
            {
                { PlasticLocalization.GetString(PlasticLocalization.Name.ItemColumn),
                    BuildPlasticTableComparer<ExplorerTreeViewNode>.Build(
                        PlasticTableColumn.Type.PATH,
                        e => e.Node) },

                { PlasticLocalization.GetString(PlasticLocalization.Name.StatusColumn),
                    BuildPlasticTableComparer<ExplorerTreeViewNode>.Build(
                        PlasticTableColumn.Type.STATUS,
                        e => e.Node) },

                { PlasticLocalization.GetString(PlasticLocalization.Name.SizeColumn),
                    BuildPlasticTableComparer<ExplorerTreeViewNode>.Build(
                        PlasticTableColumn.Type.NUMERIC,
                        e =>
                        {
                            // The delegate is called on each key extraction, so a sort uses
                            // whatever sizes are calculated at that moment.
                            CalculatedSizes calculatedSizes =
                                getCalculatedFields().GetCalculatedSizes();

                            // Until calculated sizes exist, the node's own size is the sort key;
                            // after that, the calculated size for the node is used.
                            if (calculatedSizes == null)
                                return e.Node.GetSize();

                            return calculatedSizes.GetSize(e.Node);
                        }) },
                { PlasticLocalization.GetString(PlasticLocalization.Name.DateModifiedColumn),
                    BuildPlasticTableComparer<ExplorerTreeViewNode>.Build(
                        PlasticTableColumn.Type.DATE,
                        e => e.Node.RevInfo != null
                            ? e.Node.RevInfo.UtcTimeStamp
                            : e.Node.Timestamp) },

                { PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetNumberColumn),
                    BuildPlasticTableComparer<ExplorerTreeViewNode>.Build(
                        PlasticTableColumn.Type.NUMERIC,
                        e => e.Node.RevInfo == null
                            ? -1
                            : e.Node.RevInfo.Changeset) },

                { PlasticLocalization.GetString(PlasticLocalization.Name.LastEditedByColumn),
                    BuildPlasticTableComparer<ExplorerTreeViewNode>.Build(
                        PlasticTableColumn.Type.STRING,
                        e => ConfigurationTreeInfoView.GetNodeOwner(e.Node)) }
            };
        }

        /// <summary>
        /// Returns a renderer that is called with a column name and a node for each cell. It picks
        /// the layout by comparing the name with localized headers. The item column gets text plus
        /// the node icon at a status-dependent height. The status column gets small text with a
        /// square status icon, aligned left. Every other column gets small text only; the size
        /// column is right-aligned and all the rest are left-aligned.
        /// </summary>
        internal static System.Func<string, IPlasticTreeNode, PlasticTableCell> BuildCellRenderFunction(
            WorkspaceInfo wkInfo,
            System.Func<WkExplorerCalculatedFields> getCalculatedFields)
        {
            return (columnName, node) =>
            {
                bool isItemColumn = columnName == PlasticLocalization.GetString(
                    PlasticLocalization.Name.ItemColumn);
                bool isStatusColumn = columnName == PlasticLocalization.GetString(
                    PlasticLocalization.Name.StatusColumn);

                // Fetched once per cell and reused for the text and the icon, so both come from
                // the same calculated-fields object.
                WkExplorerCalculatedFields wkExplorerCalculatedFields =
                    getCalculatedFields();

                string text = ConfigurationTreeInfoView.GetColumnText(
                    ((ExplorerTreeViewNode)node).Node,
                    wkExplorerCalculatedFields,
                    columnName);

                if (isItemColumn)
                {
                    return new PlasticTableCell(
                        text,
                        GetNodeIcon(
                            wkInfo,
                            (ExplorerTreeViewNode)node,
                            wkExplorerCalculatedFields),
                        GetNodeIconHeight(
                            (ExplorerTreeViewNode)node,
                            wkExplorerCalculatedFields),
                        PlasticTableCell.StyleType.Regular);
                }

                if (isStatusColumn)
                {
                    return new PlasticTableCell(
                        text,
                        GetStatusIcon(((ExplorerTreeViewNode)node)),
                        STATUS_IMAGE_SIZE,
                        STATUS_IMAGE_SIZE,
                        PlasticTableCell.StyleType.Small,
                        PlasticTableCell.ColorType.Normal,
                        PlasticTableCell.Alignment.Left);
                }

                return new PlasticTableCell(
                    text,
                    PlasticTableCell.StyleType.Small,
                    columnName == PlasticLocalization.GetString(PlasticLocalization.Name.SizeColumn)
                        ? PlasticTableCell.Alignment.Right
                        : PlasticTableCell.Alignment.Left);
            };
        }

        /// <summary>
        /// Search matches only the item column's text, computed the same way the item cell shows
        /// it.
        /// </summary>
        internal static System.Func<IPlasticTreeNode, string> BuildSearchValueFunction(
            System.Func<WkExplorerCalculatedFields> getCalculatedFields)
        {
            return (node) =>
                {
                    WkExplorerCalculatedFields wkExplorerCalculatedFields =
                        getCalculatedFields();

                    return ConfigurationTreeInfoView.GetColumnText(
                        ((ExplorerTreeViewNode)node).Node,
                        wkExplorerCalculatedFields,
                        PlasticLocalization.GetString(PlasticLocalization.Name.ItemColumn));
                };
        }

        /// <summary>
        /// Returns a predicate that decides whether a node starts expanded. The root always does.
        /// Any other node does only if its RelativePath equals one of the cached expanded paths
        /// exactly; string.Equals is ordinal and case-sensitive. For example, a cache holding "src"
        /// expands the node whose RelativePath is "src", but not "Src". Each call scans the whole
        /// cache.
        /// </summary>
        internal static System.Func<IPlasticTree, IPlasticTreeNode, bool> BuildExpandRootFunction(
            ExpandedPathsCache expandedPathsCache)
        {
            return (tree, node) =>
            {
                if(AreEqual(((ExplorerTree)tree).GetRootNode(), node))
                    return true;

                foreach (string expandedPath in expandedPathsCache.GetExpandedPaths())
                {
                    if(((ExplorerTreeViewNode)node).RelativePath.Equals(expandedPath))
                        return true;
                }

                return false;
            };
        }

        /// <summary>
        /// Two nulls are equal and a single null is unequal. Otherwise the RelativePath values are
        /// compared with ordinal, case-sensitive string.Equals. Both arguments must be
        /// ExplorerTreeViewNode instances, or the cast throws.
        /// </summary>
        internal static bool AreEqual(IPlasticTreeNode x, IPlasticTreeNode y)
        {
            if(x == null || y == null)
                return x == y;

            return ((ExplorerTreeViewNode)x).RelativePath.Equals(
                ((ExplorerTreeViewNode)y).RelativePath);
        }

        /// <summary>
        /// Joins the workspace client path with the node's relative path, so the icon lookup and
        /// the cut check both use the on-disk path. A node whose full path is marked as cut by a
        /// move operation gets a semi-transparent copy of its icon.
        /// </summary>
        internal static IImage GetNodeIcon(
            WorkspaceInfo wkInfo,
            ExplorerTreeViewNode node,
            WkExplorerCalculatedFields wkExplorerCalculatedFields)
        {
            string fullPath = Codice.Client.Common.WorkspacePath.ConcatWorkspacePath(
                wkInfo.ClientPath,
                node.RelativePath
            );

            IImage iconImage = ConfigurationTreeNodeIcon.GetIcon(
                node.Node,
                fullPath,
                wkExplorerCalculatedFields.GetStatusLoader()
            );

            if (MoveOperation.IsPathCut(fullPath))
                return PlasticImages.GetSemiTransparentIcon(iconImage);

            return iconImage;
        }

        /// <summary>
        /// A null status, meaning not loaded or unknown, gives the full 16 size; a locked or
        /// retained status gives 14.
        /// </summary>
        internal static double GetNodeIconHeight(
            ExplorerTreeViewNode node, WkExplorerCalculatedFields wkExplorerCalculatedFields)
        {
            LocalConfigurationNodeStatus nodeStatus =
                wkExplorerCalculatedFields.GetStatusLoader().GetStatus(node.Node);

            if (nodeStatus == null)
                return ITEM_IMAGE_SIZE;

            return nodeStatus.IsLocked || nodeStatus.IsRetained ?
                ITEM_LOCK_IMAGE_SIZE : ITEM_IMAGE_SIZE;
        }

        /// <summary>
        /// Returns null when the node has no VFS state; callers treat null as no icon. Otherwise
        /// HydratedFromCloud selects the StatusDehydrated image and every other state selects
        /// StatusCloud, both tinted with the text color brush.
        /// </summary>
        internal static IImage GetStatusIcon(ExplorerTreeViewNode node)
        {
            if (node.VfsFileState == VfsFileState.None)
                return null;

            PlasticImages.Name imageName = node.VfsFileState ==
                VfsFileState.HydratedFromCloud ?
                    PlasticImages.Name.StatusDehydrated :
                    PlasticImages.Name.StatusCloud;

            return PlasticImages.GetImage(imageName, ThemeBrushes.Name.ColorText);
        }

        /// <summary>
        /// Compares nodes with AreEqual and hashes the same RelativePath string, so equal nodes
        /// always hash equally. GetHashCode casts its argument, so it throws on null or on a node
        /// of another type.
        /// </summary>
        internal class EqualityComparer : IEqualityComparer<IPlasticTreeNode>
        {
            public bool Equals(IPlasticTreeNode x, IPlasticTreeNode y)
            {
                return ExplorerTreeDefinition.AreEqual(x, y);
            }

            public int GetHashCode(IPlasticTreeNode obj)
            {
                return ((ExplorerTreeViewNode)obj).RelativePath.GetHashCode();
            }
        }
    }
}
