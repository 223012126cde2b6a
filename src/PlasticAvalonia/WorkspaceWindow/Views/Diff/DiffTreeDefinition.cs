/*
 * Supplies the pieces a tree grid needs to show a diff: column definitions, per-column sort
 * comparers, a cell renderer, a search-text function, rules for expansion and default selection,
 * and a node equality comparer. Rows are IPlasticTreeNode values of three kinds: CategoryGroup and
 * ChangeCategory headers, and ClientDiffInfo entries for individual differences. Columns and
 * comparers are keyed by the same localized header strings, so a column's name is how rendering
 * and sorting pick the right value. Only the path column gets icons, bold or grey styling and
 * coloured inlines for moved items, and these can also be refreshed on cells that are already
 * realized.
 */
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Media;
using Avalonia.VisualTree;

using AppUiFramework;
using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.DataGrid.Tree;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Diff;

namespace PlasticAvalonia.WorkspaceWindow.Views.Diff
{
    internal static class DiffTreeDefinition
    {
        /// <summary>
        /// Path is the first column, which PATH_COLUMN_INDEX relies on; the other three show each
        /// diff's owner, modification date and repository.
        /// </summary>
        internal static PlasticTableColumn[] BuildColumns()
        {
            PlasticTableColumn[] columns = new PlasticTableColumn[]
            {
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ColumnPath),
                    PATH_COLUMN_WIDTH,
                    PlasticTableColumn.Render.IconText),

                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ColumnOwner),
                    CREATE_BY_COLUMN_WIDTH,
                    PlasticTableColumn.Render.TextFormatted),

                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ColumnModified),
                    DATE_MODIFIED_COLUMN_WIDTH,
                    PlasticTableColumn.Render.TextFormatted),

                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ColumnRepository),
                    REPOSITORY_COLUMN_WIDTH,
                    PlasticTableColumn.Render.TextFormatted)
            };
            return columns;
        }

        /// <summary>
        /// Variant with only the path column, given int.MaxValue as its width.
        /// </summary>
        internal static PlasticTableColumn[] BuildSinglePathColumn()
        {
            return new PlasticTableColumn[]
            {
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ColumnPath),
                    int.MaxValue,
                    PlasticTableColumn.Render.IconText)
            };
        }

        /// <summary>
        /// Keys are the localized column names from BuildColumns, so a lookup succeeds only when
        /// the names match exactly. The Modified column is compared as a DateTime on the local
        /// revision time rather than as text.
        /// </summary>
        internal static Dictionary<string, IComparer<ClientDiffInfo>> BuildColumnComparers()
        {
            return new Dictionary<string, IComparer<ClientDiffInfo>>()
            {
                { PlasticLocalization.GetString(PlasticLocalization.Name.ColumnPath),
                    BuildPlasticTableComparer<ClientDiffInfo>.Build(
                        PlasticTableColumn.Type.String,
                        d => d.GetPathString()) },
                { PlasticLocalization.GetString(PlasticLocalization.Name.ColumnOwner),
                    BuildPlasticTableComparer<ClientDiffInfo>.Build(PlasticTableColumn.Type.String,
                        m => m.GetUserName())},
                { PlasticLocalization.GetString(PlasticLocalization.Name.ColumnModified),
                    BuildPlasticTableComparer<ClientDiffInfo>.Build(
                        PlasticTableColumn.Type.DateTime,
                        m => m.GetLocalRevisionDateTime())},
                { PlasticLocalization.GetString(PlasticLocalization.Name.ColumnRepository),
                    BuildPlasticTableComparer<ClientDiffInfo>.Build(
                        PlasticTableColumn.Type.String,
                        m => m.GetRepositorySpec())},
            };
        }

        internal static System.Func<string, IPlasticTreeNode, PlasticTableCell> BuildCellRenderFunction(
            ViewedDiffs viewedDiffs)
        {
            // The path column is detected by comparing the requested name with the localized Path
            // header. Only that column gets an icon, a style from GetPathColumnTextStyle,
            // moved-item inlines and a true final flag. Other columns render regular text with no
            // icon.
            return (columnName, node) =>
            {
                bool bIsPathColumn = columnName == PlasticLocalization.GetString(
                    PlasticLocalization.Name.ColumnPath);

                return new PlasticTableCell(
                    GetColumnText(columnName, node),
                    bIsPathColumn ? GetNodeIcon(node) : null,
                    bIsPathColumn ? GetPathColumnTextStyle(viewedDiffs, node)
                        : PlasticTableCell.StyleType.Regular,
                    PlasticTableCell.ColorType.Normal,
                    bIsPathColumn ? GetInlineCollection(node) : null,
                    bIsPathColumn);
            };
        }

        internal static System.Func<IPlasticTreeNode, string> BuildSearchValueFunction()
        {
            return (node) =>
            {
                // Search matches against the path text only, which for header nodes is their
                // header text.
                return GetColumnText(PlasticLocalization.GetString(
                    PlasticLocalization.Name.ColumnPath), node);
            };
        }

        internal static System.Func<IPlasticTree, IPlasticTreeNode, bool> BuildExpandFunction()
        {
            return (tree, node) =>
            {
                // Example: a tree reporting 15 nodes expands every node; one reporting 25 keeps
                // CategoryGroup nodes collapsed while still expanding every other node.
                return tree.GetNodesCount() < 20 || !(node is CategoryGroup);
            };
        }

        internal static System.Func<IPlasticTreeNode, bool> BuildDefaultSelectionFunction()
        {
            // Only ClientDiffInfo rows qualify, so category headers are never picked as the
            // default selection.
            return (node) => node is ClientDiffInfo;
        }

        internal static void SetColumnTextFontWeight(
            Control cell,
            ViewedDiffs viewedDiffs,
            ClientDiffInfo node)
        {
            // Works on a cell already on screen. The weight comes from the same style
            // GetPathColumnTextStyle gives at render time (Grey for viewed diffs, Bold otherwise),
            // so the cell matches a freshly rendered one.
            TextBlock textBlock = cell.FindDescendantOfType<TextBlock>();
            textBlock.FontWeight = PlasticTableCellBuilder.GetTextBlockFontWeight(
                GetPathColumnTextStyle(viewedDiffs, node));
        }

        internal static void UpdatePathInlinesInRealizedRows(
            TreeDataGrid tree, ViewedDiffs viewedDiffs)
        {
            // Without a rows presenter no rows have been realized, so there is nothing to update.
            if (tree.RowsPresenter == null)
                return;

            // Only realized diff rows are touched: non-hierarchical rows, header nodes and rows
            // whose path cell is not currently materialized are all skipped.
            foreach (IRow row in tree.Rows)
            {
                if (!(row is HierarchicalRow<IPlasticTreeNode> hierarchicalRow))
                    continue;

                if (!(hierarchicalRow.Model is ClientDiffInfo diffInfo))
                    continue;

                Control cell = tree.TryGetCell(PATH_COLUMN_INDEX, hierarchicalRow.ModelIndex);
                if (cell == null)
                    continue;

                UpdateMovedPathColors(
                    cell.FindDescendantOfType<TextBlock>(), diffInfo);
            }
        }

        static void UpdateMovedPathColors(TextBlock textBlock, ClientDiffInfo diffInfo)
        {
            // Entries without moved colors keep their current inlines.
            List<Codice.CM.Client.Differences.Graphic.ColorInsideLineTextRegion> movedColors =
                diffInfo.GetMovedColors();

            if (movedColors == null)
                return;

            // The colors are reset first, and GetInlineCollection then rebuilds the inlines from
            // whatever GetMovedColors returns after the reset.
            diffInfo.ResetMovedColors();
            textBlock.Inlines = GetInlineCollection(diffInfo);
        }

        static IImage GetNodeIcon(IPlasticTreeNode node)
        {
            // Any node that is neither a CategoryGroup nor a ChangeCategory is cast to
            // ClientDiffInfo, so no other node types are expected here.
            if (node is CategoryGroup)
                return GetCategoryGroupIcon((CategoryGroup)node);

            if (node is ChangeCategory)
                return GetCategoryIcon(((ChangeCategory)node).Type);

            return GetIcon((ClientDiffInfo)node);
        }

        static IImage GetCategoryGroupIcon(CategoryGroup categoryGroup)
        {
            // Refactoring groups get their own icon; every other group type shares the generic
            // change icon.
            if (categoryGroup.CategoryType == CategoryGroup.Type.Refactorings)
                return PlasticImages.GetImage(PlasticImages.Name.ListRefactoringsElement);

            return PlasticImages.GetImage(PlasticImages.Name.ListChangeElement);
        }

        static IImage GetCategoryIcon(ChangeCategoryType categoryType)
        {
            switch (categoryType)
            {
                case ChangeCategoryType.Changed:
                    return PlasticImages.GetImage(PlasticImages.Name.ChangedCategory);
                case ChangeCategoryType.Ignored:
                    return PlasticImages.GetImage(PlasticImages.Name.IgnoredCategory);
                case ChangeCategoryType.Moved:
                    return PlasticImages.GetImage(PlasticImages.Name.MovedCategory);
                case ChangeCategoryType.Added:
                    return PlasticImages.GetImage(PlasticImages.Name.AddedCategory);
                case ChangeCategoryType.Deleted:
                    return PlasticImages.GetImage(PlasticImages.Name.DeletedCategory);
                case ChangeCategoryType.Merged:
                    return PlasticImages.GetImage(PlasticImages.Name.MergedCategory);
                // Category types outside these six get no icon.
                default:
                    return null;
            }
        }

        static IImage GetIcon(ClientDiffInfo diffInfo)
        {
            // Directories share one icon, while files get an icon chosen from their path.
            Codice.CM.Common.Merge.Difference difference = diffInfo.DiffWithMount.Difference;

            if (difference.IsDirectory)
                return PlasticImages.GetDirectoryIcon();

            return PlasticImages.GetFileIcon(difference.Path);
        }

        static string GetColumnText(string columnName, IPlasticTreeNode node)
        {
            // Diff entries answer every column through their IFilterableRow implementation. Header
            // nodes only have text in the Path column and return an empty string for any other
            // column.
            if (node is ClientDiffInfo)
                return ((PlasticGui.Filter.IFilterableRow)node).GetColumnText(columnName);

            if (columnName != PlasticLocalization.GetString(
                    PlasticLocalization.Name.ColumnPath))
                return string.Empty;

            if (node is CategoryGroup)
                return ((CategoryGroup)node).GetHeaderText();

            // Any remaining node is taken to be a ChangeCategory.
            return ((ChangeCategory)node).GetHeaderText();
        }

        static Avalonia.Controls.Documents.InlineCollection GetInlineCollection(
            IPlasticTreeNode node)
        {
            // Returns null for header nodes and for diffs without moved colors; otherwise it
            // builds coloured inlines over the diff's path string.
            ClientDiffInfo diffInfo = node as ClientDiffInfo;

            if (diffInfo == null)
                return null;

            List<Codice.CM.Client.Differences.Graphic.ColorInsideLineTextRegion> movedColors =
                diffInfo.GetMovedColors();

            if (movedColors == null)
                return null;

            return GetInlines.ForMovedItem(diffInfo.GetPathString(), movedColors);
        }

        static PlasticTableCell.StyleType GetPathColumnTextStyle(
            ViewedDiffs viewedDiffs, IPlasticTreeNode node)
        {
            if (node is CategoryGroup)
                return PlasticTableCell.StyleType.Bold;

            if (node is ChangeCategory)
                return PlasticTableCell.StyleType.Bold;

            // Headers are always bold; a diff already in viewedDiffs is grey and any other diff is
            // bold.
            return viewedDiffs.Contains(node as ClientDiffInfo) ?
                PlasticTableCell.StyleType.Grey : PlasticTableCell.StyleType.Bold;
        }

        /// <summary>
        /// Compares nodes by the keys they expose through IPlasticTreeNodeKey, using == on those
        /// keys, and hashes that same key so Equals and GetHashCode agree. Two nulls are equal, and
        /// a null never equals a non-null node. Every non-null node must implement
        /// IPlasticTreeNodeKey, or the cast throws.
        /// </summary>
        internal class EqualityComparer : IEqualityComparer<IPlasticTreeNode>
        {
            public bool Equals(IPlasticTreeNode x, IPlasticTreeNode y)
            {
                if (x == null || y == null)
                    return object.Equals(x, y);

                return ((IPlasticTreeNodeKey)x).GetKey() == ((IPlasticTreeNodeKey)y).GetKey();
            }

            public int GetHashCode(IPlasticTreeNode obj)
            {
                return ((IPlasticTreeNodeKey)obj).GetKey().GetHashCode();
            }
        }

        internal const string NAME = "DiffTree";
        internal const string SINGLE_COLUMN_NAME = "DiffTreeSingleColumn";
        /// <summary>
        /// Index of the path column in BuildColumns, used to find the cell whose inlines are
        /// refreshed.
        /// </summary>
        internal const int PATH_COLUMN_INDEX = 0;

        const int PATH_COLUMN_WIDTH = 870;
        const int CREATE_BY_COLUMN_WIDTH = 200;
        const int DATE_MODIFIED_COLUMN_WIDTH = 215;
        const int REPOSITORY_COLUMN_WIDTH = 240;
    }
}
