/*
 * Context menu for the shelves view with three items: apply a shelve in the workspace, delete it,
 * and open it in a new window. Each item forwards to the IShelveMenuOperations given at
 * construction. Before the menu pops up or a keyboard shortcut runs, UpdateMenuItems asks
 * ShelveMenuUpdater which operations suit the current selection count and enables apply and delete
 * to match. Open-in-new-window is not toggled there. Click handlers are attached through an
 * EventExceptionsCatcher, and Dispose detaches them.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

using static AppUiFramework.DataGrid.ProcessDataGridEvent;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;

using PlasticGui;
using PlasticGui.WorkspaceWindow.QueryViews.Shelves;

using PlasticAvalonia.Ui;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Shelves
{
    internal class ShelvesViewMenu : IPlasticContextMenu
    {
        internal ContextMenu Menu { get { return mMenu; } }

        internal ShelvesViewMenu(IShelveMenuOperations shelvesViewMenuOperations)
        {
            mShelvesViewMenuOperations = shelvesViewMenuOperations;

            BuildComponents();
        }

        void IPlasticContextMenu.Popup(Control control, Point position)
        {
            // Enabled states are recomputed on every popup, because the selection may have changed
            // since the menu was last shown.
            UpdateMenuItems();

            // A 1x1 rectangle at the given point anchors the menu at that exact position within
            // the control.
            mMenu.PlacementRect = new Avalonia.Rect(position, new Avalonia.Size(1, 1));
            mMenu.Open(control);
        }

        internal bool ProcessKeyEvent(KeyEventArgs keyEvent)
        {
            // Returns false without touching the items when the key is not one of this menu's
            // shortcuts, so the caller can handle the key elsewhere.
            if (!ProcessMenuShortcut.IsShortcutAvailableForKeyEvent(mMenu, keyEvent))
                return false;

            // Refreshed first so the shortcut runs against enabled states that match the current
            // selection.
            UpdateMenuItems();

            ProcessMenuShortcut.ForKeyEvent(mMenu, keyEvent);

            return true;
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mApplyShelveInWorkspaceMenuItem,
                ApplyShelveInWorkspace_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mDeleteShelveMenuItem,
                DeleteShelve_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mOpenShelveInNewWindowMenuItem,
                OpenShelveInNewWindow_Click);
        }

        readonly IShelveMenuOperations mShelvesViewMenuOperations;

        private void UpdateMenuItems()
        {
            // The result is a flags value; each item is enabled by testing its own flag. For
            // example, a count for which the updater leaves out Delete disables the delete item
            // and its shortcut.
            ShelveMenuOperations menuOperations = ShelveMenuUpdater.GetAvailableMenuOperations(
                    mShelvesViewMenuOperations.GetSelectedShelvesCount());

            mApplyShelveInWorkspaceMenuItem.IsEnabled = menuOperations.HasFlag(
                ShelveMenuOperations.Switch);

            mDeleteShelveMenuItem.IsEnabled = menuOperations.HasFlag(
                ShelveMenuOperations.Delete);
        }

        private void OpenShelveInNewWindow_Click(
            object sender, System.EventArgs args)
        {
            mShelvesViewMenuOperations.OpenSelectedShelveInNewWindow();
        }

        private void ApplyShelveInWorkspace_Click(
            object sender, System.EventArgs args)
        {
            mShelvesViewMenuOperations.ApplyShelveInWorkspace();
        }

        private void DeleteShelve_Click(
            object sender, System.EventArgs args)
        {
            mShelvesViewMenuOperations.DeleteShelve();
        }

        private void BuildComponents()
        {
            mApplyShelveInWorkspaceMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.ShelveMenuApply));

            mEventExceptionsCatcher.SetClickEvent(
                mApplyShelveInWorkspaceMenuItem,
                ApplyShelveInWorkspace_Click);

            mDeleteShelveMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ShelveMenuDelete));

            mEventExceptionsCatcher.SetClickEvent(
                mDeleteShelveMenuItem,
                DeleteShelve_Click);

            // The delete item carries the platform delete shortcut, which is the gesture
            // ProcessKeyEvent can match and trigger.
            mDeleteShelveMenuItem.InputGesture = GetPlasticShortcut.ForDelete();

            mOpenShelveInNewWindowMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ShelveMenuOpenShelveInNewWindow));

            mEventExceptionsCatcher.SetClickEvent(
                mOpenShelveInNewWindowMenuItem,
                OpenShelveInNewWindow_Click);

            // The apply and delete items come first, then a separator, then open-in-new-window.
            var items = new System.Collections.Generic.List<Control>()
            {
                mApplyShelveInWorkspaceMenuItem,
                mDeleteShelveMenuItem,
                new Separator(),
                mOpenShelveInNewWindowMenuItem
            };

            mMenu = MenuBuilder.BuildMenu(items);
        }

        private ContextMenu mMenu;

        private MenuItem mApplyShelveInWorkspaceMenuItem;
        private MenuItem mDeleteShelveMenuItem;
        private MenuItem mOpenShelveInNewWindowMenuItem;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new();
    }
}
