/*
 * Connects the search results table to the search text box and to item navigation. Up, Down and
 * Enter typed in the search box are passed on to the table, hovering a row selects it, and Enter
 * or a click on a row expands the tree to the selected item through ItemsNavigator. Escape in the
 * table sends focus back to the search box. The table's event handlers are registered through one
 * exception catcher in BuildComponents and removed in Dispose.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.VisualTree;

using Codice.Client.Common;

using AppUiFramework.Exceptions;

using PlasticGui.WorkspaceWindow.Items;

namespace PlasticAvalonia.WorkspaceWindow.Views.Items.Search
{
    internal class ItemSearchViewController : IDisposable
    {
        internal TreeDataGrid Table { get { return mTable.Table; } }

        internal ItemSearchViewController(
            ISearchResultPathFormatter pathFormatter,
            ItemsNavigator navigator,
            IFocusSearchTextBox focusSearchTextBox)
        {
            mPathFormatter = pathFormatter;
            mItemSearchNavigator = navigator;
            mFocusSearchTextBox = focusSearchTextBox;

            BuildComponents();
        }

        public void Dispose()
        {
            mEventExceptionsCatcher.UnsetKeyDownEvent(
                mTable.Table, Table_KeyDown);
            mEventExceptionsCatcher.UnsetPointerPressedEvent(
                mTable.Table, Table_PointerPressed);
            mEventExceptionsCatcher.UnsetPointerMovedEvent(
                mTable.Table, Table_PointerMoved);
        }

        /// <summary>
        /// Keeps the selected row index across a refresh, or falls back to the first row when
        /// nothing is selected. For example, if row 2 was selected, row 2 of the new list is
        /// selected even when it now holds a different result. A null list is treated as empty.
        /// </summary>
        internal void Update(System.Collections.Generic.List<PathSearchResult> results)
        {
            if (results == null)
                results = new System.Collections.Generic.List<PathSearchResult>();

            IndexPath selectedItem = mTable.Table.RowSelection.SelectedIndex >= 0 ?
                mTable.Table.RowSelection.SelectedIndex : new IndexPath(0);

            mTable.Update(results);

            mTable.Table.RowSelection.Select(selectedItem);
        }

        /// <summary>
        /// Only Up, Down and Enter are acted on, so ordinary typing stays in the search box.
        /// </summary>
        internal void ProcessSearchFieldKeyDown(KeyEventArgs e)
        {
            if (e.Key != Key.Up && e.Key != Key.Down && e.Key != Key.Enter)
                return;

            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                NavigateToSelectedItem();
                return;
            }

            // When nothing is selected yet, the first Down selects the first row instead of
            // letting the grid move from no selection.
            if (e.Key == Key.Down && mTable.Table.RowSelection.SelectedItem == null)
            {
                e.Handled = true;
                mTable.Table.RowSelection.Select(new IndexPath(0));
                return;
            }

            // Other Up and Down presses are re-raised on the table, so the grid's own keyboard
            // handling moves the selection while focus stays in the search box.
            mTable.Table.RaiseEvent(e);
        }

        internal void NavigateToSelectedItem()
        {
            PathSearchResult selectedItem =
                (PathSearchResult) mTable.Table.RowSelection.SelectedItem;

            if (selectedItem == null)
                return;

            mItemSearchNavigator.ExpandToItem(selectedItem);
        }

        /// <summary>
        /// Hit-tests the click point so that clicks on empty space below the rows do nothing.
        /// Because Table_PointerMoved selects the row under the pointer, the row selected when the
        /// click lands is the one under the cursor, and that row is navigated to.
        /// </summary>
        void Table_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            Point clickPoint = e.GetPosition(mTable.Table);
            Visual visual = (Visual)mTable.Table.GetVisualAt(clickPoint);

            if (visual?.FindAncestorOfType<TreeDataGridRow>() == null)
                return;

            mFocusSearchTextBox.Cancel(true);
            NavigateToSelectedItem();
        }

        void Table_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Escape)
                return;

            mFocusSearchTextBox.FocusSearchTextBox(true);
            e.Handled = true;
        }

        /// <summary>
        /// Hover-to-select: the row under the pointer becomes the selection. Its display row index
        /// is first converted to a model index.
        /// </summary>
        void Table_PointerMoved(object sender, PointerEventArgs e)
        {
            if (!(e.Source is Control sourceControl))
                return;

            if (!mTable.Table.TryGetRow(sourceControl, out TreeDataGridRow targetRow))
                return;

            IndexPath modelIndex = mTable.Table.Rows.RowIndexToModelIndex(targetRow.RowIndex);
            mTable.Table.RowSelection.Select(modelIndex);
        }

        void BuildComponents()
        {
            // The lambda reads the search box text each time it is called, not once here.
            mTable = new ItemSearchResultsTable(
                mPathFormatter,
                () => mFocusSearchTextBox.Text);

            mEventExceptionsCatcher.SetKeyDownEvent(
                mTable.Table, Table_KeyDown);
            mEventExceptionsCatcher.SetPointerPressedEvent(
                mTable.Table, Table_PointerPressed);
            mEventExceptionsCatcher.SetPointerMovedEvent(
                mTable.Table, Table_PointerMoved);
        }

        /// <summary>
        /// Implemented by the search box owner. The bool arguments come from the caller; this
        /// controller always passes true.
        /// </summary>
        internal interface IFocusSearchTextBox
        {
            string Text { get; }
            void FocusSearchTextBox(bool bCloseResults);
            void Cancel(bool closePopover);
        }

        ItemSearchResultsTable mTable;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly ItemsNavigator mItemSearchNavigator;
        readonly ISearchResultPathFormatter mPathFormatter;
        readonly IFocusSearchTextBox mFocusSearchTextBox;
    }
}
