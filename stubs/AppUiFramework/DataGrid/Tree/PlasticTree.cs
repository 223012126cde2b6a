// Stand-in for the AppUiFramework UI toolkit: a tree on TreeDataGrid of a PlasticGui tree's nodes, expanded, selected
// and filtered by the view's functions, a cell made of one or several cell panels.
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Styling;

using AppUiFramework.DataGrid.CellPanels;

using PlasticGui;

namespace AppUiFramework.DataGrid.Tree
{
    public enum SelectionType
    {
        Single,
        Multiple,
        Extended = Multiple,
        Multi = Multiple,
        KeepFirstRow = Multiple
    }

    public class PlasticTree<T> : IFilterableTable, IPlasticTree<T> where T : class
    {
        public TreeDataGrid Tree { get { return mTree; } }
        public HierarchicalTreeDataGridSource<IPlasticTreeNode> Source { get { return mSource; } }

        public PlasticTree(
            PlasticTableColumn[] columns,
            Func<string, IPlasticTreeNode, PlasticTableCell> cellRenderFunction,
            Func<IPlasticTreeNode, string> searchValueFunction,
            Func<IPlasticTree, IPlasticTreeNode, bool> expandFunction,
            Func<IPlasticTreeNode, bool> defaultSelectionFunction,
            Func<IPlasticTreeNode, int> buildLevelFunction,
            IEqualityComparer<IPlasticTreeNode> nodeComparer,
            Dictionary<string, IComparer<T>> columnComparers,
            SelectionType selectionType,
            string emptyText,
            bool withFooter,
            string name,
            Thickness borderThickness)
        {
            mExpandFunction = expandFunction;
            mDefaultSelectionFunction = defaultSelectionFunction;
            mNodeComparer = nodeComparer;
            mColumnNames = PlasticTableColumn.GetColumnNames(columns);

            mSource = new HierarchicalTreeDataGridSource<IPlasticTreeNode>(new List<IPlasticTreeNode>());
            mSource.RowSelection.SingleSelect = selectionType == SelectionType.Single;

            for (int i = 0; i < columns.Length; i++)
            {
                TemplateColumn<IPlasticTreeNode> column = BuildColumn(
                    columns[i], cellRenderFunction, searchValueFunction, columnComparers);

                mSource.Columns.Add(i > 0 ? column : new HierarchicalExpanderColumn<IPlasticTreeNode>(
                    column, node => node.GetChildren(), node => node.GetChildrenCount() > 0));
            }

            mTree = ControlBuilder.TreeDataGrids.CreateTreeDataGrid(borderThickness);
            mTree.Name = name;
            mTree.Focusable = true;
            mTree.Styles.Add(new Style(selector => selector.Is<TreeDataGridCell>())
            {
                Setters = { new Setter(InputElement.FocusableProperty, false) }
            });
            mTree.Source = mSource;
        }

        public PlasticTree(
            PlasticTableColumn[] columns,
            Func<string, IPlasticTreeNode, PlasticTableCell[]> cellsRenderFunction,
            Func<IPlasticTreeNode, string> searchValueFunction,
            Func<IPlasticTree, IPlasticTreeNode, bool> expandFunction,
            Func<IPlasticTreeNode, bool> defaultSelectionFunction,
            Func<IPlasticTreeNode, int> buildLevelFunction,
            IEqualityComparer<IPlasticTreeNode> nodeComparer,
            Dictionary<string, IComparer<T>> columnComparers,
            SelectionType selectionType,
            string emptyText,
            bool withFooter,
            string name,
            Thickness borderThickness)
            : this(columns, (column, node) => BuildCellsPanel(cellsRenderFunction(column, node)),
                searchValueFunction, expandFunction, defaultSelectionFunction, buildLevelFunction, nodeComparer,
                columnComparers, selectionType, emptyText, withFooter, name, borderThickness)
        {
        }

