/*
 * Shows shelves in a single-column TreeDataGrid, where each row is drawn by a ShelvePanel. Fill
 * stores the full item list and replaces the grid items, trying to keep the selection on the same
 * or nearest node. It then reapplies the current filter and can select a requested shelve.
 * ApplyFilter shows only the items whose id, owner, comment, repository or workspace text matches,
 * and passes the shown items to the after-items-changed callback. A selection change notifies the
 * listener at once. When embedded shelve diffs are enabled, it also runs the embedded diff through
 * a delayed runner, and only while one row or none is selected. Items are either ChangesetInfo or
 * ExtendedRepObjectInfo wrappers that carry their own repository spec.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Selection;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;

using Codice.Client.Common.Threading;
using Codice.CM.Common;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.Table;
using AppUiFramework.Exceptions;


using PlasticGui;
using PlasticGui.WorkspaceWindow.QueryViews;
using PlasticGui.WorkspaceWindow.QueryViews.Shelves;
using static PlasticGui.WorkspaceWindow.QueryViews.ViewQueryResult;
using AppUiFramework.ControlBuilder;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Shelves
{
    internal class ShelvesList : Border, IFilterableTable, FillShelvesView.IShelvesList
    {
        internal TreeDataGrid TreeDataGrid { get => mShelvesTable; }
        internal OverlayProgressControl OverlayProgressControl { get => mOverlayProgressControl; }

        internal interface ISelectionChangedListener
        {
            void ShowEmbeddedDiff();
            void ShowDiffInNewWindow();
            void OnSelectionChanged();
        }

        internal ShelvesList(
            ISelectionChangedListener selectionChangedListener,
            IGetRepositorySpec getRepositorySpec,
            ShelvesViewMenu shelvesMenu,
            InputElement pendingChangesView,
            Action<IEnumerable<object>> afterItemsChangedAction,
            Window window)
        {
            mSelectionChangedListener = selectionChangedListener;
            mGetRepositorySpec = getRepositorySpec;
            mShelvesMenu = shelvesMenu;
            mPendingChangesView = pendingChangesView;
            mAfterItemsChangedAction = afterItemsChangedAction;
            mWindow = window;

            BuildComponents(getRepositorySpec);

            // DelayedSelectionChanged is run through this runner, with a delay value of 250,
            // instead of directly from the selection event.
            mDelayedActionRunner = new DelayedActionRunner(
                250, DelayedSelectionChanged);

            mEventExceptionsCatcher.SetLostFocusEvent(this, ShelvesList_LostFocus);
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mShelvesTable.RowSelection, ListBox_SelectionChanged);

            mEventExceptionsCatcher.UnsetDoubleTappedEvent(
                mShelvesTable, ListBox_DoubleTapped);

            mEventExceptionsCatcher.RemoveHandler(
                mShelvesTable,
                ContextRequestedEvent,
                ListBox_ContextRequested);

            mEventExceptionsCatcher.UnsetKeyDownEvent(
                mShelvesTable, ListBox_KeyDown);

            mEventExceptionsCatcher.UnsetCellPreparedEvent(
                mShelvesTable, ListBox_CellPrepared);
            mEventExceptionsCatcher.UnsetCellClearingEvent(
                mShelvesTable, ListBox_CellClearing);
            mEventExceptionsCatcher.UnsetLostFocusEvent(
                this, ShelvesList_LostFocus);
        }

        /// <summary>
        /// Suppresses the delayed embedded diff while clearing. The listener's OnSelectionChanged
        /// still fires. The finally block restores the flag even if Clear throws.
        /// </summary>
        internal void ClearSelection()
        {
            mbIsDelayedSelectionDisabled = true;

            try
            {
                mShelvesTable.RowSelection.Clear();
            }
            finally
            {
                mbIsDelayedSelectionDisabled = false;
            }
        }

        internal RepositorySpec GetSelectedRepository()
        {
            if (GetSelectedRowCount() == 0)
                return null;

            return GetSelectedRepositories()[0];
        }

        /// <summary>
        /// Wrapped items supply their own RepSpec; plain items fall back to the view's repository
        /// from mGetRepositorySpec. Example: a wrapper from repository A plus a plain ChangesetInfo
        /// gives [A, current spec].
        /// </summary>
        internal List<RepositorySpec> GetSelectedRepositories()
        {
            List<RepositorySpec> repositories = new List<RepositorySpec>();

            foreach (object selectedItem in mShelvesTable.RowSelection.SelectedItems)
            {
                if (selectedItem is ExtendedRepObjectInfo)
                {
                    repositories.Add(((ExtendedRepObjectInfo)selectedItem).RepSpec);
                    continue;
                }

                repositories.Add(mGetRepositorySpec.Get());
            }
            return repositories;
        }

        internal ChangesetInfo GetSelectedShelve()
        {
            if (GetSelectedRowCount() == 0)
                return null;

            return GetSelectedShelves()[0];
        }

        /// <summary>
        /// Any selected item that is not a wrapper is cast directly to ChangesetInfo.
        /// </summary>
        internal List<ChangesetInfo> GetSelectedShelves()
        {
            List<ChangesetInfo> changesets = new List<ChangesetInfo>();

            foreach (object selectedItem in mShelvesTable.RowSelection.SelectedItems)
            {
                if (selectedItem is ExtendedRepObjectInfo)
                {
                    changesets.Add(
                        (ChangesetInfo)((ExtendedRepObjectInfo)selectedItem).RepObjectInfo);
                    continue;
                }

                changesets.Add((ChangesetInfo)selectedItem);
            }
            return changesets;
        }

        internal int GetSelectedRowCount()
        {
            return mShelvesTable.RowSelection.Count;
        }

        /// <summary>
        /// Only mSource.Items is replaced; mShelves keeps the full list, so an empty or null filter
        /// restores every shelve.
        /// </summary>
        void IFilterableTable.ApplyFilter(Filter filter)
        {
            if (filter == null || filter.IsEmpty)
            {
                mSource.Items = mShelves;

                mAfterItemsChangedAction?.Invoke(mShelves);
                return;
            }

            List<object> filteredShelves = new List<object>();

            foreach (object shelve in mShelves)
            {
                if (IsFilterMatch(filter, shelve))
                    filteredShelves.Add(shelve);
            }

            mSource.Items = filteredShelves;

            mAfterItemsChangedAction?.Invoke(filteredShelves);
        }

        /// <summary>
        /// The nearest node to select is computed against the old items before they are replaced.
        /// The selection is then restored, and the filter is reapplied, which may replace the items
        /// and invoke the callback a second time. An explicit shelveToSelect overrides all of this.
        /// </summary>
        void FillShelvesView.IShelvesList.Fill(
            List<object> shelves, ChangesetInfo shelveToSelect, Filter filter)
        {
            mShelves = shelves;

            List<object> nextNodeToSelect = DataGridOperations.GetSelectedOrNearestNode(
                mShelvesTable, (List<object>)mSource.Items, shelves);

            mSource.Items = shelves;

            mAfterItemsChangedAction?.Invoke(shelves);

            TableOperations.SetSelectedRows(
                mShelvesTable,
                nextNodeToSelect,
                -1,
                EqualityComparer<object>.Default);

            ((IFilterableTable)this).ApplyFilter(filter);

            // Clearing first leaves only the requested shelve selected and avoids a delayed diff
            // for the intermediate empty selection.
            if (shelveToSelect != null)
            {
                ClearSelection();
                SelectShelve(shelveToSelect);
            }
        }

        /// <summary>
        /// Searches only the currently shown, filtered items, so a shelve hidden by the filter is
        /// not selected. Wrappers are compared by their inner RepObjectInfo and other items
        /// directly. The first match wins, and when nothing matches the selection is left
        /// unchanged.
        /// </summary>
        internal void SelectShelve(ChangesetInfo shelveToSelect)
        {
            object shelveToSelectNodes = null;

            foreach (object item in mSource.Items)
            {
                if (item is ExtendedRepObjectInfo)
                {
                    if (!((ExtendedRepObjectInfo)item).RepObjectInfo
                        .Equals(shelveToSelect))
                    {
                        continue;
                    }

                    shelveToSelectNodes = item;
                    break;
                }

                if (!item.Equals(shelveToSelect))
                    continue;

                shelveToSelectNodes = item;
                break;
            }

            if (shelveToSelectNodes == null)
                return;

            TableOperations.SetSelectedRows(
                mShelvesTable,
                new List<object>() { shelveToSelectNodes },
                -1,
                EqualityComparer<object>.Default);
        }

        bool IsFilterMatch(Filter filter, object shelve)
        {
            if (filter == null || filter.IsEmpty)
                return true;

            // Column names are the localized header strings that QueryViewTableDefinition uses to
            // pick each column's text.
            List<string> columnNames = new List<string>()
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.IdColumn),
                    PlasticLocalization.GetString(PlasticLocalization.Name.OwnerColumn),
                    PlasticLocalization.GetString(PlasticLocalization.Name.CommentColumn),
                    PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryColumn),
                    PlasticLocalization.GetString(PlasticLocalization.Name.WorkspaceColumn),
                };

            // A plain filter passes if any column matches. A parameterized filter passes only if
            // MatchParameter accepts every column.
            return filter.IsNonParameterizedFilter ?
                IsFullMatch(shelve, filter, columnNames) :
                IsFilterParameterized(shelve, filter, columnNames);
        }

        /// <summary>
        /// Example: for a plain filter, a shelve whose owner text matches is kept even if its
        /// comment and id do not.
        /// </summary>
        bool IsFullMatch(object shelve, Filter filter, IList<string> columnNames)
        {
            foreach (string columnName in columnNames)
            {
                string columnText = QueryViewTableDefinition.GetColumnText(
                    columnName, shelve, mGetRepositorySpec.Get());

                if (filter.MatchFull(columnText))
                    return true;
            }

            return false;
        }

        bool IsFilterParameterized(object shelve, Filter filter, IList<string> columnNames)
        {
            foreach (string columnName in columnNames)
            {
                string columnText = QueryViewTableDefinition.GetColumnText(
                    columnName, shelve, mGetRepositorySpec.Get());

                if (!filter.MatchParameter(columnText, columnName))
                    return false;
            }

            return true;
        }

        void ListBox_ContextRequested(object sender, ContextRequestedEventArgs e)
        {
            ProcessDataGridEvent.ContextRequested(
                null,
                mShelvesMenu,
                (Control)sender,
                e);
        }

        void ListBox_KeyDown(object sender, KeyEventArgs keyEvent)
        {
            // Handled reflects whether the menu consumed the key, so keys the menu ignores keep
            // routing.
            keyEvent.Handled = mShelvesMenu.ProcessKeyEvent(keyEvent);
        }

        void ListBox_CellPrepared(object sender, TreeDataGridCellEventArgs e)
        {
            // When a cell is prepared for a row, the ShelvePanel created by the column template is
            // refreshed with that row's node.
            ShelvePanel cellContent = e.Cell.FindDescendantOfType<ShelvePanel>();

            if (cellContent == null)
                return;

            cellContent.RefreshWith(
                DataGridOperations.GetNodeAtRow<object>(mShelvesTable, e.RowIndex));
        }

        void ListBox_CellClearing(object sender, TreeDataGridCellEventArgs e)
        {
            ShelvePanel cellContent = e.Cell.FindDescendantOfType<ShelvePanel>();

            if (cellContent == null)
                return;

            // The panel is disposed when its cell is cleared, which pairs with the refresh in
            // ListBox_CellPrepared.
            cellContent.Dispose();
        }

        void ListBox_SelectionChanged(object sender, TreeSelectionModelSelectionChangedEventArgs e)
        {
            // The listener is notified before the configuration check. Only the delayed embedded
            // diff depends on the setting and on the suppression flag.
            mSelectionChangedListener?.OnSelectionChanged();

            if (!PlasticGuiConfig.Get().Configuration.ShowEmbeddedShelveDiffs)
                return;

            if (!mbIsDelayedSelectionDisabled)
                mDelayedActionRunner.Run();
        }

        void ShelvesList_LostFocus(object sender, RoutedEventArgs e)
        {
            // When focus leaves the list and nothing in the window holds focus, focus is moved to
            // the pending changes view, if one was given.
            if (mWindow.FocusManager?.GetFocusedElement() == null)
                mPendingChangesView?.Focus(NavigationMethod.Unspecified, KeyModifiers.None);
        }

        void DelayedSelectionChanged()
        {
            // With several rows selected, no embedded diff is shown.
            if (GetSelectedRowCount() > 1)
                return;

            try
            {
                mSelectionChangedListener?.ShowEmbeddedDiff();
            }
            catch (Exception ex)
            {
                // Exceptions from the embedded diff are handled here instead of escaping the
                // delayed callback.
                ExceptionsHandler.HandleException(ex);
            }
        }

        void ListBox_DoubleTapped(object sender, TappedEventArgs e)
        {
            ProcessDataGridEvent.DoubleTapped(
                 mShelvesTable,
                 mSelectionChangedListener.ShowDiffInNewWindow,
                 e);
        }

        void BuildComponents(IGetRepositorySpec getRepositorySpec)
        {
            mShelvesTable = new TreeDataGrid();

            // The source starts with no items until the first Fill. Its one template column
            // creates a ShelvePanel per cell.
            mSource = new FlatTreeDataGridSource<object>(null);
            mSource.Columns.Add(TreeDataGrids.CreateTemplateColumn<object>(
                () => new ShelvePanel(getRepositorySpec)));

            mShelvesTable.Source = mSource;
            mShelvesTable.BorderThickness = new Thickness(0);

            mShelvesTable.ShowColumnHeaders = false;

            // Multi-selection is what makes the plural getters and the single-row check in
            // DelayedSelectionChanged meaningful.
            mShelvesTable.RowSelection.SingleSelect = false;

            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mShelvesTable.RowSelection, ListBox_SelectionChanged);

            mEventExceptionsCatcher.SetDoubleTappedEvent(
                mShelvesTable, ListBox_DoubleTapped);

            mEventExceptionsCatcher.AddHandler(
                mShelvesTable,
                ContextRequestedEvent,
                ListBox_ContextRequested);

            mEventExceptionsCatcher.SetKeyDownEvent(
                mShelvesTable, ListBox_KeyDown);

            mEventExceptionsCatcher.SetCellPreparedEvent(
                mShelvesTable, ListBox_CellPrepared);
            mEventExceptionsCatcher.SetCellClearingEvent(
                mShelvesTable, ListBox_CellClearing);

            // The overlay wraps the table and becomes the border's only child, so progress can be
            // drawn over the grid.
            mOverlayProgressControl = new OverlayProgressControl(mShelvesTable);

            Child = mOverlayProgressControl;
        }

        FlatTreeDataGridSource<object> mSource;
        /// <summary>
        /// Full unfiltered item list from the last Fill; ApplyFilter always filters from this list.
        /// </summary>
        List<object> mShelves;

        TreeDataGrid mShelvesTable;
        OverlayProgressControl mOverlayProgressControl;

        /// <summary>
        /// True only while ClearSelection runs; ListBox_SelectionChanged reads it to skip the
        /// delayed diff.
        /// </summary>
        bool mbIsDelayedSelectionDisabled;
        readonly DelayedActionRunner mDelayedActionRunner;

        readonly ISelectionChangedListener mSelectionChangedListener;
        readonly IGetRepositorySpec mGetRepositorySpec;
        readonly ShelvesViewMenu mShelvesMenu;
        readonly InputElement mPendingChangesView;
        readonly Action<IEnumerable<object>> mAfterItemsChangedAction;
        readonly Window mWindow;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
