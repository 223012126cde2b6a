/*
 * Defines how incoming changes are shown in a generic tree table: the columns, the sort comparers
 * for each column, the cell renderer, the search text, the expansion and default-selection rules,
 * and node equality. Columns, comparers and the renderer are all keyed by the same localized
 * header strings, so a header's text is what links a column to its comparer and to its rendering
 * branch. The path column is declared first and is the only checkable, icon-bearing column, and
 * the refresh of moved-path colours in visible rows reads column index 0 on that basis. Conflict
 * helpers give the conflicts category a success or error colour and bold the conflict currently in
 * focus.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using Avalonia.VisualTree;
using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Common;

using AppUiFramework;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.DataGrid.Tree;

using PlasticGui;
using PlasticGui.Gluon.WorkspaceWindow.Views.IncomingChanges;

using PlasticAvalonia.WorkspaceWindow.Views;

namespace GluonAvalonia.WorkspaceWindow.Views.IncomingChanges
{
    internal static class IncomingChangesTreeDefinition
    {
        internal const string NAME = "IncomingChangesTree";
        /// <summary>
        /// Initial column widths handed to PlasticTableColumn; path and comment get the widest
        /// columns.
        /// </summary>
        const int PATH_COLUMN_WIDTH = 500;
        const int LAST_EDITED_BY_COLUMN_WIDTH = 200;
        const int SIZE_COLUMN_WIDTH = 70;
        const int DATE_MODIFIED_COLUMN_WIDTH = 250;
        const int COMMENT_COLUMN_WIDTH = 400;
        /// <summary>
        /// A non-conflict category starts expanded only while it has at most this many children; 10
        /// expands, 11 stays collapsed.
        /// </summary>
        const int NODES_TO_EXPAND_CATEGORY = 10;

        /// <summary>
        /// Column order sets the column index: path is index 0, and only it gets the header content
        /// panel and the owner-icon renderer.
        /// </summary>
        internal static PlasticTableColumn[] BuildColumns(StackPanel itemsHeaderContent)
        {
            PlasticTableColumn[] columns = new PlasticTableColumn[]
            {
                new PlasticTableColumn(PlasticLocalization.GetString(PlasticLocalization.Name.ConfigurationMappingPath),
                    PATH_COLUMN_WIDTH, itemsHeaderContent,
                    PlasticTableColumn.Render.TextWithOwnerIcon
                    ),
                new PlasticTableColumn(PlasticLocalization.GetString(PlasticLocalization.Name.GluonIncomingChangesTableColumnLastEdited),
                    LAST_EDITED_BY_COLUMN_WIDTH,
                    PlasticTableColumn.Render.Text),
                new PlasticTableColumn(PlasticLocalization.GetString(PlasticLocalization.Name.GluonIncomingChangesTableColumnSize),
                    SIZE_COLUMN_WIDTH,
                    PlasticTableColumn.Render.Text),
                new PlasticTableColumn(PlasticLocalization.GetString(PlasticLocalization.Name.GluonIncomingChangesTableColumnDateModified),
                    DATE_MODIFIED_COLUMN_WIDTH,
                    PlasticTableColumn.Render.Text),
                new PlasticTableColumn(PlasticLocalization.GetString(PlasticLocalization.Name.GluonIncomingChangesTableColumnComment),
                    COMMENT_COLUMN_WIDTH,
                    PlasticTableColumn.Render.Text)
            };

            return columns;
        }

        /// <summary>
        /// Keys must equal the header strings used in BuildColumns, or a column cannot be sorted.
        /// Size and date use typed comparers from Build instead of the plain string comparers used
        /// for path and last-edited-by.
        /// </summary>
        internal static Dictionary<string, IComparer<IncomingChangeInfo>> BuildColumnComparers()
        {
            return new Dictionary<string, IComparer<IncomingChangeInfo>>()
            {
                { PlasticLocalization.GetString(PlasticLocalization.Name.ConfigurationMappingPath),
                  BuildPlasticTableComparer<IncomingChangeInfo>.BuildStringComparer(
                      c => c.GetPathString()) },

                { PlasticLocalization.GetString(PlasticLocalization.Name.GluonIncomingChangesTableColumnLastEdited),
                  BuildPlasticTableComparer<IncomingChangeInfo>.BuildStringComparer(
                      c => c.GetLastEditedBy()) },

                { PlasticLocalization.GetString(PlasticLocalization.Name.GluonIncomingChangesTableColumnSize),
                  BuildPlasticTableComparer<IncomingChangeInfo>.Build(
                      PlasticTableColumn.Type.Size, c => c.GetSize()) },

                { PlasticLocalization.GetString(PlasticLocalization.Name.GluonIncomingChangesTableColumnDateModified),
                  BuildPlasticTableComparer<IncomingChangeInfo>.Build(
                      PlasticTableColumn.Type.Date, c => c.GetModifiedDate()) },

                { PlasticLocalization.GetString(PlasticLocalization.Name.GluonIncomingChangesTableColumnComment),
                  BuildPlasticTableComparer<IncomingChangeInfo>.Build(
                      PlasticTableColumn.Type.String, m => m.GetComment()) }
            };
        }

        /// <summary>
        /// The returned delegate runs for each cell. The path column gets a checkable cell with
        /// check state, icon, colour and moved-path inlines, and checkbox clicks go to the supplied
        /// delegate. Every other column gets plain regular text, and the size column is
        /// right-aligned.
        /// </summary>
        internal static Func<string, IPlasticTreeNode, PlasticTableCell> BuildCellRenderFunction(
            CheckablePlasticTableCell<IPlasticTreeNode>.OnCheckBoxClicked onCheckBoxClickedDelegate)
        {
            return (columnName, node) =>
            {
                // This comparison decides the cell kind, so it must use the same localized string
                // as the path column header.
                if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.ConfigurationMappingPath))
                {
                    return new CheckablePlasticTableCell<IPlasticTreeNode>(
                        CheckableItems.GetIsCheckedValue(node),
                        GetColumnText(columnName, node),
                        GetNodeIcon(node),
                        PlasticTableCell.StyleType.Regular,
                        GetColor(node),
                        onCheckBoxClickedDelegate,
                        GetInlineCollection(node),
                        null);
                }

                return new PlasticTableCell(
                    GetColumnText(columnName, node),
                    null,
                    PlasticTableCell.StyleType.Regular,
                    PlasticTableCell.ColorType.Regular,
                    columnName == PlasticLocalization.GetString(PlasticLocalization.Name.GluonIncomingChangesTableColumnSize) ?
                        PlasticTableCell.Alignment.Right : PlasticTableCell.Alignment.Left);
            };
        }

        /// <summary>
        /// Search matches only the path column text: the path for a change, the header text for a
        /// category.
        /// </summary>
        internal static Func<IPlasticTreeNode, string> BuildSearchValueFunction()
        {
            return (node) =>
            {
                return GetColumnText(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ConfigurationMappingPath),
                    node);
            };
        }

        /// <summary>
        /// Change leaves never expand. The conflicts category always expands whatever its size. Any
        /// other category expands when its child count is 10 or fewer, so 11 changed files stay
        /// collapsed.
        /// </summary>
        internal static Func<IPlasticTree, IPlasticTreeNode, bool> BuildExpandFunction()
        {
            return (tree, node) =>
            {
                if (node is IncomingChangeInfo)
                    return false;

                // Any node that is not a change is assumed to be a category.
                IncomingChangeCategory category = (IncomingChangeCategory)node;

                if (category.CategoryType == IncomingChangeCategory.Type.FileConflicts)
                    return true;

                if (category.GetChildrenCount() > NODES_TO_EXPAND_CATEGORY)
                    return false;

                return true;
            };
        }

        /// <summary>
        /// Only change leaves are eligible for default selection, never category headers.
        /// </summary>
        internal static Func<IPlasticTreeNode, bool> BuildDefaultSelectionFunction()
        {
            return (node) => node is IncomingChangeInfo;
        }

        /// <summary>
        /// Returns Success when the number of solved conflicts equals the category's child count,
        /// and Error otherwise. A null list counts as zero. With 3 children and 2 solved it gives
        /// Error. With 0 children and a null list it gives Success.
        /// </summary>
        internal static PlasticTableCell.ColorType GetFileConflictsCategoryColorType(
            List<IncomingChangeInfo> solvedFileConflicts,
            IncomingChangeCategory category)
        {
            int solvedFileConflictsCount = solvedFileConflicts == null ?
                0 : solvedFileConflicts.Count;

            if (category.GetChildrenCount() == solvedFileConflictsCount)
                return PlasticTableCell.ColorType.Success;

            return PlasticTableCell.ColorType.Error;
        }

        /// <summary>
        /// Bolds the row of the conflict currently being worked on. It expects a non-null
        /// currentConflict, because IsSameConflict calls methods on it.
        /// </summary>
        internal static PlasticTableCell.StyleType GetFileConflictInfoStyleType(
            IncomingChangeInfo changeInfo,
            IncomingChangeInfo currentConflict)
        {
            return IsSameConflict(currentConflict, changeInfo) ?
                PlasticTableCell.StyleType.Bold :
                PlasticTableCell.StyleType.Regular;
        }

        /// <summary>
        /// Refreshes only rows the grid has realized, and returns early when the rows presenter
        /// does not exist yet. Rows holding categories, or with no cell at index 0, are skipped.
        /// </summary>
        internal static void UpdatePathInlinesInRealizedRows(TreeDataGrid tree)
        {
            if (tree.RowsPresenter == null)
                return;

            foreach (Control control in tree.RowsPresenter.GetRealizedElements())
            {
                TreeDataGridRow row = (TreeDataGridRow)control;

                if (row == null)
                    continue;

                // Column 0 is the path column, the one that carries moved-path inlines.
                Control cell = tree.TryGetCell(0, row.RowIndex);

                if (cell == null)
                    continue;

                IncomingChangeInfo changeInfo = DataGridOperations.GetNodeAtRow<IPlasticTreeNode>(
                    tree, row.RowIndex) as IncomingChangeInfo;

                if (changeInfo == null)
                    continue;

                // The first TextBlock inside the path cell is the one whose inlines are replaced.
                UpdateMovedPathColors(
                    cell.FindDescendantOfType<TextBlock>(),
                    changeInfo);
            }
        }

        /// <summary>
        /// Does nothing unless the change has moved-colour regions. Otherwise it calls
        /// ResetMovedColors on the change, then rebuilds the text block's inlines through
        /// GetInlineCollection from the change's state at that point.
        /// </summary>
        static void UpdateMovedPathColors(
            TextBlock textBlock,
            IncomingChangeInfo changeInfo)
        {
            List<ColorInsideLineTextRegion> movedColors = changeInfo.GetMovedColors();

            if (movedColors == null)
                return;

            changeInfo.ResetMovedColors();

            textBlock.Inlines = GetInlineCollection(
                changeInfo);
        }

        /// <summary>
        /// Two changes are the same conflict when they share the mount id and the revision's item
        /// id. Revision objects are not compared directly, so two infos for the same item under the
        /// same mount match.
        /// </summary>
        static bool IsSameConflict(
            IncomingChangeInfo currentConflict,
            IncomingChangeInfo changeInfo)
        {
            return currentConflict.GetMount().Id.Equals(changeInfo.GetMount().Id) &&
                currentConflict.GetRevision().ItemId == changeInfo.GetRevision().ItemId;
        }

        /// <summary>
        /// A change supplies its own text for every column. A category shows its header text in the
        /// path column and an empty string everywhere else; the cast assumes every non-change node
        /// is an ICheckablePlasticTreeCategory.
        /// </summary>
        static string GetColumnText(
            string columnName,
            IPlasticTreeNode node)
        {
            IncomingChangeInfo incomingChange = node as IncomingChangeInfo;

            if (incomingChange != null)
                return incomingChange.GetColumnText(columnName);

            if (columnName != PlasticLocalization.GetString(PlasticLocalization.Name.ConfigurationMappingPath))
                return string.Empty;

            return ((ICheckablePlasticTreeCategory)node).GetHeaderText();
        }

        /// <summary>
        /// Returns null for categories and for changes without moved-colour regions. Otherwise it
        /// builds coloured inlines over the path string for a moved item.
        /// </summary>
        static InlineCollection GetInlineCollection(IPlasticTreeNode node)
        {
            IncomingChangeInfo changeInfo = node as IncomingChangeInfo;

            if (changeInfo == null)
                return null;

            List<ColorInsideLineTextRegion> movedColors = changeInfo.GetMovedColors();

            if (movedColors == null)
                return null;

            return GetInlines.ForMovedItem(
                changeInfo.GetPathString(),
                movedColors);
        }

        /// <summary>
        /// Categories get their type icon. Any other node is cast to IncomingChangeInfo.
        /// </summary>
        static IImage GetNodeIcon(IPlasticTreeNode node)
        {
            IncomingChangeCategory category = node as IncomingChangeCategory;

            if (category != null)
                return GetCategoryIcon(category.CategoryType);

            return GetIncomingChangeIcon(
                (IncomingChangeInfo)node);
        }

        /// <summary>
        /// Changes in the conflicts category always get the unresolved-conflict overlay here, since
        /// isResolved is passed as false.
        /// </summary>
        static IImage GetIncomingChangeIcon(IncomingChangeInfo incomingChange)
        {
            bool isDirectory = incomingChange.GetRevision().Type == EnumRevisionType.enDirectory;

            if (incomingChange.CategoryType == IncomingChangeCategory.Type.FileConflicts)
            {
                return GetIconForConflict(
                    incomingChange.GetPathString(),
                    isDirectory,
                    incomingChange.IsXLink(),
                    false);
            }

            return GetIconForChangeToApply(
                incomingChange.GetPathString(),
                isDirectory,
                incomingChange.IsXLink());
        }

        /// <summary>
        /// Starts from the plain change icon and adds an ok overlay when resolved, or a not-on-disk
        /// overlay when not.
        /// </summary>
        internal static IImage GetIconForConflict(
            string path,
            bool isDirectory,
            bool isXLink,
            bool isResolved)
        {
            IImage icon = GetIconForChangeToApply(path, isDirectory, isXLink);

            return isResolved ? PlasticImages.GetOkIcon(icon) :
                PlasticImages.GetNotOnDiskIcon(icon);
        }

        /// <summary>
        /// Directories get the directory icon, and files get an icon chosen from their path. Xlinks
        /// wrap that base icon in an xlink overlay.
        /// </summary>
        static IImage GetIconForChangeToApply(
            string path,
            bool isDirectory,
            bool isXLink)
        {
            IImage icon = isDirectory ? PlasticImages.GetDirectoryIcon() :
                PlasticImages.GetFileIcon(path);

            return isXLink ? PlasticImages.GetXlinkIcon(icon) : icon;
        }

        static IImage GetCategoryIcon(IncomingChangeCategory.Type categoryType)
        {
            switch (categoryType)
            {
                case IncomingChangeCategory.Type.New:
                    return PlasticImages.GetImage(PlasticImages.Name.EntryCreated);
                case IncomingChangeCategory.Type.Changed:
                    return PlasticImages.GetImage(PlasticImages.Name.EntryChanged);
                case IncomingChangeCategory.Type.Moved:
                    return PlasticImages.GetImage(PlasticImages.Name.EntryMoved);
                case IncomingChangeCategory.Type.Deleted:
                    return PlasticImages.GetImage(PlasticImages.Name.EntryDeleted);
                case IncomingChangeCategory.Type.FileConflicts:
                    return PlasticImages.GetImage(PlasticImages.Name.CategoryError);
            }

            // Category types not handled above get no icon.
            return null;
        }

        /// <summary>
        /// Only the conflicts category header is drawn in the error colour here. Changes and other
        /// categories stay regular.
        /// </summary>
        static PlasticTableCell.ColorType GetColor(IPlasticTreeNode node)
        {
            IncomingChangeCategory category = node as IncomingChangeCategory;

            if (category == null)
                return PlasticTableCell.ColorType.Regular;

            if (category.CategoryType != IncomingChangeCategory.Type.FileConflicts)
                return PlasticTableCell.ColorType.Regular;

            return PlasticTableCell.ColorType.Error;
        }

        /// <summary>
        /// Treats tree nodes as equal when their keys match, so distinct instances with the same
        /// key count as the same node.
        /// </summary>
        internal class EqualityComparer : IEqualityComparer<IPlasticTreeNode>
        {
            bool IEqualityComparer<IPlasticTreeNode>.Equals(IPlasticTreeNode x, IPlasticTreeNode y)
            {
                // Two nulls are equal, and a null never equals a non-null node.
                if (x == null || y == null)
                    return object.Equals(x, y);

                // Both nodes must implement IPlasticTreeNodeKey, or the cast throws.
                return ((IPlasticTreeNodeKey)x).GetKey() == ((IPlasticTreeNodeKey)y).GetKey();
            }

            int IEqualityComparer<IPlasticTreeNode>.GetHashCode(IPlasticTreeNode obj)
            {
                // Hashes the key so the hash agrees with Equals; obj must be non-null and keyed.
                return ((IPlasticTreeNodeKey)obj).GetKey().GetHashCode();
            }
        }
    }
}
