/*
 * Context menu for the pending-changes changelists view. It builds six items once, wiring each
 * click through an EventExceptionsCatcher to the matching IChangelistMenuOperations call. Before
 * the menu pops up or a shortcut key is processed, it asks ChangelistMenuUpdater which operations
 * the current selection allows and enables only those items. Dispose unhooks the same six
 * handlers, so call it when the owning view is torn down.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

using static AppUiFramework.DataGrid.ProcessDataGridEvent;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;

using PlasticGui;
using PlasticGui.WorkspaceWindow.PendingChanges.Changelists;

using PlasticAvalonia.Ui;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Changelists
{
    /// <summary>
    /// Selection data comes from the operations object, so the menu holds no selection state of its
    /// own.
    /// </summary>
    internal class ChangelistMenu :
        IPlasticContextMenu
    {
        internal ContextMenu Menu { get { return mMenu; } }
        internal IPlasticContextMenu PlasticMenu { get { return this; } }

        internal ChangelistMenu(
            IChangelistMenuOperations changelistMenuOperations,
            PlasticFlavor plasticFlavor)
        {
            mChangelistMenuOperations = changelistMenuOperations;
            BuildComponents(plasticFlavor);
        }

        /// <summary>
        /// PlacementRect is a 1x1 rectangle at the given point, so the menu opens anchored at that
        /// position on the control rather than at the control's bounds.
        /// </summary>
        void IPlasticContextMenu.Popup(
            Avalonia.Controls.Control control, Avalonia.Point position)
        {
            UpdateMenuItems();

            mMenu.PlacementRect = new Avalonia.Rect(position, new Avalonia.Size(1, 1));
            mMenu.Open(control);
        }

        /// <summary>
        /// Returns false when no item's shortcut matches the key, leaving the caller to handle the
        /// key. Otherwise it refreshes the enabled states first, so the items match the current
        /// selection rather than the state left from the last popup, and reports the key as
        /// handled.
        /// </summary>
        internal bool ProcessKeyEvent(KeyEventArgs keyEvent)
        {
            if (!ProcessMenuShortcut.IsShortcutAvailableForKeyEvent(mMenu, keyEvent))
                return false;

            UpdateMenuItems();
            ProcessMenuShortcut.ForKeyEvent(mMenu, keyEvent);

            return true;
        }

        /// <summary>
        /// Every item is created in the constructor, so none of them is null here, including the
        /// shelve item when it was never added to the menu.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mCheckinChangelistMenuItem, CheckinChangelistMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mShelveChangelistMenuItem, ShelveChangelistMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mUndoChangesMenuItem, UndoChangesMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCreateNewChangelistMenuItem, CreateNewChangelistMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mEditMenuItem, EditMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mDeleteChangelistMenuItem, DeleteChangelistMenuItem_Click);
        }

        /// <summary>
        /// Each item is enabled exactly when its flag is set in the returned mask; for example, a
        /// mask of Checkin | Undo enables only those two items and disables the other four.
        /// </summary>
        void UpdateMenuItems()
        {
            ChangelistMenuOperations operations =
                ChangelistMenuUpdater.GetAvailableMenuOperations(
                    mChangelistMenuOperations.GetSelectedChangesGroupInfo(),
                    mChangelistMenuOperations.GetSelectedChangelistInfos());

            mCheckinChangelistMenuItem.IsEnabled =
                operations.HasFlag(ChangelistMenuOperations.Checkin);
            mShelveChangelistMenuItem.IsEnabled =
                operations.HasFlag(ChangelistMenuOperations.Shelve);
            mUndoChangesMenuItem.IsEnabled =
                operations.HasFlag(ChangelistMenuOperations.Undo);
            mCreateNewChangelistMenuItem.IsEnabled =
                operations.HasFlag(ChangelistMenuOperations.CreateNew);
            mEditMenuItem.IsEnabled =
                operations.HasFlag(ChangelistMenuOperations.Edit);
            mDeleteChangelistMenuItem.IsEnabled =
                operations.HasFlag(ChangelistMenuOperations.Delete);
        }

        /// <summary>
        /// The click handlers only forward to the operations object; exceptions they raise are
        /// handled by the EventExceptionsCatcher they were registered with.
        /// </summary>
        void CheckinChangelistMenuItem_Click(object sender, EventArgs e)
        {
            mChangelistMenuOperations.Checkin();
        }

        void ShelveChangelistMenuItem_Click(object sender, EventArgs e)
        {
            mChangelistMenuOperations.Shelve();
        }

        void UndoChangesMenuItem_Click(object sender, EventArgs e)
        {
            mChangelistMenuOperations.Undo();
        }

        void CreateNewChangelistMenuItem_Click(object sender, EventArgs e)
        {
            mChangelistMenuOperations.CreateNew();
        }

        void EditMenuItem_Click(object sender, EventArgs e)
        {
            mChangelistMenuOperations.Edit();
        }

        void DeleteChangelistMenuItem_Click(object sender, EventArgs e)
        {
            mChangelistMenuOperations.Delete();
        }

        /// <summary>
        /// The shelve item is built and hooked for every flavor but only shown for
        /// PlasticFlavor.Teams, which lets UpdateMenuItems and Dispose use it without null checks.
        /// </summary>
        void BuildComponents(PlasticFlavor plasticFlavor)
        {
            mCheckinChangelistMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.CheckinChangelistMenu));
            mEventExceptionsCatcher.SetClickEvent(
                mCheckinChangelistMenuItem, CheckinChangelistMenuItem_Click);

            mShelveChangelistMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.ShelveChangelistMenu));
            mEventExceptionsCatcher.SetClickEvent(
                mShelveChangelistMenuItem, ShelveChangelistMenuItem_Click);

            mUndoChangesMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoChangesChangelistMenu));
            mEventExceptionsCatcher.SetClickEvent(
                mUndoChangesMenuItem, UndoChangesMenuItem_Click);

            mCreateNewChangelistMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.CreateNewChangelistMenu));
            mEventExceptionsCatcher.SetClickEvent(
                mCreateNewChangelistMenuItem, CreateNewChangelistMenuItem_Click);

            mEditMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.EditChangelistMenu));
            mEventExceptionsCatcher.SetClickEvent(
                mEditMenuItem, EditMenuItem_Click);
            // Edit and Delete are the only items given an input gesture: the rename and delete
            // shortcuts.
            mEditMenuItem.InputGesture = GetPlasticShortcut.ForRename();

            mDeleteChangelistMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.DeleteChangelistMenu));
            mEventExceptionsCatcher.SetClickEvent(
                mDeleteChangelistMenuItem, DeleteChangelistMenuItem_Click);
            mDeleteChangelistMenuItem.InputGesture = GetPlasticShortcut.ForDelete();

            List<Avalonia.Controls.Control> menuItemList =
                new List<Avalonia.Controls.Control>();

            menuItemList.Add(mCheckinChangelistMenuItem);

            if (plasticFlavor == PlasticFlavor.Teams)
                menuItemList.Add(mShelveChangelistMenuItem);

            // Separators split the menu into three groups: checkin and shelve, undo, then create,
            // edit and delete.
            menuItemList.Add(new Separator());

            menuItemList.Add(mUndoChangesMenuItem);

            menuItemList.Add(new Separator());

            menuItemList.Add(mCreateNewChangelistMenuItem);
            menuItemList.Add(mEditMenuItem);
            menuItemList.Add(mDeleteChangelistMenuItem);

            mMenu = MenuBuilder.BuildMenu(menuItemList);
        }

        /// <summary>
        /// The menu and item fields are assigned in BuildComponents rather than in the constructor,
        /// which is why they are not readonly.
        /// </summary>
        ContextMenu mMenu;

        MenuItem mCheckinChangelistMenuItem;
        MenuItem mShelveChangelistMenuItem;
        MenuItem mUndoChangesMenuItem;
        MenuItem mCreateNewChangelistMenuItem;
        MenuItem mEditMenuItem;
        MenuItem mDeleteChangelistMenuItem;

        readonly IChangelistMenuOperations mChangelistMenuOperations;
        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();
    }
}
