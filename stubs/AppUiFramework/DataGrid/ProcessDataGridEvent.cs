// Stand-in for the AppUiFramework UI toolkit: runs a table's actions for the events that hit one of its rows.
using System;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.VisualTree;

namespace AppUiFramework.DataGrid
{
    public static class ProcessDataGridEvent
    {
        public static void DoubleTapped(TreeDataGrid table, Action action, RoutedEventArgs args)
        {
            if (!IsOnRowOf(table, args.Source as Control))
                return;

            action();
        }

        public interface IPlasticContextMenu
        {
            void Popup(Control control, Avalonia.Point position);
        }

        static bool IsOnRowOf(TreeDataGrid table, Control source)
        {
            TreeDataGridRow row = source?.FindAncestorOfType<TreeDataGridRow>(true);

            return row != null && row.FindAncestorOfType<TreeDataGrid>() == table;
        }
    }
}