        public PlasticTree(
            PlasticTableColumn[] columns,
            Func<string, IPlasticTreeNode, PlasticTableCell> cellRenderFunction,
            Func<IPlasticTreeNode, string> searchValueFunction,
            Func<IPlasticTree, IPlasticTreeNode, bool> expandFunction,
            Func<IPlasticTreeNode, bool> defaultSelectionFunction,
            Func<IPlasticTreeNode, int> buildLevelFunction,
            IEqualityComparer<IPlasticTreeNode> nodeComparer,
            Dictionary<string, IComparer<T>> columnComparers,
            SelectionType selectionType,
            string emptyText,
            bool withFooter,
            string name,
            Thickness borderThickness,
            object headerContextMenu,
            object rowHeightFunction)
            : this(columns, cellRenderFunction, searchValueFunction, expandFunction, defaultSelectionFunction,
                  buildLevelFunction, nodeComparer, columnComparers, selectionType, emptyText, withFooter, name,
                  borderThickness)
        {
        }

        public PlasticTree(
            PlasticTableColumn[] columns,
            Func<string, IPlasticTreeNode, PlasticTableCell> cellRenderFunction,
            Func<IPlasticTreeNode, string> searchValueFunction,
            Func<IPlasticTree, IPlasticTreeNode, bool> expandFunction,
            Func<IPlasticTreeNode, bool> defaultSelectionFunction,
            Func<IPlasticTreeNode, int> buildLevelFunction,
            IEqualityComparer<IPlasticTreeNode> nodeComparer,
            Dictionary<string, IComparer<T>> columnComparers,
            SelectionType selectionType,
            string emptyText,
            bool withFooter,
            string name)
            : this(columns, cellRenderFunction, searchValueFunction, expandFunction, defaultSelectionFunction,
                  buildLevelFunction, nodeComparer, columnComparers, selectionType, emptyText, withFooter, name,
                  new Thickness(0))
        {
        }

        public PlasticTree(
            PlasticTableColumn[] columns,
            Func<string, IPlasticTreeNode, PlasticTableCell> cellRenderFunction,
            Func<IPlasticTreeNode, string> searchValueFunction,
            Func<IPlasticTree, IPlasticTreeNode, bool> expandFunction,
            Func<IPlasticTreeNode, bool> defaultSelectionFunction,
            Func<IPlasticTreeNode, int> buildLevelFunction,
            IEqualityComparer<IPlasticTreeNode> nodeComparer,
            Dictionary<string, IComparer<T>> columnComparers,
            SelectionType selectionType,
            string emptyText,
            bool withFooter,
            string name,
            Thickness borderThickness,
            Action<IEnumerable<IPlasticTreeNode>> itemsFilled,
            Action<IPlasticTreeNode> rightClickAction = null)
            : this(columns, cellRenderFunction, searchValueFunction, expandFunction, defaultSelectionFunction,
                  buildLevelFunction, nodeComparer, columnComparers, selectionType, emptyText, withFooter, name,
                  borderThickness)
        {
            mItemsFilled = itemsFilled;
        }

        public void FillItems(IPlasticTree tree, Filter filter)
        {
            FillItemsAndSelectRows(tree, new List<T>(), filter);
        }

        public void FillItemsAndSelectRows(IPlasticTree tree)
        {
            FillItemsAndSelectRows(tree, new List<T>(), null);
        }

        public void FillItemsAndSelectRows(IPlasticTree tree, IList<T> rowsToSelect, Filter filter)
        {
            mPlasticTree = tree;

            if (filter != null)
                tree.Filter(filter, mColumnNames);

            Refresh(rowsToSelect ?? GetSelectedNodes());
            mItemsFilled?.Invoke(tree.GetNodes());
        }

        public List<IPlasticTreeNode> GetAllSelection()
        {
            return mSource.RowSelection.SelectedItems.ToList();
        }

        public List<T> GetSelectedNodes()
        {
            return mSource.RowSelection.SelectedItems.OfType<T>().ToList();
        }

        public bool HasSelectedRows()
        {
            return mSource.RowSelection.Count > 0;
        }

        public T GetSelectedNode()
        {
            return GetSelectedNodes().FirstOrDefault();
        }

        public void Dispose()
        {
            mSource.Dispose();
        }

        void IPlasticTree<T>.FillItemsAndSelectRows(
            IPlasticTree tree, List<IPlasticTreeNode> nodesToSelect, Filter filter)
        {
            FillItemsAndSelectRows(tree, nodesToSelect?.OfType<T>().ToList(), filter);
        }

