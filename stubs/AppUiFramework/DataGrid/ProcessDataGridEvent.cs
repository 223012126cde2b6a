// Stand-in for the AppUiFramework UI toolkit: runs a table's actions for the events that hit one of its rows, and
// opens its context menu.
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.VisualTree;

namespace AppUiFramework.DataGrid
{
    public static class ProcessDataGridEvent
    {
        public static void ContextRequested(
            TreeDataGrid table, IPlasticContextMenu menu, Control control, ContextRequestedEventArgs args)
        {
            Point position;

            if (!args.TryGetPosition(control, out position))
                position = new Point(control.Bounds.Width / 2, control.Bounds.Height / 2);

            menu.Popup(control, position);
            args.Handled = true;
        }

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
