// Stand-in for the AppUiFramework UI toolkit: the checked rows of a checkable table, toggled from the selection, a
// row's check box or a check-all box; a row's ".meta" pair follows it.
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.VisualTree;

namespace AppUiFramework.DataGrid.Table
{
    public class CheckedStateManager<T>
    {
        public void SetCheckedValue(T item, bool bChecked)
        {
            if (bChecked)
                mChecked.Add(item);
            else
                mChecked.Remove(item);
        }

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

        readonly HashSet<T> mChecked = new HashSet<T>();
    }

    public class SelectionActivator<T>
    {
        public SelectionActivator(
            TreeDataGrid table,
            CheckBox checkAllBox,
            CheckedStateManager<T> checkedStateManager,
            Func<T, string> getName)
        {
            mTable = table;
            mCheckAllBox = checkAllBox;
            mCheckedStateManager = checkedStateManager;
            mGetName = getName;
        }

        public void OnSelectionActivated(T item)
        {
            List<T> items = mTable.RowSelection.SelectedItems.OfType<T>().ToList();

            if (!items.Contains(item))
                items = new List<T> { item };

            bool bChecked = !mCheckedStateManager.GetCheckedValue(item);

            foreach (T selected in items)
                SetChecked(selected, bChecked);

            Redraw();
        }

        public void OnCheckUncheckAllStateChanged()
        {
            foreach (T item in GetItems())
                mCheckedStateManager.SetCheckedValue(item, mCheckAllBox.IsChecked == true);

            Redraw();
        }

        void SetChecked(T item, bool bChecked)
        {
            mCheckedStateManager.SetCheckedValue(item, bChecked);

            string name = mGetName(item);
            string pairName = name.EndsWith(META_EXTENSION, StringComparison.OrdinalIgnoreCase) ?
                name.Substring(0, name.Length - META_EXTENSION.Length) : name + META_EXTENSION;

            foreach (T pair in GetItems().Where(other => mGetName(other) == pairName))
                mCheckedStateManager.SetCheckedValue(pair, bChecked);
        }

        void Redraw()
        {
            mCheckAllBox.IsChecked = GetItems().All(mCheckedStateManager.GetCheckedValue);

            foreach (TreeDataGridRow row in mTable.GetVisualDescendants().OfType<TreeDataGridRow>())
            {
                CheckBox checkBox = row.FindDescendantOfType<CheckBox>();

                if (checkBox != null && row.DataContext is T item)
                    checkBox.IsChecked = mCheckedStateManager.GetCheckedValue(item);
            }
        }

        IEnumerable<T> GetItems()
        {
            return mTable.Rows.Select(row => row.Model).OfType<T>();
        }

        readonly TreeDataGrid mTable;
        readonly CheckBox mCheckAllBox;
        readonly CheckedStateManager<T> mCheckedStateManager;
        readonly Func<T, string> mGetName;

        const string META_EXTENSION = ".meta";
    }
}