        void IFilterableTable.ApplyFilter(Filter filter)
        {
            if (mPlasticTree == null)
                return;

            List<T> selectedNodes = GetSelectedNodes();
            mPlasticTree.Filter(filter, mColumnNames);
            Refresh(selectedNodes);
        }

        void Refresh(IList<T> rowsToSelect)
        {
            mSource.Items = mPlasticTree.GetNodes().ToList();

            ExpandRows();

            if (!SelectRows(node => rowsToSelect != null &&
                    rowsToSelect.Cast<IPlasticTreeNode>().Contains(node, mNodeComparer), false)
                && mDefaultSelectionFunction != null)
            {
                SelectRows(mDefaultSelectionFunction, true);
            }
        }

        void ExpandRows()
        {
            if (mExpandFunction == null)
                return;

            for (int i = 0; i < mSource.Rows.Count; i++)
            {
                IPlasticTreeNode node = (IPlasticTreeNode)mSource.Rows[i].Model;

                if (node.GetChildrenCount() > 0 && mExpandFunction(mPlasticTree, node))
                    mSource.Expand(mSource.Rows.RowIndexToModelIndex(i));
            }
        }

        bool SelectRows(Func<IPlasticTreeNode, bool> match, bool bOnlyFirst)
        {
            bool result = false;

            for (int i = 0; i < mSource.Rows.Count; i++)
            {
                if (!match((IPlasticTreeNode)mSource.Rows[i].Model))
                    continue;

                mSource.RowSelection.Select(mSource.Rows.RowIndexToModelIndex(i));
                result = true;

                if (bOnlyFirst)
                    break;
            }

            return result;
        }

        static TemplateColumn<IPlasticTreeNode> BuildColumn(
            PlasticTableColumn column,
            Func<string, IPlasticTreeNode, PlasticTableCell> cellRenderFunction,
            Func<IPlasticTreeNode, string> searchValueFunction,
            Dictionary<string, IComparer<T>> columnComparers)
        {
            TemplateColumnOptions<IPlasticTreeNode> options = new TemplateColumnOptions<IPlasticTreeNode>();
            options.IsTextSearchEnabled = searchValueFunction != null;
            options.TextSearchValueSelector = searchValueFunction;

            if (columnComparers.TryGetValue(column.Name, out IComparer<T> comparer))
            {
                options.CompareAscending = (x, y) => Compare(comparer, x, y);
                options.CompareDescending = (x, y) => Compare(comparer, y, x);
            }

            return new TemplateColumn<IPlasticTreeNode>(
                (object)column.HeaderContent ?? column.Name,
                new FuncDataTemplate<IPlasticTreeNode>(
                    (node, scope) => node == null ? null : cellRenderFunction(column.Name, node)),
                null,
                column.Width == int.MaxValue ?
                    new GridLength(1, GridUnitType.Star) : new GridLength(column.Width, GridUnitType.Pixel),
                options);
        }

        static PlasticTableCell BuildCellsPanel(PlasticTableCell[] cells)
        {
            PlasticTableCell result = new PlasticTableCell(string.Empty);
            result.Margin = new Thickness(0);
            result.Children.Clear();
            result.Children.AddRange(cells);
            return result;
        }

        static int Compare(IComparer<T> comparer, IPlasticTreeNode x, IPlasticTreeNode y)
        {
            if (x is T xNode && y is T yNode)
                return comparer.Compare(xNode, yNode);

            return 0;
        }

        IPlasticTree mPlasticTree;

        readonly TreeDataGrid mTree;
        readonly HierarchicalTreeDataGridSource<IPlasticTreeNode> mSource;
        readonly Func<IPlasticTree, IPlasticTreeNode, bool> mExpandFunction;
        Action<IEnumerable<IPlasticTreeNode>> mItemsFilled;
        readonly Func<IPlasticTreeNode, bool> mDefaultSelectionFunction;
        readonly IEqualityComparer<IPlasticTreeNode> mNodeComparer;
        readonly List<string> mColumnNames;
    }
}
