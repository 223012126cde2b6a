/*
 * Refreshes cells in the rows a TreeDataGrid currently has realized, without rebuilding the model,
 * so text, color and checkbox state follow changes to the configuration nodes. ForItems and
 * ForTableItems rewrite column 0, for tree nodes and for search results respectively, and both go
 * through UpdateCell. ForSize rewrites only the text of column 2. Rows that aren't realized are
 * left alone and get current values when they are next built.
 */
using System;

using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.VisualTree;

using Codice.Client.Common.GameUI;

using AppUiFramework;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.CellPanels;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Configuration;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Search;
using PlasticGui;

namespace GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Configuration
{
    internal class RedrawColumnInRealizedRows
    {
        internal static void ForItems(TreeDataGrid tree, Func<WkExplorerCalculatedFields> getCalculatedFields)
        {
            // RowsPresenter is null until the grid has built its row area, and then there is
            // nothing to redraw.
            if (tree.RowsPresenter == null)
                return;

            // The calculated fields are fetched once and shared by every row in this pass.
            WkExplorerCalculatedFields calculatedFields = getCalculatedFields();
            foreach (Control rowObject in tree.RowsPresenter.GetRealizedElements())
            {
                // Realized elements that aren't TreeDataGridRow instances are skipped.
                if (!(rowObject is TreeDataGridRow row))
                    continue;

                // The cast requires every row of this grid to hold a ConfigurationTreeViewNode.
                var node = (ConfigurationTreeViewNode)DataGridOperations.GetNodeAtRow<IPlasticTreeNode>(
                    tree, row.RowIndex);
                // A cell that isn't realized comes back null and is skipped.
                Control cell = tree.TryGetCell(0, row.RowIndex);

                if (cell == null)
                    continue;

                // The column header text selects which value GetColumnText returns. The callback
                // defers that lookup until UpdateCell finds a text panel.
                UpdateCell(cell, node.Node, () => ConfigurationTreeInfoView.GetColumnText(
                    node.Node, calculatedFields, (string) tree.Columns[0].Header));
            }
        }

        internal static void ForTableItems(TreeDataGrid tree, Func<WkExplorerCalculatedFields> getCalculatedFields)
        {
            if (tree.RowsPresenter == null)
                return;

            WkExplorerCalculatedFields calculatedFields = getCalculatedFields();
            foreach (Control rowObject in tree.RowsPresenter.GetRealizedElements())
            {
                if (!(rowObject is TreeDataGridRow row))
                    continue;

                // Here the rows hold search results, and the text comes from SearchResultsInfoView
                // instead of the tree info view.
                var node = DataGridOperations.GetNodeAtRow<ConfigurationTreeSearchResult>(
                    tree, row.RowIndex);
                Control cell = tree.TryGetCell(0, row.RowIndex);

                if (cell == null)
                    continue;

                UpdateCell(cell, node.Node, () => SearchResultsInfoView.GetColumnText(
                    node, (string) tree.Columns[0].Header));
            }
        }

        internal static void ForSize(TreeDataGrid tree, Func<WkExplorerCalculatedFields> getCalculatedFields)
        {
            if (tree.RowsPresenter == null)
                return;

            WkExplorerCalculatedFields calculatedFields = getCalculatedFields();
            foreach (Control rowObject in tree.RowsPresenter.GetRealizedElements())
            {
                if (!(rowObject is TreeDataGridRow row))
                    continue;

                var node = (ConfigurationTreeViewNode)DataGridOperations.GetNodeAtRow<IPlasticTreeNode>(
                    tree, row.RowIndex);
                Control cell = tree.TryGetCell(2, row.RowIndex);

                if (cell == null)
                    continue;

                // Only the text is replaced for this column, and the color and checkbox are left
                // as they are.
                var cellPanelWithText = cell.FindDescendantOfType<PlasticTableCellBuilder.ICellPanelWithText>();

                if (cellPanelWithText == null)
                    continue;

                cellPanelWithText.SetText(ConfigurationTreeInfoView.GetColumnText(
                    node.Node, calculatedFields, (string) tree.Columns[2].Header));
            }
        }

        /// <summary>
        /// Expects the cell to contain a TextBlock and a CheckBox, while the text panel is optional
        /// and the callback runs only when it exists.
        /// </summary>
        static void UpdateCell(Control cell, ConfigurationTreeNode node, Func<string> callback)
        {
            var textLabel = cell.FindDescendantOfType<TextBlock>();

            var cellPanelWithText = cell.FindDescendantOfType<PlasticTableCellBuilder.ICellPanelWithText>();

            if (cellPanelWithText != null)
                cellPanelWithText.SetText(callback());

            // The same color drives both the label foreground and the checkbox classes. For
            // example, a red, fully checked node gets a red label and the fullCheck, small, red
            // classes.
            PlasticTableCell.ColorType color = ConfigurationTreeNodeColor.GetNodeForeColor(node);
            PlasticTableCell.StyleType style = ConfigurationTreeNodeColor.GetNodeStyleType(node);
            textLabel.Foreground = PlasticTableCellBuilder.GetTextBlockForeground(style, color);
            textLabel.FontWeight = PlasticTableCellBuilder.GetTextBlockFontWeight(style);

            var checkBox = cell.FindDescendantOfType<CheckBox>();
            checkBox.IsChecked = node.IsChecked;
            // Replace swaps the whole class set, so a node that went from full to partial check
            // loses fullCheck.
            checkBox.Classes.Replace(GetCheckboxClasses.ForNode(node, color));
        }
    }
}
