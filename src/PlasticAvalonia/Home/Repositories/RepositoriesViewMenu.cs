/*
 * Builds and drives the right-click menu for the repositories view: it creates the menu items
 * once, wires their clicks, and forwards each click to the IRepositoryMenuOperations object passed
 * in. Before the menu opens from a point or a button, and before a keyboard shortcut runs,
 * UpdateMenuItems asks that same object for the current selection and enables or disables each
 * item from it. Dispose unregisters every click handler that BuildComponents registered, with the
 * same item and handler pairs. In Gluon mode the open-repository and sync-view items are built but
 * left out of the visible menu.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;

using AppUiFramework.Exceptions;
using static AppUiFramework.ProcessEvent;
using AppUiFramework.Menu;

using PlasticGui;
using PlasticAvalonia.Ui;

namespace PlasticAvalonia.Home.Repositories
{
    internal class RepositoriesViewMenu : IPlasticContextMenu
    {
        /// <summary>
        /// Exposes the menu built in the constructor; it stays null only if BuildComponents has not
        /// run.
        /// </summary>
        internal ContextMenu ContextMenu { get { return mMenu; } }

        internal RepositoriesViewMenu(
            PlasticGui.WorkspaceWindow.Home.Repositories.IRepositoryMenuOperations repositoriesViewOperations,
            bool bIsGluon)
        {
            mRepositoriesViewOperations = repositoriesViewOperations;

            // The items and mMenu exist only after this call, so any popup or key handling depends
            // on the constructor having completed.
            BuildComponents(bIsGluon);
        }

        void IPlasticContextMenu.Popup(Control control, Point position)
        {
            // Enabled states are recomputed on every open, because the selection can change
            // between openings and the menu keeps no selection of its own.
            UpdateMenuItems();

            // SlideX and SlideY let Avalonia move the popup along each axis to keep it on screen,
            // rather than clipping it at the window edge.
            mMenu.PlacementConstraintAdjustment =
                Avalonia.Controls.Primitives.PopupPositioning.PopupPositionerConstraintAdjustment.SlideX |
                Avalonia.Controls.Primitives.PopupPositioning.PopupPositionerConstraintAdjustment.SlideY;
            // A 1x1 rectangle at the click point makes the menu anchor to that single point inside
            // the control.
            mMenu.PlacementRect = new Rect(position, new Size(1, 1));
            mMenu.Open(control);
        }

        internal void PopupFromButton(
            Control control, Avalonia.Controls.Primitives.PopupPositioning.PopupAnchor anchor)
        {
            UpdateMenuItems();

            // Opens the menu against the button itself, anchored on the given side and growing
            // down and to the right.
            mMenu.PlacementAnchor = anchor;
            mMenu.PlacementGravity = Avalonia.Controls.Primitives.PopupPositioning.PopupGravity.BottomRight;
            mMenu.Placement = PlacementMode.AnchorAndGravity;
            mMenu.PlacementConstraintAdjustment =
                Avalonia.Controls.Primitives.PopupPositioning.PopupPositionerConstraintAdjustment.SlideX |
                Avalonia.Controls.Primitives.PopupPositioning.PopupPositionerConstraintAdjustment.SlideY;
            // The same mMenu also serves point popups, so values Popup may have left behind are
            // reset here: no horizontal offset, and a null PlacementRect so the anchor uses the
            // control's own bounds.
            mMenu.HorizontalOffset = 0;
            mMenu.PlacementRect = null;
            mMenu.Open(control);
        }

        /// <summary>
        /// Returns false when no item in this menu owns the pressed shortcut, so the caller can
        /// pass the key on; otherwise the shortcut is handled here and true is returned.
        /// </summary>
        internal bool ProcessKeyEvent(KeyEventArgs keyEvent)
        {
            if (!ProcessMenuShortcut.IsShortcutAvailableForKeyEvent(mMenu, keyEvent))
                return false;

            // Refreshing first keeps a shortcut from running an operation whose item would be
            // disabled for the current selection.
            UpdateMenuItems();
            ProcessMenuShortcut.ForKeyEvent(mMenu, keyEvent);
            return true;
        }

        /// <summary>
        /// Must mirror the SetClickEvent calls in BuildComponents item by item; an item left out
        /// here keeps its handler and this object attached to it.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mCreateSyncViewMenuItem, CreateSyncView_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mOpenRepositoryMenuItem, OpenRepository_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCopyLinkMenuItem, CopyLink_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mDownloadRepositoryMenuItem, DownloadRepository_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mRenameRepositoryMenuItem, RenameRepository_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mDeleteRepositoryItem, DeleteRepository_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mUndeleteRepositoryItem, UndeleteRepository_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mPathPermissionsItem, PathPermissions_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mPermissionsItem, Permissions_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mRepositoryServerPermissionsItem, RepositoryServerPermissions_Click);
        }

        /// <summary>
        /// Derives every item's IsEnabled from three counts on the current selection, so the rules
        /// for all items live in this single method.
        /// </summary>
        private void UpdateMenuItems()
        {
            List<Codice.CM.Common.RepositoryInfo> repListInfos =
                mRepositoriesViewOperations.GetSelectedRepositories();

            int numSelectedItems = repListInfos.Count;

            // Counts selected repositories that RepositoryInfo.IsDeleted reports as deleted.
            int numDeletedItems = repListInfos.Count(
                r => Codice.CM.Common.RepositoryInfo.IsDeleted(r));

            bool isItemSelected = numSelectedItems > 0;
            // Despite its name, this is true when two or more repositories are selected.
            bool isSingleItemSelected = numSelectedItems > 1;
            bool isAnyItemDeleted = numDeletedItems > 0;
            // With nothing selected, 0 == 0 makes this true, so the undelete rule below also needs
            // isItemSelected.
            bool areAllItemsDeleted = numDeletedItems == numSelectedItems;

            // True only for exactly one selected, non-deleted repository: with 1 selected and 0
            // deleted it is true; with 2 selected, or with 1 deleted, it is false.
            bool enableSingleItemOperations = isItemSelected && !isSingleItemSelected && !isAnyItemDeleted;
            // True for one or more selected repositories when none of them is deleted; for example
            // 3 selected with 0 deleted enables copy link and delete.
            bool enableMultipleItemOperations = isItemSelected && !isAnyItemDeleted;
            // Undelete is offered only when every selected repository is deleted; a mix such as 2
            // deleted out of 3 disables it.
            bool enabledDeletedItemOperations = isItemSelected && areAllItemsDeleted;

            mCreateSyncViewMenuItem.IsEnabled = enableSingleItemOperations;
            mDownloadRepositoryMenuItem.IsEnabled = enableSingleItemOperations;
            mCopyLinkMenuItem.IsEnabled = enableMultipleItemOperations;
            mOpenRepositoryMenuItem.IsEnabled = enableSingleItemOperations;
            mRenameRepositoryMenuItem.IsEnabled = enableSingleItemOperations;
            mDeleteRepositoryItem.IsEnabled = enableMultipleItemOperations;
            mUndeleteRepositoryItem.IsEnabled = enabledDeletedItemOperations;
            mPathPermissionsItem.IsEnabled = enableSingleItemOperations;
            mPermissionsItem.IsEnabled = enableSingleItemOperations;
            mRepositoryServerPermissionsItem.IsEnabled = enableSingleItemOperations;
        }

        private void CreateSyncView_Click(object sender, System.EventArgs e)
        {
            mRepositoriesViewOperations.CreateSyncView();
        }

        void OpenRepository_Click(object sender, System.EventArgs e)
        {
            mRepositoriesViewOperations.OpenRepository();
        }

        void CopyLink_Click(object sender, RoutedEventArgs e)
        {
            mRepositoriesViewOperations.CopyLink();
        }

        void DownloadRepository_Click(object sender, System.EventArgs e)
        {
            mRepositoriesViewOperations.DownloadRepository();
        }

        void RenameRepository_Click(object sender, System.EventArgs e)
        {
            mRepositoriesViewOperations.RenameRepository();
        }

        void DeleteRepository_Click(object sender, System.EventArgs e)
        {
            mRepositoriesViewOperations.DeleteRepository();
        }

        void UndeleteRepository_Click(object sender, System.EventArgs e)
        {
            mRepositoriesViewOperations.UndeleteRepository();
        }

        void PathPermissions_Click(object sender, System.EventArgs e)
        {
            mRepositoriesViewOperations.ViewPathPermissions();
        }

        void Permissions_Click(object sender, System.EventArgs e)
        {
            mRepositoriesViewOperations.ViewPermissions();
        }

        void RepositoryServerPermissions_Click(object sender, System.EventArgs e)
        {
            mRepositoriesViewOperations.ViewRepositoryServerPermissions();
        }

        /// <summary>
        /// Creates each item with its localized caption, an optional shortcut gesture and a click
        /// handler, then assembles the visible order into mMenu; the bIsGluon flag changes only
        /// which items are shown.
        /// </summary>
        void BuildComponents(bool bIsGluon)
        {
            mCreateSyncViewMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.MenuCreateSyncView));
            mCreateSyncViewMenuItem.InputGesture = GetPlasticShortcut.ForNewSyncView();
            // Clicks are registered through mEventExceptionsCatcher rather than directly on the
            // item, and Dispose removes them through it as well.
            mEventExceptionsCatcher.SetClickEvent(mCreateSyncViewMenuItem, CreateSyncView_Click);

            mDownloadRepositoryMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.MenuDownloadRepositoryCommand));
            mEventExceptionsCatcher.SetClickEvent(mDownloadRepositoryMenuItem, DownloadRepository_Click);

            mCopyLinkMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.MenuRepositoryCopyLink));
            mEventExceptionsCatcher.SetClickEvent(mCopyLinkMenuItem, CopyLink_Click);

            mOpenRepositoryMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.OpenRepositoryMenuItem));
            mEventExceptionsCatcher.SetClickEvent(mOpenRepositoryMenuItem, OpenRepository_Click);

            mRenameRepositoryMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.MenuRenameCommand));
            mRenameRepositoryMenuItem.InputGesture = GetPlasticShortcut.ForRename();
            mEventExceptionsCatcher.SetClickEvent(mRenameRepositoryMenuItem, RenameRepository_Click);

            mDeleteRepositoryItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.DeleteRepositoryMenuItem));
            mDeleteRepositoryItem.InputGesture = GetPlasticShortcut.ForDelete();
            mEventExceptionsCatcher.SetClickEvent(mDeleteRepositoryItem, DeleteRepository_Click);

            mUndeleteRepositoryItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.UndeleteRepositoryMenuItem));
            mEventExceptionsCatcher.SetClickEvent(mUndeleteRepositoryItem, UndeleteRepository_Click);

            mPathPermissionsItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryPathPermissionsMenuItem));
            mPathPermissionsItem.InputGesture = GetPlasticShortcut.ForPermissions();
            mEventExceptionsCatcher.SetClickEvent(mPathPermissionsItem, PathPermissions_Click);

            mPermissionsItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryPermissionsMenuItem));
            mEventExceptionsCatcher.SetClickEvent(mPermissionsItem, Permissions_Click);

            mRepositoryServerPermissionsItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryServerPermissionsMenuItem));
            mEventExceptionsCatcher.SetClickEvent(
                mRepositoryServerPermissionsItem, RepositoryServerPermissions_Click);

            // The list order is the on-screen order: download, open, copy link; then rename,
            // delete, undelete; then sync view; then the three permission items, with separators
            // between the groups.
            List<Control> menuElements = new List<Control>();
            menuElements.Add(mDownloadRepositoryMenuItem);
            // Gluon mode leaves out the open-repository item, though the item is still built and
            // wired above.
            if (!bIsGluon)
            {
                menuElements.Add(mOpenRepositoryMenuItem);
            }
            menuElements.Add(mCopyLinkMenuItem);
            menuElements.Add(new Separator());
            menuElements.Add(mRenameRepositoryMenuItem);
            menuElements.Add(mDeleteRepositoryItem);
            menuElements.Add(mUndeleteRepositoryItem);
            menuElements.Add(new Separator());

            // In Gluon mode the sync-view item is hidden along with its trailing separator, so no
            // two separators end up next to each other.
            if (!bIsGluon)
            {
                menuElements.Add(mCreateSyncViewMenuItem);
                menuElements.Add(new Separator());
            }

            menuElements.Add(mPathPermissionsItem);
            menuElements.Add(mPermissionsItem);
            menuElements.Add(mRepositoryServerPermissionsItem);

            // Only the controls in menuElements are placed into the menu; items that were left out
            // stay unattached.
            mMenu = MenuBuilder.BuildMenu(menuElements);
        }

        /// <summary>
        /// Set once by BuildComponents and shared by both popup paths and by shortcut handling.
        /// </summary>
        ContextMenu mMenu;
        MenuItem mCreateSyncViewMenuItem, mDownloadRepositoryMenuItem, mCopyLinkMenuItem,
            mOpenRepositoryMenuItem, mRenameRepositoryMenuItem, mDeleteRepositoryItem,
            mUndeleteRepositoryItem, mPathPermissionsItem, mPermissionsItem,
            mRepositoryServerPermissionsItem;

        /// <summary>
        /// Holds the click registrations that Dispose later removes, so the same instance must be
        /// used for both setting and unsetting.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly PlasticGui.WorkspaceWindow.Home.Repositories.IRepositoryMenuOperations
            mRepositoriesViewOperations;
    }
}
