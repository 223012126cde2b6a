/*
 * Builds a context menu with open, open-in-new-window, rename and delete items and forwards each
 * click to an IWorkspaceMenuOperations. Before the menu acts, whether opened at a point, opened
 * from a button or reached through a keyboard shortcut, UpdateMenuItems reads the current
 * selection count from the operations object and enables each item to match. The click handlers
 * are registered through an EventExceptionsCatcher in BuildComponents and are removed by Dispose.
 */
using Avalonia.Interactivity;
using Avalonia;
using System;
using Avalonia.Controls;
using static AppUiFramework.ProcessEvent;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;
using System.Collections.Generic;
using System.Text;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Primitives.PopupPositioning;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using AppUiFramework.ControlBuilder;
using PlasticGui.WorkspaceWindow.Home.Workspaces;

namespace PlasticAvalonia.Home.Repositories
{
    internal class WorkspacesViewMenu : IPlasticContextMenu
    {
        internal Avalonia.Controls.ContextMenu ContextMenu => mMenu;

        #region Setup

        internal WorkspacesViewMenu(IWorkspaceMenuOperations workspacesViewOperations)
        {
            mWorkspacesViewOperations = workspacesViewOperations;

            BuildComponents();
        }

        #endregion

        #region IPlasticContextMenu

        /// <summary>
        /// Opens the menu at a point: the 1×1 rectangle at position is the placement target, and
        /// sliding on both axes moves the menu back inside the available area instead of letting it
        /// overflow. Placement mode, anchor and gravity are not set here, so they keep whatever
        /// values they last had.
        /// </summary>
        void IPlasticContextMenu.Popup(Control control, Point position)
        {
            UpdateMenuItems();

            mMenu.PlacementConstraintAdjustment =
                PopupPositionerConstraintAdjustment.SlideX |
                PopupPositionerConstraintAdjustment.SlideY;

            mMenu.PlacementRect = new Rect(position, new Size(1, 1));
            mMenu.Open(control);
        }

        /// <summary>
        /// Opens the menu aligned to the given control, at the chosen anchor and extending toward
        /// the bottom right.
        /// </summary>
        internal void PopupFromButton(
            Control control,
            PopupAnchor anchor)
        {
            UpdateMenuItems();

            mMenu.PlacementAnchor = anchor;
            mMenu.PlacementGravity = PopupGravity.BottomRight;
            mMenu.Placement = PlacementMode.AnchorAndGravity;
            mMenu.PlacementConstraintAdjustment =
                PopupPositionerConstraintAdjustment.SlideX |
                PopupPositionerConstraintAdjustment.SlideY;
            mMenu.HorizontalOffset = 0;
            // Clears any point rectangle a previous Popup call left behind, so the placement is
            // computed from the control's own bounds.
            mMenu.PlacementRect = default;
            mMenu.Open(control);
        }

        /// <summary>
        /// Returns false without changing anything when no menu shortcut matches the key, leaving
        /// the event to other handlers. Otherwise it refreshes the items' enabled state from the
        /// selection before the shortcut is dispatched, then returns true.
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
        /// Removes exactly the four handlers that BuildComponents set; a new item needs both a
        /// SetClickEvent there and a matching UnsetClickEvent here.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mOpenWorkspaceMenuItem, OpenWorkspace_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mOpenInANewWindowMenuItem, OpenInANewWindow_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mRenameWorkspaceMenuItem, RenameWorkspace_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mDeleteWorkspaceMenuItem, DeleteWorkspace_Click);
        }

        internal Avalonia.Controls.MenuItem OpenInANewWindowMenuItem => mOpenInANewWindowMenuItem;
        #endregion

        void UpdateMenuItems()
        {
            // A null selection counts as zero. For example, three selected workspaces enable only
            // Delete, one enables all four items, and zero disables them all.
            int selectedWorkspaces = mWorkspacesViewOperations.GetSelectedWorkspaces()?.Count ?? 0;

            bool isAnyWorkspaceSelected = selectedWorkspaces > 0;
            bool isOnlyOneWorkspaceSelected = selectedWorkspaces == 1;

            mOpenWorkspaceMenuItem.IsEnabled = isOnlyOneWorkspaceSelected;
            mOpenInANewWindowMenuItem.IsEnabled = isOnlyOneWorkspaceSelected;
            mRenameWorkspaceMenuItem.IsEnabled = isOnlyOneWorkspaceSelected;
            mDeleteWorkspaceMenuItem.IsEnabled = isAnyWorkspaceSelected;
        }

