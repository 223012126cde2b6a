/*
 * Shows lock entries in a bordered list, keeps the user's selection across reloads, and passes
 * selection, context-menu and key events on to its owner. When FillLocksTable calls Fill, the list
 * stores the lock list, filters it and rebinds the ListBox. It then calls the after-items callback
 * and restores the earlier selection. ApplyFilter repeats the filter-and-rebind step on the stored
 * list but leaves the selection alone. The ListBox is wrapped in an OverlayProgressControl, which
 * becomes the Border's child. BuildComponents attaches the three event handlers through an
 * EventExceptionsCatcher, and Dispose detaches the same three.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;

using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Locks;
using AppUiFramework.DataGrid;
using AppUiFramework.Exceptions;
using AppUiFramework.ListBox;
using AppUiFramework.Controls;

namespace PlasticAvalonia.WorkspaceWindow.Views.Locks
{
    internal class LocksList :
        Border,
        FillLocksTable.ILocksList,
        IFilterableTable
    {
        internal ListBox ListBox { get { return mListBox; } }

        internal OverlayProgressControl OverlayProgressControl { get { return mOverlayProgressControl; } }

        internal LocksList(
            RepositorySpec repSpec,
            LocksViewMenu locksMenu,
            ISelectionChangedListener selectionChangedListener,
            Action<IEnumerable<LockInfo>> afterItemsChangedAction)
        {
            mRepSpec = repSpec;
            mLocksMenu = locksMenu;
            mSelectionChangedListener = selectionChangedListener;
            mAfterItemsChangedAction = afterItemsChangedAction;

            BuildComponents();
        }

        /// <summary>
        /// Only the field changes here. The item template reads mRepSpec each time it builds a
        /// LockInfoPanel, so panels built after this call get the new spec. Panels that already
        /// exist are not rebuilt.
        /// </summary>
        internal void UpdateRepSpec(RepositorySpec repSpec)
        {
            mRepSpec = repSpec;
        }

        /// <summary>
        /// Undoes exactly the three subscriptions made in BuildComponents; no controls are
        /// released.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(mListBox, ListBox_SelectionChanged);
            mEventExceptionsCatcher.RemoveHandler(mListBox, ContextRequestedEvent, ListBox_ContextRequested);
            mEventExceptionsCatcher.UnsetKeyDownEvent(mListBox, ListBox_KeyDown);
        }

        /// <summary>
        /// Reached through FillLocksTable's list interface. The selection is read before
        /// ItemsSource is replaced, so it can be applied again to the new items.
        /// </summary>
        void FillLocksTable.ILocksList.Fill(
            LockInfoList lockInfoList,
            Filter filter)
        {
            mLockInfoList = lockInfoList;

            List<LockInfo> oldSelectedLocks = ListBoxOperations.GetSelectedNodes<LockInfo>(mListBox);
            int firstSelectedRow = ListBoxOperations.GetFirstSelectedRow(mListBox);

            // The filter is applied to the stored list before GetLocks is read, so both the
            // ListBox and the callback receive the filtered locks.
            mLockInfoList.Filter(filter);

            mListBox.ItemsSource = mLockInfoList.GetLocks();

            // In LocksView this callback decides between the content panel and the empty-state
            // panel. Because it runs on every fill, an empty filtered result switches the view to
            // the empty state.
            mAfterItemsChangedAction?.Invoke(mLockInfoList.GetLocks());

            // Selects the previously selected locks again among the new items, using
            // LockInfoList.AreLockInfosEqual to match them. The old first selected row index is
            // passed along as well.
            ListBoxOperations.SetSelectedRows<LockInfo>(mListBox, oldSelectedLocks, firstSelectedRow,
                LockInfoList.AreLockInfosEqual);
        }

        void ListBox_ContextRequested(object sender, ContextRequestedEventArgs e)
        {
            // LocksViewMenu.Popup refreshes which items are enabled before it opens the menu at
            // the requested position.
            ProcessDataGridEvent.ContextRequested(
                null, mLocksMenu, (ListBox)sender, e);
        }

        void ListBox_KeyDown(object sender, KeyEventArgs keyEvent)
        {
            // The event is marked handled only when the menu reports a matching shortcut, so other
            // keys keep their default ListBox handling.
            keyEvent.Handled = mLocksMenu.ProcessKeyEvent(keyEvent);
        }

        void ListBox_SelectionChanged(
            object sender,
            SelectionChangedEventArgs e)
        {
            mSelectionChangedListener?.OnSelectionChanged();
        }

        internal List<LockInfo> GetSelectedLocks()
        {
            // Returns an empty list rather than null when there is no selection collection. The
            // cast assumes every selected item is a LockInfo.
            return mListBox.SelectedItems?.Cast<LockInfo>().ToList() ?? new List<LockInfo>();
        }

        internal int GetSelectedRowCount()
        {
            return mListBox.SelectedItems?.Count ?? 0;
        }

        /// <summary>
        /// Returns early before the first Fill because there is no list to filter yet. Unlike Fill,
        /// it neither saves nor restores the selection.
        /// </summary>
        void IFilterableTable.ApplyFilter(Filter filter)
        {
            if (mLockInfoList == null)
                return;

            mLockInfoList.Filter(filter);
            mListBox.ItemsSource = mLockInfoList.GetLocks();
            mAfterItemsChangedAction?.Invoke(mLockInfoList.GetLocks());
        }

        void BuildComponents()
        {
            mListBox = new ListBox();
            // Multiple selection lets the release and remove operations act on several locks at
            // once.
            mListBox.SelectionMode = SelectionMode.Multiple;
            mListBox.BorderThickness = new Avalonia.Thickness(0);
            // The lambda reads the mRepSpec field each time the template runs, not once at
            // construction. The final true argument marks the template as supporting recycling.
            mListBox.DataTemplates.Add(new FuncDataTemplate<LockInfo>((_, _) => new LockInfoPanel(
                mRepSpec), true));
            mEventExceptionsCatcher.SetSelectionChangedEvent(mListBox, ListBox_SelectionChanged);
            mEventExceptionsCatcher.AddHandler(mListBox, ContextRequestedEvent, ListBox_ContextRequested);
            mEventExceptionsCatcher.SetKeyDownEvent(mListBox, ListBox_KeyDown);

            mOverlayProgressControl = new OverlayProgressControl(mListBox);

            Child = mOverlayProgressControl;
        }

        /// <summary>
        /// LocksView implements this to enable or disable its action buttons whenever the selection
        /// changes.
        /// </summary>
        internal interface ISelectionChangedListener
        {
            void OnSelectionChanged();
        }

        /// <summary>
        /// Null until the first Fill; ApplyFilter checks for this.
        /// </summary>
        LockInfoList mLockInfoList;
        ListBox mListBox;
        OverlayProgressControl mOverlayProgressControl;
        LocksViewMenu mLocksMenu;
        RepositorySpec mRepSpec;

        readonly Action<IEnumerable<LockInfo>> mAfterItemsChangedAction;
        readonly ISelectionChangedListener mSelectionChangedListener;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
