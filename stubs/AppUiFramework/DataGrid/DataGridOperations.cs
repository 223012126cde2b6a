// Stand-in for the AppUiFramework UI toolkit: reads, sets and moves up and down the selected row of a table, in the
// shown order, and finds the rows to keep selected when a table's rows change.
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;

namespace AppUiFramework.DataGrid
{
    public static class DataGridOperations
    {
        public static T GetFirstSelectedNode<T>(TreeDataGrid table) where T : class
        {
            return table.RowSelection?.SelectedItems.OfType<T>().FirstOrDefault();
        }

        public static bool CanSelectPreviousRow(TreeDataGrid table)
        {
            return GetSelectedRowIndex(table) > 0;
        }

        public static bool CanSelectNextRow(TreeDataGrid table)
        {
            int row = GetSelectedRowIndex(table);
            return row >= 0 && row < table.Rows.Count - 1;
        }

        public static void SelectPreviousRow(TreeDataGrid table)
        {
            if (CanSelectPreviousRow(table))
                SelectRowIndex(table, GetSelectedRowIndex(table) - 1);
        }

        public static void SelectNextOrFirstRow(TreeDataGrid table)
        {
            if (table.Rows.Count == 0)
                return;

            SelectRowIndex(table, CanSelectNextRow(table) ? GetSelectedRowIndex(table) + 1 : 0);
        }

        public static T GetNodeAtRow<T>(TreeDataGrid table, int row)
        {
            return (T)table.Rows[row].Model;
        }

        public static List<object> GetSelectedOrNearestNode(
            TreeDataGrid table, List<object> shownNodes, List<object> newNodes)
        {
            List<object> result = table.RowSelection.SelectedItems.Where(newNodes.Contains).ToList();

            if (result.Count > 0 || table.RowSelection.Count == 0 || shownNodes == null || newNodes.Count == 0)
                return result;

            int index = Math.Min(shownNodes.IndexOf(table.RowSelection.SelectedItem), newNodes.Count - 1);
            result.Add(newNodes[Math.Max(index, 0)]);
            return result;
        }

        public static List<T> GetSelectedNodes<T>(TreeDataGrid table)
        {
            return table.RowSelection.SelectedItems.Cast<T>().ToList();
        }

        public static int GetFirstSelectedRow(TreeDataGrid table)
        {
            return GetSelectedRowIndex(table);
        }

        public static void SelectRow(TreeDataGrid table, int row)
        {
            if (row >= 0 && row < table.Rows.Count)
                SelectRowIndex(table, row);
        }

        static int GetSelectedRowIndex(TreeDataGrid table)
        {
            IndexPath selected = table.RowSelection.SelectedIndex;
            return selected.Count == 0 ? -1 : table.Rows.ModelIndexToRowIndex(selected);
        }

        static void SelectRowIndex(TreeDataGrid table, int row)
        {
            table.RowSelection.SelectedIndex = table.Rows.RowIndexToModelIndex(row);
            table.RowsPresenter?.BringIntoView(row);
        }
    }
}
