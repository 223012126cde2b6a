// Stand-in for the AppUiFramework UI toolkit: a table on TreeDataGrid whose rows are sorted by column comparers (unless the user
// can't sort it) and filtered by a filter function.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Templates;
using Avalonia.Layout;

using AppUiFramework.DataGrid.CellPanels;

using PlasticGui;

namespace AppUiFramework.DataGrid.Table
{
    public enum ItemClickAction
    {
        Select,
        ToggleSelection
    }

    public enum TableFilterType
    {
        Simple,
        Advanced
    }

    public class PlasticTable<T> : IFilterableTable, IPlasticTable<T> where T : class
    {
        public TreeDataGrid Table { get { return mTable; } }

        public PlasticTable(
            PlasticTableColumn[] columns,
            Func<string, T, PlasticTableCell> cellRenderFunction,
            Func<T, string> searchValueFunction,
            IEqualityComparer<T> rowComparer,
            Dictionary<string, IComparer<T>> columnComparers,
            Func<string, IList<T>, IList<T>> filterFunction,
            int defaultSortColumnIdx,
            string emptyText,
            bool withFooter,
            string name)
        {
            mRowComparer = rowComparer;
            mFilterFunction = filterFunction;

            mSource = new FlatTreeDataGridSource<T>(new List<T>());

            foreach (PlasticTableColumn column in columns)
            {
                mSource.Columns.Add(BuildColumn(
                    column, cellRenderFunction, searchValueFunction, columnComparers));
            }

            ((ITreeDataGridSource)mSource).SortBy(
                mSource.Columns[Math.Min(defaultSortColumnIdx, columns.Length - 1)], ListSortDirection.Ascending);

            mTable = new TreeDataGrid();
            mTable.Name = name;
            mTable.Source = mSource;
            mTable.PropertyChanged += Table_PropertyChanged;
        }

        public PlasticTable(
            PlasticTableColumn[] columns,
            Func<string, T, PlasticTableCell> cellRenderFunction,
            Func<T, string> searchValueFunction,
            IEqualityComparer<T> rowComparer,
            Dictionary<string, IComparer<T>> columnComparers,
            Func<string, IList<T>, IList<T>> filterFunction,
            int defaultSortColumnIdx,
            string emptyText,
            bool withFooter,
            string name,
            Avalonia.Thickness borderThickness)
            : this(columns, cellRenderFunction, searchValueFunction, rowComparer, columnComparers,
                  filterFunction, defaultSortColumnIdx, emptyText, withFooter, name)
        {
            mTable.BorderThickness = borderThickness;
        }

        public PlasticTable(
            PlasticTableColumn[] columns,
            Func<string, T, PlasticTableCell[]> cellsRenderFunction,
            Func<T, string> searchValueFunction,
            IEqualityComparer<T> rowComparer,
            Dictionary<string, IComparer<T>> columnComparers,
            Func<string, IList<T>, IList<T>> filterFunction,
            TableFilterType filterType,
            string emptyText,
            bool withFooter,
            string name,
            Avalonia.Thickness borderThickness,
            Action<IList<T>> rowsShown)
            : this(columns, (column, row) => cellsRenderFunction(column, row)[0], searchValueFunction, rowComparer,
                  columnComparers, filterFunction, 0, emptyText, withFooter, name, borderThickness)
        {
            mRowsShown = rowsShown;
        }

        public PlasticTable(
            PlasticTableColumn[] columns,
            Func<string, T, PlasticTableCell[]> cellsRenderFunction,
            Func<T, string> searchValueFunction,
            IEqualityComparer<T> rowComparer,
            Dictionary<string, IComparer<T>> columnComparers,
            Func<string, IList<T>, IList<T>> filterFunction,
            ItemClickAction itemClickAction,
            string emptyText,
            bool withFooter,
            string name)
            : this(columns, (column, row) => cellsRenderFunction(column, row)[0], searchValueFunction, rowComparer,
                  columnComparers, filterFunction, 0, emptyText, withFooter, name)
        {
            mSource.RowSelection.SingleSelect = itemClickAction == ItemClickAction.Select;
        }

        public PlasticTable(
            PlasticTableColumn[] columns,
            Func<string, T, PlasticTableCell> cellRenderFunction,
            Func<T, string> searchValueFunction,
            IEqualityComparer<T> rowComparer,
            Dictionary<string, IComparer<T>> columnComparers,
            Func<string, IList<T>, IList<T>> filterFunction,
            int defaultSortColumnIdx,
            string emptyText,
            bool withFooter,
            string name,
            Avalonia.Thickness borderThickness,
            object headerContextMenu)
            : this(columns, cellRenderFunction, searchValueFunction, rowComparer, columnComparers,
                  filterFunction, defaultSortColumnIdx, emptyText, withFooter, name, borderThickness)
        {
        }

        public PlasticTable(
            PlasticTableColumn[] columns,
            Func<string, T, PlasticTableCell> cellRenderFunction,
            Func<T, string> searchValueFunction,
            IEqualityComparer<T> rowComparer,
            Dictionary<string, IComparer<T>> columnComparers,
            Func<string, IList<T>, IList<T>> filterFunction,
            SelectionMode selectionMode,
            string emptyText,
            bool withFooter,
            string name,
            Avalonia.Thickness borderThickness,
            object headerContextMenu)
            : this(columns, cellRenderFunction, searchValueFunction, rowComparer, columnComparers,
                  filterFunction, 0, emptyText, withFooter, name, borderThickness)
        {
            mSource.RowSelection.SingleSelect = !selectionMode.HasFlag(SelectionMode.Multiple);
        }