        void OpenWorkspace_Click(object sender, EventArgs e)
        {
            mWorkspacesViewOperations.OpenWorkspace();
        }

        void OpenInANewWindow_Click(object sender, EventArgs e)
        {
            mWorkspacesViewOperations.OpenWorkspaceInANewWindow();
        }

        void RenameWorkspace_Click(object sender, EventArgs e)
        {
            mWorkspacesViewOperations.RenameWorkspace();
        }

        void DeleteWorkspace_Click(object sender, EventArgs e)
        {
            mWorkspacesViewOperations.DeleteWorkspace();
        }

        void BuildComponents()
        {
            mOpenWorkspaceMenuItem = MenuBuilder.BuildMenuItem(
                PlasticGui.PlasticLocalization.GetString(
                    PlasticGui.PlasticLocalization.Name.WorkspaceMenuOpen));

            mOpenWorkspaceMenuItem.InputGesture = PlasticAvalonia.Ui.GetPlasticShortcut.ForOpen();

            mEventExceptionsCatcher.SetClickEvent(
                mOpenWorkspaceMenuItem, OpenWorkspace_Click);

            mOpenInANewWindowMenuItem = MenuBuilder.BuildMenuItem(
                PlasticGui.PlasticLocalization.GetString(
                    PlasticGui.PlasticLocalization.Name.OpenInNewWindowTabItem));

            mOpenInANewWindowMenuItem.InputGesture = PlasticAvalonia.Ui.GetPlasticShortcut.ForOpenInNewWindow();

            mEventExceptionsCatcher.SetClickEvent(
                mOpenInANewWindowMenuItem, OpenInANewWindow_Click);

            mRenameWorkspaceMenuItem = MenuBuilder.BuildMenuItem(
                PlasticGui.PlasticLocalization.GetString(
                    PlasticGui.PlasticLocalization.Name.WorkspaceMenuRename));

            mRenameWorkspaceMenuItem.InputGesture = PlasticAvalonia.Ui.GetPlasticShortcut.ForRename();

            mEventExceptionsCatcher.SetClickEvent(
                mRenameWorkspaceMenuItem, RenameWorkspace_Click);

            mDeleteWorkspaceMenuItem = MenuBuilder.BuildMenuItem(
                PlasticGui.PlasticLocalization.GetString(
                    PlasticGui.PlasticLocalization.Name.WorkspaceMenuDelete));

            mDeleteWorkspaceMenuItem.InputGesture = PlasticAvalonia.Ui.GetPlasticShortcut.ForDelete();

            mEventExceptionsCatcher.SetClickEvent(
                mDeleteWorkspaceMenuItem, DeleteWorkspace_Click);

            // List order is display order, with a separator between the two open items and the
            // rename and delete items.
            var menuItems = new List<Control>();

            menuItems.Add(mOpenWorkspaceMenuItem);
            menuItems.Add(mOpenInANewWindowMenuItem);
            menuItems.Add(new Separator());
            menuItems.Add(mRenameWorkspaceMenuItem);
            menuItems.Add(mDeleteWorkspaceMenuItem);

            mMenu = MenuBuilder.BuildMenu(menuItems);
        }

        Avalonia.Controls.ContextMenu mMenu;
        Avalonia.Controls.MenuItem mOpenWorkspaceMenuItem;
        Avalonia.Controls.MenuItem mOpenInANewWindowMenuItem;
        Avalonia.Controls.MenuItem mRenameWorkspaceMenuItem;
        Avalonia.Controls.MenuItem mDeleteWorkspaceMenuItem;
        IWorkspaceMenuOperations mWorkspacesViewOperations;

        /// <summary>
        /// Initialized with the field, so it already exists when the constructor calls
        /// BuildComponents.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
