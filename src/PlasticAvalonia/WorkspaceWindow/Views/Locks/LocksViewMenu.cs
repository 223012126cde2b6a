/*
 * Supplies the context menu for the locks list, with a release item and a remove item bound to
 * ILockMenuOperations. Before the menu opens through Popup, and before a key shortcut runs through
 * ProcessKeyEvent, it refreshes each item's enabled state from the statuses of the selected locks.
 * Menu and shortcut therefore follow the same rules as the view's buttons. Item clicks call
 * straight into the operations object. Click handlers are attached in BuildComponents and detached
 * in Dispose.
 */
using System.Collections.Generic;

using AppUiFramework.DataGrid;
using AppUiFramework.Menu;
using PlasticAvalonia.Ui;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Locks;
using Avalonia;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Controls;
using AppUiFramework.Exceptions;

namespace PlasticAvalonia.WorkspaceWindow.Views.Locks
{
    internal class LocksViewMenu :
        ProcessDataGridEvent.IPlasticContextMenu
    {
        internal ContextMenu Menu { get { return mMenu; } }

        public MenuItem ReleaseLockMenuItem { get { return mReleaseLockMenuItem; } }
        public MenuItem RemoveLockMenuItem { get { return mRemoveLockMenuItem; } }

        internal LocksViewMenu(ILockMenuOperations locksViewMenuOperations)
        {
            mLocksViewMenuOperations = locksViewMenuOperations;

            BuildComponents();
        }

        void ProcessDataGridEvent.IPlasticContextMenu.Popup(
            Control control,
            Point position)
        {
            UpdateMenuItems();

            // A 1×1 placement rectangle at the request position anchors the menu at that point.
            mMenu.PlacementRect = new Rect(position, new Size(1, 1));
            mMenu.Open(control);
        }

        /// <summary>
        /// Returns false without touching the menu when no item's shortcut matches the key.
        /// Otherwise it refreshes the enabled items before dispatching, so the shortcut sees the
        /// current selection, and returns true.
        /// </summary>
        internal bool ProcessKeyEvent(KeyEventArgs keyEvent)
        {
            if (!ProcessMenuShortcut.IsShortcutAvailableForKeyEvent(mMenu, keyEvent)) return false;

            UpdateMenuItems();

            ProcessMenuShortcut.ForKeyEvent(mMenu, keyEvent);

            return true;
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mReleaseLockMenuItem, ReleaseLocks_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mRemoveLockMenuItem, RemoveLocks_Click);
        }

        /// <summary>
        /// Uses the same LockMenuUpdater rule as LocksView's buttons, so menu items and buttons
        /// agree for a given selection.
        /// </summary>
        void UpdateMenuItems()
        {
            LockMenuOperations availableOperations = LockMenuUpdater.GetAvailableMenuOperations(
                mLocksViewMenuOperations.GetSelectedLocksStatus());

            mReleaseLockMenuItem.IsEnabled = availableOperations.HasFlag(
                LockMenuOperations.ReleaseLocks);
            mRemoveLockMenuItem.IsEnabled = availableOperations.HasFlag(
                LockMenuOperations.RemoveLocks);
        }

        void ReleaseLocks_Click(object sender, System.EventArgs args)
        {
            mLocksViewMenuOperations.ReleaseLocks();
        }

        void RemoveLocks_Click(object sender, System.EventArgs args)
        {
            mLocksViewMenuOperations.RemoveLocks();
        }

        void BuildComponents()
        {
            mReleaseLockMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.ReleaseLockMenuOption));
            mEventExceptionsCatcher.SetClickEvent(
                mReleaseLockMenuItem, ReleaseLocks_Click);

            mRemoveLockMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.RemoveLockMenuOption));
            mEventExceptionsCatcher.SetClickEvent(
                mRemoveLockMenuItem, RemoveLocks_Click);
            // Binds the Delete shortcut to the remove item; LocksList reaches it through its
            // KeyDown handler and ProcessKeyEvent.
            mRemoveLockMenuItem.InputGesture = Ui.GetPlasticShortcut.ForDelete();

            List<Control> items = new List<Control>();
            items.Add(mReleaseLockMenuItem);
            items.Add(mRemoveLockMenuItem);

            mMenu = MenuBuilder.BuildMenu(items);
        }

        ContextMenu mMenu;
        MenuItem mReleaseLockMenuItem;
        MenuItem mRemoveLockMenuItem;

        readonly ILockMenuOperations mLocksViewMenuOperations;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