        public PlasticTable(
            PlasticTableColumn[] columns,
            Func<string, T, PlasticTableCell> cellRenderFunction,
            Func<T, string> searchValueFunction,
            IEqualityComparer<T> rowComparer,
            Dictionary<string, IComparer<T>> columnComparers,
            Func<string, IList<T>, IList<T>> filterFunction,
            SelectionMode selectionMode,
            string emptyText,
            bool withFooter,
            string name)
            : this(columns, cellRenderFunction, searchValueFunction, rowComparer, columnComparers,
                  filterFunction, 0, emptyText, withFooter, name)
        {
            mSource.RowSelection.SingleSelect = !selectionMode.HasFlag(SelectionMode.Multiple);
        }

        public int GetSelectedRowsCount()
        {
            return mSource.RowSelection.Count;
        }

        public List<T> GetSelectedRows()
        {
            return mSource.RowSelection.SelectedItems.ToList();
        }

        public void SetSelectedRows(IList<T> rows)
        {
            mSource.RowSelection.Clear();
            Refresh(rows);
        }

        public void FillEntriesAndSelectRows(
            IList<T> entries, IList<T> rowsToSelect = null, string filterText = null)
        {
            SetEntries(entries);
            mFilterText = filterText;

            Refresh(rowsToSelect);
        }

        public int GetUnfilteredCount()
        {
            return mEntries == null ? 0 : mEntries.Count;
        }

        public bool HasSelectedRows()
        {
            return mSource.RowSelection.Count > 0;
        }

        public T GetSelectedRow()
        {
            return mSource.RowSelection.SelectedItem;
        }

        public void Dispose()
        {
            SetEntries(null);
            mSource.Dispose();
        }

        void IFilterableTable.ApplyFilter(Filter filter)
        {
            mFilterText = filter.Text;

            Refresh(mSource.RowSelection.SelectedItems.ToList());
        }

        void Table_PropertyChanged(object sender, AvaloniaPropertyChangedEventArgs e)
        {
            if (e.Property != TreeDataGrid.CanUserSortColumnsProperty || mTable.CanUserSortColumns)
                return;

            List<IColumn<T>> columns = mSource.Columns.ToList<IColumn<T>>();
            mSource.Columns.Clear();

            mSource = new FlatTreeDataGridSource<T>(mSource.Items);
            foreach (IColumn<T> column in columns)
            {
                column.SortDirection = null;
                mSource.Columns.Add(column);
            }

            mTable.Source = mSource;
        }

        void Entries_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh(mSource.RowSelection.SelectedItems.ToList());
        }

        void SetEntries(IList<T> entries)
        {
            if (mEntries is INotifyCollectionChanged oldEntries)
                oldEntries.CollectionChanged -= Entries_CollectionChanged;

            mEntries = entries;

            if (mEntries is INotifyCollectionChanged newEntries)
                newEntries.CollectionChanged += Entries_CollectionChanged;
        }

        void Refresh(IList<T> rowsToSelect)
        {
            IList<T> rows = GetFilteredEntries();
            mSource.Items = rows;
            mRowsShown?.Invoke(rows);

            if (rowsToSelect == null)
                return;

            for (int i = 0; i < rows.Count; i++)
            {
                if (rowsToSelect.Contains(rows[i], mRowComparer))
                    mSource.RowSelection.Select(new IndexPath(i));
            }
        }

        IList<T> GetFilteredEntries()
        {
            if (mFilterFunction == null || string.IsNullOrEmpty(mFilterText))
                return new List<T>(mEntries);

            return mFilterFunction(mFilterText, mEntries);
        }

        static TemplateColumn<T> BuildColumn(
            PlasticTableColumn column,
            Func<string, T, PlasticTableCell> cellRenderFunction,
            Func<T, string> searchValueFunction,
            Dictionary<string, IComparer<T>> columnComparers)
        {
            TemplateColumnOptions<T> options = new TemplateColumnOptions<T>();
            options.IsTextSearchEnabled = searchValueFunction != null;
            options.TextSearchValueSelector = searchValueFunction;

            if (columnComparers.TryGetValue(column.Name, out IComparer<T> comparer))
            {
                options.CompareAscending = comparer.Compare;
                options.CompareDescending = (x, y) => comparer.Compare(y, x);
            }

            return new TemplateColumn<T>(
                column.Name,
                new FuncDataTemplate<T>((row, scope) => BuildCell(column, cellRenderFunction, row)),
                null,
                GetWidth(column.Width),
                options);
        }

        static Control BuildCell(
            PlasticTableColumn column, Func<string, T, PlasticTableCell> cellRenderFunction, T row)
        {
            if (row == null)
                return null;

            PlasticTableCell result = cellRenderFunction(column.Name, row);
            result.HorizontalAlignment = column.RenderMode == PlasticTableColumn.Render.Number ?
                HorizontalAlignment.Right : HorizontalAlignment.Left;
            return result;
        }

        static GridLength GetWidth(int width)
        {
            if (width == int.MaxValue)
                return new GridLength(1, GridUnitType.Star);

            return new GridLength(width, GridUnitType.Pixel);
        }

        IList<T> mEntries;
        string mFilterText;
        Action<IList<T>> mRowsShown;

        readonly TreeDataGrid mTable;
        FlatTreeDataGridSource<T> mSource;
        readonly IEqualityComparer<T> mRowComparer;
        readonly Func<string, IList<T>, IList<T>> mFilterFunction;
    }
}
