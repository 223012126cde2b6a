// Stand-in for the AppUiFramework UI toolkit: selects the rows of a table that show some nodes.
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;

namespace AppUiFramework.DataGrid.Table
{
    public static class TableOperations
    {
        public static void ClearSelectionIfSenderOutside(TreeDataGrid table, object sender)
        {
            if (table.RowSelection.SelectedItems.Contains(sender))
                return;

            table.RowSelection.Clear();

            for (int row = 0; row < table.Rows.Count; row++)
            {
                if (table.Rows[row].Model == sender)
                    table.RowSelection.Select(table.Rows.RowIndexToModelIndex(row));
            }
        }

        public static void SetSelectedRows(
            TreeDataGrid table, List<object> nodes, int rowToShow, IEqualityComparer<object> comparer)
        {
            table.RowSelection.Clear();

            for (int row = 0; row < table.Rows.Count; row++)
            {
                if (nodes.Contains(table.Rows[row].Model, comparer))
                    table.RowSelection.Select(table.Rows.RowIndexToModelIndex(row));
            }

            if (rowToShow >= 0)
                table.RowsPresenter?.BringIntoView(rowToShow);
        }
    }
}
