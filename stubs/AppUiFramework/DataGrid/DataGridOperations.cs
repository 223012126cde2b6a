// Stand-in for the AppUiFramework UI toolkit: reads and sets the selected row of a table by its position.
using Avalonia.Controls;

namespace AppUiFramework.DataGrid
{
    public static class DataGridOperations
    {
        public static int GetFirstSelectedRow(TreeDataGrid table)
        {
            if (table.RowSelection == null || table.RowSelection.Count == 0)
                return -1;

            return table.Rows.ModelIndexToRowIndex(table.RowSelection.SelectedIndex);
        }

        public static void SelectRow(TreeDataGrid table, int row)
        {
            if (row < 0 || row >= table.Rows.Count)
                return;

            table.RowSelection.SelectedIndex = table.Rows.RowIndexToModelIndex(row);
        }
    }
}
