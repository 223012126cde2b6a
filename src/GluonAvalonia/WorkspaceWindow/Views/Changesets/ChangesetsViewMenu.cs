/*
 * Provides the right-click and keyboard-shortcut menu for a changesets list, with two commands:
 * diff a changeset and switch to a changeset. The owner passes in an IChangesetMenuOperations
 * object, which supplies the count of selected changesets and runs both commands. Before the menu
 * opens, and before a shortcut is handled, UpdateMenuItems asks ChangesetMenuUpdater which
 * operations that count allows and enables each item to match. Clicks and key presses are wired
 * through one EventExceptionsCatcher, and Dispose unhooks the same three handlers.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

using AppUiFramework.Exceptions;

using GluonGui.WorkspaceWindow.Views.Changesets;

using PlasticAvalonia.Ui;
using ChangesetMenuOperations = GluonGui.WorkspaceWindow.Views.Changesets.ChangesetMenuOperations;

namespace GluonAvalonia.WorkspaceWindow.Views.Changesets
{
    internal class ChangesetsViewMenu : AppUiFramework.DataGrid.ProcessDataGridEvent.IPlasticContextMenu
    {
        internal ContextMenu Menu { get { return mMenu; } }

        /// <summary>
        /// Builds the menu straight away, so Menu and ProcessKeyEvent can be used as soon as the
        /// constructor returns.
        /// </summary>
        internal ChangesetsViewMenu(IChangesetMenuOperations changesetsViewMenuOperations)
        {
            mChangesetsViewMenuOperations = changesetsViewMenuOperations;
            BuildComponents();
        }

        void AppUiFramework.DataGrid.ProcessDataGridEvent.IPlasticContextMenu.Popup(Control control, Avalonia.Point position)
        {
            // Enabled states are refreshed on every popup, because the selection can change
            // between openings.
            UpdateMenuItems();

            // A 1x1 rectangle at the given point makes the menu open at the pointer position
            // inside the control.
            mMenu.PlacementRect = new Avalonia.Rect(position, new Avalonia.Size(1, 1));
            mMenu.Open(control);
        }

        /// <summary>
        /// Returns false, and changes nothing, when the key matches none of the menu's shortcuts.
        /// Otherwise it refreshes the items and then dispatches, so the shortcut is checked against
        /// enabled states for the current selection.
        /// </summary>
        internal bool ProcessKeyEvent(KeyEventArgs keyEvent)
        {
            if (!AppUiFramework.Menu.ProcessMenuShortcut.IsShortcutAvailableForKeyEvent(mMenu, keyEvent))
                return false;

            UpdateMenuItems();

            AppUiFramework.Menu.ProcessMenuShortcut.ForKeyEvent(mMenu, keyEvent);

            return true;
        }

        /// <summary>
        /// Removes the handlers that BuildComponents attached, through the same catcher instance.
        /// Any new item wired in BuildComponents needs its matching unset here.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mDiffChangesetMenuItem,
                DiffChangeset_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mSwitchToChangesetMenuItem,
                SwitchToChangeset_Click);
            mEventExceptionsCatcher.UnsetKeyDownEvent(mMenu, Menu_KeyDown);
        }

        void UpdateMenuItems()
        {
            // For example, if the selection count maps to a value holding Diff but not Switch,
            // only the diff item ends up enabled.
            ChangesetMenuOperations operations =
                ChangesetMenuUpdater.GetAvailableMenuOperations(
                    mChangesetsViewMenuOperations.GetSelectedChangesetsCount());

            mDiffChangesetMenuItem.IsEnabled =
                operations.HasFlag(ChangesetMenuOperations.Diff);

            mSwitchToChangesetMenuItem.IsEnabled =
                operations.HasFlag(ChangesetMenuOperations.Switch);
        }

        void Menu_KeyDown(object sender, KeyEventArgs keyEvent)
        {
            // A key handled as a menu shortcut also closes the open menu, since its command has
            // already been dispatched.
            keyEvent.Handled = ProcessKeyEvent(keyEvent);

            if (keyEvent.Handled)
                mMenu.Close();
        }

        void DiffChangeset_Click(object sender, System.EventArgs e)
        {
            mChangesetsViewMenuOperations.DiffChangeset();
        }

        void SwitchToChangeset_Click(object sender, System.EventArgs e)
        {
            mChangesetsViewMenuOperations.SwitchToChangeset();
        }

        void BuildComponents()
        {
            mDiffChangesetMenuItem = AppUiFramework.Menu.MenuBuilder.BuildMenuItem(
                PlasticGui.PlasticLocalization.GetString(
                    PlasticGui.PlasticLocalization.Name.MenuDiffChangeset));
            mEventExceptionsCatcher.SetClickEvent(
                mDiffChangesetMenuItem,
                DiffChangeset_Click);
            // The input gesture is what lets ProcessMenuShortcut match a key event to this item.
            mDiffChangesetMenuItem.InputGesture = PlasticAvalonia.Ui.GetPlasticShortcut.ForDiff();

            mSwitchToChangesetMenuItem = AppUiFramework.Menu.MenuBuilder.BuildMenuItem(
                PlasticGui.PlasticLocalization.GetString(
                    PlasticGui.PlasticLocalization.Name.MenuSwitchToChangeset));
            mEventExceptionsCatcher.SetClickEvent(
                mSwitchToChangesetMenuItem,
                SwitchToChangeset_Click);
            mSwitchToChangesetMenuItem.InputGesture = PlasticAvalonia.Ui.GetPlasticShortcut.ForSwitch();

            mMenu = AppUiFramework.Menu.MenuBuilder.BuildMenu(
                new System.Collections.Generic.List<Control>
                {
                    mDiffChangesetMenuItem,
                    mSwitchToChangesetMenuItem,
                });
            // Key handling is attached to the menu itself, so shortcuts also work while the menu
            // is open.
            mEventExceptionsCatcher.SetKeyDownEvent(mMenu, Menu_KeyDown);
        }

        ContextMenu mMenu;
        MenuItem mDiffChangesetMenuItem;
        MenuItem mSwitchToChangesetMenuItem;

        readonly IChangesetMenuOperations mChangesetsViewMenuOperations;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
