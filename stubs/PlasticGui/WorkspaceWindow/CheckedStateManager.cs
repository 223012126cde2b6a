// Stand-in for the GUI logic library: the checked rows of a table with check boxes, toggled from the rows' check boxes,
// the space bar or a "select all" check box.
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.VisualTree;

namespace PlasticGui.WorkspaceWindow
{
    public class CheckedStateManager<T>
    {
        public bool GetCheckedValue(T item)
        {
            return mChecked.Contains(item);
        }

        public bool HasCheckedItems()
        {
            return mChecked.Count > 0;
        }

        public List<T> GetCheckedItems()
        {
            return mChecked.ToList();
        }

        public void SetCheckedValue(T item, bool isChecked)
        {
            if (isChecked)
                mChecked.Add(item);
            else
                mChecked.Remove(item);
        }

        readonly HashSet<T> mChecked = new HashSet<T>();
    }

    public class SelectionActivator<T> where T : class
    {
        public SelectionActivator(
            TreeDataGrid table,
            CheckBox selectAllCheckBox,
            CheckedStateManager<T> checkedStateManager,
            Func<T, string> getNodeName)
        {
            mTable = table;
            mSelectAllCheckBox = selectAllCheckBox;
            mCheckedStateManager = checkedStateManager;
        }

        public void OnSelectionActivated(T item)
        {
            bool isChecked = !mCheckedStateManager.GetCheckedValue(item);
            List<T> items = mTable.RowSelection.SelectedItems.OfType<T>().ToList();

            if (!items.Contains(item))
                items = new List<T> { item };

            foreach (T selected in items)
                mCheckedStateManager.SetCheckedValue(selected, isChecked);

            Redraw();
        }

        public void OnCheckUncheckAllStateChanged()
        {
            bool isChecked = mSelectAllCheckBox.IsChecked == true;

            foreach (T item in mTable.Rows.Select(row => row.Model).OfType<T>())
                mCheckedStateManager.SetCheckedValue(item, isChecked);

            Redraw();
        }

        void Redraw()
        {
            foreach (CheckBox checkBox in mTable.GetVisualDescendants().OfType<CheckBox>())
            {
                if (checkBox.DataContext is T item)
                    checkBox.IsChecked = mCheckedStateManager.GetCheckedValue(item);
            }

            List<T> all = mTable.Rows.Select(row => row.Model).OfType<T>().ToList();
            mSelectAllCheckBox.IsChecked = all.Count > 0 && all.All(mCheckedStateManager.GetCheckedValue);
        }

        readonly TreeDataGrid mTable;
        readonly CheckBox mSelectAllCheckBox;
        readonly CheckedStateManager<T> mCheckedStateManager;
    }

    public static class BuildGetNodeNameFunction
    {
        public static Func<Codice.Client.Commands.ReportLine, string> ForReportLine()
        {
            return reportLine => reportLine.ItemPath;
        }
    }
}
