/*
 * Refreshes the cells of rows the TreeDataGrid has currently realized, in place, after calculated
 * fields such as statuses or sizes change. Each method walks the realized elements and maps every
 * row to its node. It then fetches cells by fixed column index (0 item, 1 status, 2 size, as
 * ordered in BuildColumns) and rewrites their text or images. It uses the same helpers as
 * ExplorerTreeDefinition's renderer, so refreshed cells match freshly built ones. Rows that are
 * not realized are not touched.
 */
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.VisualTree;

using AppUiFramework.DataGrid;
using static AppUiFramework.DataGrid.CellPanels.PlasticTableCellBuilder;

using Codice.CM.Common;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Configuration;
using PlasticGui;

namespace GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    internal static class RedrawColumnInRealizedRows
    {
        /// <summary>
        /// Refreshes only the item icon and its height, for example after lock or cut state
        /// changes. Returns at once if the rows presenter has not been created yet.
        /// </summary>
        internal static void ForItemIcon(
            TreeDataGrid tree,
            WorkspaceInfo wkInfo,
            GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.WkExplorerCalculatedFields wkExplorerCalculatedFields)
        {
            if (tree.RowsPresenter == null)
                return;

            foreach (Control control in tree.RowsPresenter.GetRealizedElements())
            {
                // Realized elements may include controls that are not rows; these are skipped.
                TreeDataGridRow row = control as TreeDataGridRow;

                if (row == null)
                    continue;

                ExplorerTreeViewNode node =
                    (ExplorerTreeViewNode)DataGridOperations.GetNodeAtRow<IPlasticTreeNode>(
                        tree, row.RowIndex);

                // A cell that is not realized comes back null, and that row is skipped.
                Control itemCell = tree.TryGetCell(0, row.RowIndex);

                if (itemCell == null)
                    continue;

                UpdateItemColumnImage(
                    itemCell, wkInfo, node, wkExplorerCalculatedFields);
            }
        }

        /// <summary>
        /// Rewrites the text of the item, status and size columns, plus the item icon and the
        /// status icon. The calculated fields are fetched once and shared by every row.
        /// </summary>
        internal static void ForItemsStatusAndSize(
            TreeDataGrid tree,
            WorkspaceInfo wkInfo,
            System.Func<GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.WkExplorerCalculatedFields>
                getCalculatedFields)
        {
            if (tree.RowsPresenter == null)
                return;

            GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.WkExplorerCalculatedFields
                wkExplorerCalculatedFields = getCalculatedFields();

            foreach (Control control in tree.RowsPresenter.GetRealizedElements())
            {
                TreeDataGridRow row = control as TreeDataGridRow;

                if (row == null)
                    continue;

                ExplorerTreeViewNode node =
                    (ExplorerTreeViewNode)DataGridOperations.GetNodeAtRow<IPlasticTreeNode>(
                        tree, row.RowIndex);

                // These literal indexes must stay in step with ITEM, STATUS and SIZE_COLUMN_INDEX
                // and with the column order in BuildColumns.
                List<int> columnIndexes = new List<int>();
                columnIndexes.Add(0);
                columnIndexes.Add(1);
                columnIndexes.Add(2);

                foreach (int columnIndex in columnIndexes)
                {
                    Control cell = tree.TryGetCell(columnIndex, row.RowIndex);

                    if (cell == null)
                        continue;

                    UpdateColumnText(
                        cell,
                        tree,
                        node,
                        wkExplorerCalculatedFields,
                        columnIndex);

                    if (columnIndex == 0)
                        UpdateItemColumnImage(
                            cell, wkInfo, node, wkExplorerCalculatedFields);

                    if (columnIndex == 1)
                        UpdateStatusColumnImage(cell, node);
                }
            }
        }

        /// <summary>
        /// Refreshes only the status-column icons, leaving all text as it is.
        /// </summary>
        internal static void ForStatus(TreeDataGrid tree)
        {
            if (tree.RowsPresenter == null)
                return;

            foreach (Control control in tree.RowsPresenter.GetRealizedElements())
            {
                TreeDataGridRow row = control as TreeDataGridRow;

                if (row == null)
                    continue;

                ExplorerTreeViewNode node =
                    (ExplorerTreeViewNode)DataGridOperations.GetNodeAtRow<IPlasticTreeNode>(
                        tree, row.RowIndex);

                Control statusCell = tree.TryGetCell(1, row.RowIndex);

                if (statusCell == null)
                    continue;

                UpdateStatusColumnImage(statusCell, node);
            }
        }

        /// <summary>
        /// Does nothing when the cell has no text panel. The column's header is passed as the
        /// column name, so the text matches what the renderer produced for the same localized
        /// header.
        /// </summary>
        static void UpdateColumnText(
            Control cell,
            TreeDataGrid tree,
            ExplorerTreeViewNode node,
            GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.WkExplorerCalculatedFields calculatedFields,
            int columnIndex)
        {
            ICellPanelWithText cellPanelWithText =
                cell.FindDescendantOfType<ICellPanelWithText>();

            if (cellPanelWithText == null)
                return;

            cellPanelWithText.SetText(
                ConfigurationTreeInfoView.GetColumnText(
                    node.Node,
                    calculatedFields,
                    (string)tree.Columns[columnIndex].Header));
        }

        /// <summary>
        /// Uses the same icon and height rules as the render function, so cut, locked and retained
        /// states show the same way after a refresh.
        /// </summary>
        static void UpdateItemColumnImage(
            Control cell,
            WorkspaceInfo wkInfo,
            ExplorerTreeViewNode node,
            GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.WkExplorerCalculatedFields calculatedFields)
        {
            Image image = cell.FindDescendantOfType<Image>();

            image.Source = ExplorerTreeDefinition.GetNodeIcon(
                wkInfo, node, calculatedFields);
            image.Height = ExplorerTreeDefinition.GetNodeIconHeight(
                node, calculatedFields);
        }

        /// <summary>
        /// The image is hidden when there is no status icon (no VFS state), so an empty image is
        /// not shown.
        /// </summary>
        static void UpdateStatusColumnImage(
            Control cell, ExplorerTreeViewNode node)
        {
            Avalonia.Media.IImage statusIcon =
                ExplorerTreeDefinition.GetStatusIcon(node);

            Image image = cell.FindDescendantOfType<Image>();

            image.Source = statusIcon;
            image.IsVisible = statusIcon != null;
        }
    }
}
