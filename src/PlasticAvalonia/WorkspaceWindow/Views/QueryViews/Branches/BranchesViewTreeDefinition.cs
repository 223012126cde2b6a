/*
 * Defines the branches table: its columns, the per-cell render function, the search and expand
 * functions, the sort comparers and in-place refreshes of rows already on screen. Cells are
 * matched to columns by comparing the column name with localized header strings, so the render
 * function, the comparers and BuildColumns must all use the same header texts. The optional merge
 * request column sits right after the name column. Its render produces a badge, a health icon and
 * a "more" label, in that order, and the update methods later find those controls by that position
 * inside a horizontal StackPanel. Both update methods patch controls that already exist instead of
 * rebuilding rows, and they ask the loader for data as they go.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.VisualTree;

using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.Theme;

using Codice.CM.Common;

using AppUiFramework;
using PlasticGui;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.QueryViews;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches
{
    internal static class BranchesViewTreeDefinition
    {
        internal const string NAME = "BranchesTable";
        /// <summary>
        /// The name column is always first because BuildColumns adds it before any other column.
        /// </summary>
        internal const int BRANCHES_NAME_COLUMN_INDEX = 0;

        /// <summary>
        /// Initial widths, in pixels, handed to each PlasticTableColumn.
        /// </summary>
        const int NAME_WIDTH = 292;
        const int MERGE_REQUEST_WIDTH = 200;
        const int REPOSITORY_WIDTH = 155;
        const int CREATED_BY_WIDTH = 204;
        const int CREATION_DATE_WIDTH = 145;
        const int COMMENT_WIDTH = 450;
        /// <summary>
        /// Valid only when BuildColumns included the merge request column, which it adds directly
        /// after the name column.
        /// </summary>
        const int BRANCHES_MERGE_REQUEST_COLUMN_INDEX = 1;

        /// <summary>
        /// Positions of the three children in the merge request cell's StackPanel. They follow the
        /// order of the cells the render function returns for that column: badge, health icon, then
        /// the more label.
        /// </summary>
        const int MR_BADGE_CHILD_INDEX = 0;
        const int MR_HEALTH_ICON_CHILD_INDEX = 1;
        const int MR_MORE_LABEL_CHILD_INDEX = 2;

        /// <summary>
        /// The health icon is drawn as a 10x10 square. UpdateMergeRequestIcon applies the margin to
        /// both its left and right sides.
        /// </summary>
        const double HEALTH_ICON_SIZE = 10d;
        const double HEALTH_ICON_LEFT_MARGIN = 4;

        /// <summary>
        /// Produces five columns, or six with the merge request status column, in this display
        /// order: name, merge request, repository, created by, creation date, comment. Each Render
        /// array lists the cell parts the column draws, matching the cells the render function
        /// returns for that header.
        /// </summary>
        internal static PlasticTableColumn[] BuildColumns(bool showMergeRequestStatusColumn)
        {
            List<PlasticTableColumn> columns = new List<PlasticTableColumn>()
            {
                {new PlasticTableColumn(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.NameHeader),
                    NAME_WIDTH,
                    new PlasticTableColumn.Render[]{
                        PlasticTableColumn.Render.Icon,
                        PlasticTableColumn.Render.HighlightText})}
            };

            // When this is false, the repository column takes index 1, so
            // BRANCHES_MERGE_REQUEST_COLUMN_INDEX no longer points at merge request cells.
            if (showMergeRequestStatusColumn)
                columns.Add(new PlasticTableColumn(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.MergeRequestStatusHeaderText),
                    MERGE_REQUEST_WIDTH,
                    new PlasticTableColumn.Render[]{
                        PlasticTableColumn.Render.Badge,
                        PlasticTableColumn.Render.Icon,
                        PlasticTableColumn.Render.HighlightText}));

            columns.Add(new PlasticTableColumn(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.Repository),
                REPOSITORY_WIDTH,
                new PlasticTableColumn.Render[] {
                    PlasticTableColumn.Render.HighlightText}));

            columns.Add(new PlasticTableColumn(
                PlasticLocalization.GetString(PlasticLocalization.Name.CreatedBy),
                CREATED_BY_WIDTH,
                new PlasticTableColumn.Render[] {
                    PlasticTableColumn.Render.HighlightText}));

            columns.Add(new PlasticTableColumn(
                PlasticLocalization.GetString(PlasticLocalization.Name.CreationDate),
                CREATION_DATE_WIDTH,
                new PlasticTableColumn.Render[] {
                    PlasticTableColumn.Render.HighlightText}));

            columns.Add(new PlasticTableColumn(
                PlasticLocalization.GetString(PlasticLocalization.Name.Comment),
                COMMENT_WIDTH,
                new PlasticTableColumn.Render[] {
                    PlasticTableColumn.Render.HighlightText}));

            return columns.ToArray();
        }

        /// <summary>
        /// Returns the function the table calls for each cell, with the column's header text and
        /// the node. It picks the cell layout by comparing that text with localized headers. Any
        /// column that matches neither special header falls through to the single text cell at the
        /// end. Nodes must be BranchTreeNode, or the cast throws.
        /// </summary>
        internal static Func<string, IPlasticTreeNode, PlasticTableCell[]>
            BuildCellRenderFunction(
                Func<BranchInfo> getBranchInfoToHighlightFunc,
                Func<FillBranchesView.ViewMode> getViewModeFunc,
                Func<bool> getIsHiddenBranchesMode,
                AsyncMergeRequestLoader mergeRequestLoader)
        {
            // Computed once per render function rather than per cell. It is zero when there is no
            // loader.
            double mergeRequestBadgeWidth = mergeRequestLoader != null
                ? MergeRequestStatusVisuals.GetBadgeWidth()
                : 0;

            // The delegates are invoked on every call, so the highlighted branch, the view mode
            // and the hidden-branches mode are read fresh for each cell.
            return (columnName, node) =>
            {
                BranchTreeNode branchTreeNode = (BranchTreeNode)node;

                // The name column yields two cells: an icon, with a tooltip only in hidden mode,
                // and the text. Both are styled as the primary column, so they get Highlight for
                // the highlighted branch and Column for any other branch.
                if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.NameHeader))
                    return new PlasticTableCell[]
                    {
                        new PlasticTableCell(
                            text: null,
                            toolTip: GetHiddenBranchToolTip(getIsHiddenBranchesMode),
                            image: GetBranchImage(getIsHiddenBranchesMode),
                            styleType: GetStyle(
                                true,
                                getBranchInfoToHighlightFunc?.Invoke(),
                                branchTreeNode.BranchInfo)),

                        new PlasticTableCell(
                            text: GetColumnText(
                                columnName,
                                branchTreeNode,
                                branchTreeNode.RepositorySpec,
                                getViewModeFunc()),
                            styleType: GetStyle(
                                true,
                                getBranchInfoToHighlightFunc?.Invoke(),
                                branchTreeNode.BranchInfo))
                    };

                // With no loader, or with a node from a repository other than the loader's, the
                // status stays None, there is no icon and there is no label. A badge cell is still
                // built from the None visuals.
                if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.MergeRequestStatusHeaderText))
                {
                    MergeRequestStatus mergeRequestStatus = MergeRequestStatus.None;
                    IImage mergeRequestHealthIcon = null;
                    string moreMergeRequestsText = null;

                    if (CanResolveMergeRequestData(
                            branchTreeNode, mergeRequestLoader))
                    {
                        // The request is sent, then the three resolve calls read whatever the
                        // loader holds now for this branch id.
                        // UpdateMergeRequestCellsForRealizedElements repeats the same
                        // request-then-resolve sequence on existing controls.
                        mergeRequestLoader.RequestMergeRequestsForBranch(
                            branchTreeNode.BranchInfo.Id);

                        mergeRequestStatus = ResolveMergeRequestStatus(
                            branchTreeNode, mergeRequestLoader);

                        mergeRequestHealthIcon = ResolveMergeRequestHealthIcon(
                            branchTreeNode, mergeRequestLoader);

                        moreMergeRequestsText = ResolveMoreMergeRequestsText(
                            branchTreeNode, mergeRequestLoader);
                    }

                    // The order of these three cells is what the MR_*_CHILD_INDEX constants rely
                    // on.
                    return new PlasticTableCell[]
                    {
                        new BadgePlasticTableCell(
                            MergeRequestStatusVisuals.GetText(mergeRequestStatus),
                            MergeRequestStatusVisuals.GetIcon(mergeRequestStatus),
                            MergeRequestStatusVisuals.GetColor(mergeRequestStatus),
                            mergeRequestBadgeWidth),

                        new PlasticTableCell(
                            image: mergeRequestHealthIcon,
                            width: HEALTH_ICON_SIZE,
                            height: HEALTH_ICON_SIZE),

                        new PlasticTableCell(
                            text: moreMergeRequestsText,
                            styleType: PlasticTableCell.StyleType.Row)
                    };
                }

                // Every other column yields one text cell styled as non-primary, so it gets Row
                // unless the branch is highlighted.
                return new PlasticTableCell[]
                {
                    new PlasticTableCell(
                        text: GetColumnText(
                            columnName,
                            branchTreeNode,
                            branchTreeNode.RepositorySpec,
                            getViewModeFunc()),
                        styleType: GetStyle(
                            false,
                            getBranchInfoToHighlightFunc?.Invoke(),
                            branchTreeNode.BranchInfo))
                };
            };
        }

        /// <summary>
        /// Search matches the text the name column shows: the short name in Tree mode, otherwise
        /// the text from RepObjectInfoView.
        /// </summary>
        internal static Func<IPlasticTreeNode, string> BuildSearchValueFunction(
            Func<FillBranchesView.ViewMode> getViewModeFunc)
        {
            return (node) =>
            {
                BranchTreeNode branchTreeNode = (BranchTreeNode)node;

                return GetColumnText(
                    PlasticLocalization.GetString(PlasticLocalization.Name.NameHeader),
                    branchTreeNode,
                    branchTreeNode.RepositorySpec,
                    getViewModeFunc());
            };
        }

        /// <summary>
        /// Expansion state comes only from the cache; the tree argument is not used.
        /// </summary>
        internal static Func<IPlasticTree, IPlasticTreeNode, bool>
            BuildExpandFunction(
                ExpandedNodesCache expandedNodesCache)
        {
            return (tree, node) =>
            {
                return expandedNodesCache.IsNodeExpanded(node);
            };
        }

        /// <summary>
        /// Only the name column in Tree view mode uses ShortBranchName. Every other case, including
        /// the name column in other modes, is delegated to RepObjectInfoView with the given repSpec
        /// and the node's BranchInfo.
        /// </summary>
        internal static string GetColumnText(
            string columnName,
            BranchTreeNode node,
            RepositorySpec repSpec,
            FillBranchesView.ViewMode viewMode)
        {
            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.NameHeader)
                && viewMode == FillBranchesView.ViewMode.Tree)
                return ((BranchTreeNode)node).ShortBranchName;

            return RepObjectInfoView.GetColumnText(repSpec, node.BranchInfo, columnName);
        }

        /// <summary>
        /// Keys are the same localized headers the columns use. There is no entry for the merge
        /// request column. The name comparer sorts by BranchInfo.Name, not by the ShortBranchName
        /// shown in Tree mode. Created by sorts on the user name resolved through
        /// Plastic.API.GetUserName for the node's server and owner.
        /// </summary>
        internal static Dictionary<
            string, IComparer<BranchTreeNode>> BuildColumnComparers()
        {
            return new Dictionary<string, IComparer<BranchTreeNode>>
            {
                {
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.NameHeader),
                    BuildPlasticTableComparer<BranchTreeNode>.Build(
                        PlasticTableColumn.Type.String,
                        (r => r.BranchInfo.Name))
                },
                {
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.Repository),
                    BuildPlasticTableComparer<BranchTreeNode>.Build(
                        PlasticTableColumn.Type.String,
                        (node => node.RepositorySpec.ToString()))
                },
                {
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.CreatedBy),
                    BuildPlasticTableComparer<BranchTreeNode>.Build(
                        PlasticTableColumn.Type.String,
                        (node => Plastic.API.GetUserName(
                            node.RepositorySpec.Server, node.BranchInfo.Owner)))
                },
                {
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.CreationDate),
                    BuildPlasticTableComparer<BranchTreeNode>.Build(
                        PlasticTableColumn.Type.DateTime,
                        (r => r.BranchInfo.LocalTimeStamp))
                },
                {
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.Comment),
                    BuildPlasticTableComparer<BranchTreeNode>.Build(
                        PlasticTableColumn.Type.String,
                        (r => r.BranchInfo.Comment))
                }
            };
        }

        /// <summary>
        /// Rewrites the merge request controls of rows that are already realized, so new loader
        /// data appears without rebuilding rows. A row is skipped when its index is out of range,
        /// its model is not a BranchTreeNode, its cell has not been created, or the first
        /// StackPanel inside the cell is not horizontal.
        /// </summary>
        internal static void UpdateMergeRequestCellsForRealizedElements(
            TreeDataGrid tree,
            AsyncMergeRequestLoader mergeRequestLoader,
            Action<Control> attachHoverAction)
        {
            // Without a presenter no rows are realized, and without a loader there is no data to
            // show.
            if (tree.RowsPresenter == null || mergeRequestLoader == null)
                return;

            foreach (TreeDataGridRow row in tree.RowsPresenter.GetRealizedElements())
            {
                int rowIndex = row.RowIndex;
                // Each realized row's index is checked against the current row count before
                // indexing Rows, so a row outside that range is skipped instead of throwing.
                if (rowIndex < 0 || rowIndex >= tree.Rows.Count)
                    continue;

                IRow<IPlasticTreeNode> viewItemRow = tree.Rows[rowIndex] as IRow<IPlasticTreeNode>;

                if (viewItemRow == null)
                    continue;

                BranchTreeNode node = viewItemRow.Model as BranchTreeNode;
                if (node == null)
                    continue;

                // Reads column index 1, which is where BuildColumns places the merge request
                // column when it is shown.
                Control control = tree.TryGetCell(
                    BRANCHES_MERGE_REQUEST_COLUMN_INDEX, rowIndex);

                if (control == null)
                    continue;

                // The first StackPanel found must be the horizontal one that holds the badge, icon
                // and label cells in render order.
                StackPanel stack = control.FindDescendantOfType<StackPanel>();
                if (stack == null ||
                    stack.Orientation != Orientation.Horizontal)
                    continue;

                // For a node the loader cannot serve, the controls keep their current content, but
                // the hover action below is still attached.
                if (CanResolveMergeRequestData(node, mergeRequestLoader))
                {
                    mergeRequestLoader.RequestMergeRequestsForBranch(
                        node.BranchInfo.Id);

                    UpdateMergeRequestBadge(
                        stack,
                        MR_BADGE_CHILD_INDEX,
                        ResolveMergeRequestStatus(node, mergeRequestLoader));

                    UpdateMergeRequestIcon(
                        stack,
                        MR_HEALTH_ICON_CHILD_INDEX,
                        ResolveMergeRequestHealthIcon(node, mergeRequestLoader));

                    UpdateMoreMergeRequestsLabel(
                        stack,
                        MR_MORE_LABEL_CHILD_INDEX,
                        ResolveMoreMergeRequestsText(node, mergeRequestLoader));
                }

                if (attachHoverAction != null)
                    attachHoverAction(control);
            }
        }

        /// <summary>
        /// Reapplies the text colour and font weight of every realized cell from GetStyle, for
        /// example after the working branch changes. The merge request column is skipped, matched
        /// by comparing each column's Header with the localized header text.
        /// </summary>
        internal static void UpdateFontWeightsForRealizedElements(
            TreeDataGrid tree,
            int primaryColumnIndex,
            BranchInfo workingBranch)
        {
            string mergeRequestColumn = PlasticLocalization.GetString(
                PlasticLocalization.Name.MergeRequestStatusHeaderText);

            foreach (TreeDataGridRow row in tree.RowsPresenter.GetRealizedElements())
            {
                int rowIndex = row.RowIndex;
                if (rowIndex < 0 || rowIndex >= tree.Rows.Count)
                    continue;

                IPlasticTreeNode node = ((IRow<IPlasticTreeNode>)tree.Rows[rowIndex]).Model;

                for (int columnIndex = 0; columnIndex < tree.Columns.Count; columnIndex++)
                {
                    if (object.Equals(tree.Columns[columnIndex].Header, mergeRequestColumn))
                        continue;

                    Control control = tree.TryGetCell(columnIndex, rowIndex);

                    if (control == null)
                        continue;

                    // With primaryColumnIndex 0 and a branch that is not the working branch,
                    // column 0 gets Column and column 2 gets Row. The working branch gets
                    // Highlight in every column it reaches here.
                    PlasticTableCell.StyleType style = GetStyle(
                        columnIndex == primaryColumnIndex,
                        workingBranch,
                        (BranchTreeNode)node);

                    // Only the first TextBlock inside the cell is restyled; cells without one are
                    // left unchanged.
                    TextBlock textBlock = control.FindDescendantOfType<TextBlock>();
                    if (textBlock == null)
                        continue;

                    textBlock.Foreground = PlasticTableCellBuilder.GetTextBlockForeground(
                        style,
                        PlasticTableCell.ColorType.Default);

                    textBlock.FontWeight = PlasticTableCellBuilder.GetTextBlockFontWeight(
                        style);
                }
            }
        }

        /// <summary>
        /// Two nodes are equal when their branch GUIDs are equal, whatever the instances. Two nulls
        /// are equal, and a null is never equal to a non-null node. Non-null nodes must be
        /// BranchTreeNode.
        /// </summary>
        internal class EqualityComparer : IEqualityComparer<IPlasticTreeNode>
        {
            public bool Equals(IPlasticTreeNode x, IPlasticTreeNode y)
            {
                if (x == null || y == null)
                    return object.Equals(x, y);

                return ((BranchTreeNode)x).BranchInfo.GUID.Equals(((BranchTreeNode)y).BranchInfo.GUID);
            }

            public int GetHashCode(IPlasticTreeNode obj)
            {
                // Hashes the same GUID that Equals compares, so equal nodes share a hash code.
                return ((BranchTreeNode)obj).BranchInfo.GUID.GetHashCode();
            }
        }

        /// <summary>
        /// Highlight takes precedence over the primary-column role. This overload works from a
        /// node; the overload taking two BranchInfo values follows the same rules.
        /// </summary>
        static PlasticTableCell.StyleType GetStyle(
            bool isPrimaryColumn,
            BranchInfo workingBranch,
            BranchTreeNode node)
        {
            if (IsHighlighted(workingBranch, node))
                return PlasticTableCell.StyleType.Highlight;

            if (isPrimaryColumn)
                return PlasticTableCell.StyleType.Column;

            return PlasticTableCell.StyleType.Row;
        }

        /// <summary>
        /// Highlighting needs both BranchInfo.Equals and an equal GUID. A null working branch
        /// highlights nothing.
        /// </summary>
        static bool IsHighlighted(
            BranchInfo workingBranch,
            BranchTreeNode node)
        {
            if (workingBranch == null)
                return false;

            return workingBranch.Equals(node.BranchInfo)
                   && workingBranch.GUID.Equals(node.BranchInfo.GUID);
        }

        /// <summary>
        /// Used by the render function, which passes the highlighted branch from
        /// getBranchInfoToHighlightFunc; it returns null when that delegate is null.
        /// </summary>
        static PlasticTableCell.StyleType GetStyle(
            bool isPrimaryColumn,
            BranchInfo highlightedBranchInfo,
            BranchInfo branchInfo)
        {
            if (IsHighlighted(highlightedBranchInfo, branchInfo))
                return PlasticTableCell.StyleType.Highlight;

            if (isPrimaryColumn)
                return PlasticTableCell.StyleType.Column;

            return PlasticTableCell.StyleType.Row;
        }

        /// <summary>
        /// A null highlighted branch means no row is highlighted; otherwise both Equals and the
        /// GUIDs must agree.
        /// </summary>
        static bool IsHighlighted(
            BranchInfo highlightedBranchInfo,
            BranchInfo branchInfo)
        {
            if (highlightedBranchInfo == null)
                return false;

            return highlightedBranchInfo.Equals(branchInfo)
                   && highlightedBranchInfo.GUID.Equals(branchInfo.GUID);
        }

        /// <summary>
        /// Returns a tooltip only in hidden-branches mode; null means the cell shows no tooltip.
        /// </summary>
        static string GetHiddenBranchToolTip(Func<bool> getIsHiddenBranchesMode)
        {
            if (!getIsHiddenBranchesMode())
                return null;

            return PlasticLocalization.GetString(PlasticLocalization.Name.BranchHidden);
        }

        /// <summary>
        /// The mode applies to the whole view, so in hidden mode every row shows the hidden-branch
        /// icon.
        /// </summary>
        static IImage GetBranchImage(Func<bool> getIsHiddenBranchesMode)
        {
            return PlasticImages.GetImage(
                getIsHiddenBranchesMode()
                    ? PlasticImages.Name.BranchHideSmall
                    : PlasticImages.Name.Branch,
                ThemeBrushes.Name.Letter);
        }

        static MergeRequestStatus ResolveMergeRequestStatus(
            BranchTreeNode node,
            AsyncMergeRequestLoader mergeRequestLoader)
        {
            return mergeRequestLoader.GetMergeRequestStatusForBranch(
                node.BranchInfo.Id);
        }

        /// <summary>
        /// Health is calculated from the loader's merge requests for the branch and then mapped to
        /// an icon. A null icon hides the image in UpdateMergeRequestIcon.
        /// </summary>
        static IImage ResolveMergeRequestHealthIcon(
            BranchTreeNode node,
            AsyncMergeRequestLoader mergeRequestLoader)
        {
            return MergeRequestStatusVisuals.GetHealthIcon(
                MergeRequestHealth.Calculate(
                    mergeRequestLoader.GetMergeRequests(
                        node.BranchInfo.Id)));
        }

        /// <summary>
        /// A count of zero or less yields null, so the label is empty. For example, a count of 2
        /// gives the localized additional-count text formatted with 2.
        /// </summary>
        static string ResolveMoreMergeRequestsText(
            BranchTreeNode node,
            AsyncMergeRequestLoader mergeRequestLoader)
        {
            int additionalMergeRequestsCount = mergeRequestLoader.GetAdditionalMergeRequestsCount(
                node.BranchInfo.Id);

            if (additionalMergeRequestsCount <= 0)
                return null;

            return PlasticLocalization.GetString(
                PlasticLocalization.Name.MergeRequestBadgeAdditionalCount,
                additionalMergeRequestsCount);
        }

        /// <summary>
        /// Loader data is used only for branches whose repository spec equals the loader's RepSpec.
        /// This also guards every other use of the loader against null.
        /// </summary>
        static bool CanResolveMergeRequestData(
            BranchTreeNode node,
            AsyncMergeRequestLoader mergeRequestLoader)
        {
            return mergeRequestLoader != null
                && mergeRequestLoader.RepSpec.Equals(node.RepositorySpec);
        }

        /// <summary>
        /// If the badge panel is not found at the expected child, the cell is left unchanged.
        /// </summary>
        static void UpdateMergeRequestBadge(
            StackPanel stack,
            int childIndex,
            MergeRequestStatus status)
        {
            BadgeCellPanel badge = FindChildDescendant<BadgeCellPanel>(stack, childIndex);
            if (badge == null)
                return;

            badge.SetData(
                MergeRequestStatusVisuals.GetIcon(status),
                MergeRequestStatusVisuals.GetText(status),
                MergeRequestStatusVisuals.GetColor(status));
        }

        /// <summary>
        /// Visibility follows the source, so a missing icon takes no layout space. The template
        /// cells are then re-measured so the row width updates for the change.
        /// </summary>
        static void UpdateMergeRequestIcon(
            StackPanel stack,
            int childIndex,
            IImage newSource)
        {
            Image icon = FindChildDescendant<Image>(stack, childIndex);
            if (icon == null)
                return;

            icon.Source = newSource;
            icon.IsVisible = newSource != null;
            icon.Margin = new Thickness(HEALTH_ICON_LEFT_MARGIN, 0, HEALTH_ICON_LEFT_MARGIN, 0);

            icon.InvalidateParentTreeDataGridTemplaceCellsMeasure();
        }

        static void UpdateMoreMergeRequestsLabel(
            StackPanel stack,
            int childIndex,
            string text)
        {
            TextBlock label = FindChildDescendant<TextBlock>(stack, childIndex);
            if (label == null)
                return;

            // Null text clears the label. Re-measuring lets the cell shrink or grow to fit the new
            // count text.
            label.Text = text;
            label.InvalidateParentTreeDataGridTemplaceCellsMeasure();
        }

        /// <summary>
        /// Takes the StackPanel child at childIndex and returns the first descendant of type T, the
        /// child itself included. T may therefore be the child or something wrapped inside it. An
        /// index past the end, or a null child, returns null.
        /// </summary>
        static T FindChildDescendant<T>(StackPanel stack, int childIndex)
            where T : Control
        {
            if (childIndex >= stack.Children.Count)
                return null;

            Control child = stack.Children[childIndex];

            if (child == null)
                return null;

            return child.FindDescendantOfType<T>(includeSelf: true);
        }
    }
}
