// Stand-in for the AppUiFramework UI toolkit: a list box's selection kept across a refill, and its context menu.
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;

namespace AppUiFramework.ListBox
{
    public static class ListBoxOperations
    {
        public static List<T> GetSelectedNodes<T>(Avalonia.Controls.ListBox listBox)
        {
            return listBox.SelectedItems?.OfType<T>().ToList() ?? new List<T>();
        }

        public static int GetFirstSelectedRow(Avalonia.Controls.ListBox listBox)
        {
            return listBox.SelectedIndex;
        }

        public static void SetSelectedRows<T>(
            Avalonia.Controls.ListBox listBox,
            List<T> rowsToSelect,
            int firstSelectedRow,
            Func<T, T, bool> areEqual)
        {
            List<T> items = listBox.ItemsSource?.OfType<T>().ToList() ?? new List<T>();
            List<T> toSelect = items.Where(item => rowsToSelect.Any(row => areEqual(row, item))).ToList();

            listBox.SelectedItems.Clear();

            foreach (T item in toSelect)
                listBox.SelectedItems.Add(item);

            if (toSelect.Count == 0 && rowsToSelect.Count > 0 && items.Count > 0)
                listBox.SelectedIndex = Math.Min(firstSelectedRow, items.Count - 1);
        }
    }

    public static class ProcessListBoxEvent
    {
        public interface IPlasticContextMenu
        {
            void Popup(Control control, Avalonia.Point position);
        }

        public static void ContextRequested(
            IPlasticContextMenu menu, Avalonia.Controls.ListBox listBox, ContextRequestedEventArgs e)
        {
            if (!e.TryGetPosition(listBox, out Avalonia.Point position))
                position = new Avalonia.Point(0, 0);

            menu.Popup(listBox, position);
            e.Handled = true;
        }
    }
}
