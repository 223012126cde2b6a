using System;
using System.Collections.Generic;

using static AppUiFramework.DataGrid.ProcessDataGridEvent;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Codice.CM.Common;
using Codice.Client.BaseCommands.Config;
using PlasticGui;
using PlasticGui.WorkspaceWindow.ExternalTools;
using PlasticGui.WorkspaceWindow.Open;
using PlasticGui.WorkspaceWindow.PendingChanges;
using PlasticGui.WorkspaceWindow.PendingChanges.Changelists;
using PlasticGui.WorkspaceWindow.Items;
using GluonGui.WorkspaceWindow.Views.Checkin;
using PlasticAvalonia.WorkspaceWindow.Views;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Changelists;
using PlasticAvalonia.Ui;

namespace GluonAvalonia.WorkspaceWindow.Views.Checkin
{
    /// <summary>
    /// Context menu for pending changes in the checkin view. Items are built once in the
    /// constructor. Their enabled and visible state is recomputed from the current selection
    /// whenever the menu opens or handles a shortcut.
    /// </summary>
    internal class CheckinViewPendingChangeMenu : IPlasticContextMenu
    {
        internal ContextMenu Menu { get { return mMenu; } }
        internal IPlasticContextMenu PlasticMenu { get { return this; } }

        internal CheckinViewPendingChangeMenu(
            WorkspaceInfo wkInfo,
            ICheckinViewMenuOperations checkinViewOperations,
            IChangelistMenuOperations changelistMenuOperations,
            IFilesFilterPatternsMenuOperations filterMenuOperations,
            IExternalToolsMenuOperations externalToolsMenuOperations,
            IOpenMenuOperations openMenuOperations)
        {
            mCheckinViewOperations = checkinViewOperations;
            mChangelistMenuOperations = changelistMenuOperations;
            mFilterMenuBuilder = new FilesFilterPatternsMenuBuilder(filterMenuOperations);
            mExternalToolsMenu = new ExternalToolsMenu(GlobalConfig.Instance, externalToolsMenuOperations);
            // mEventExceptionsCatcher comes from a field initializer, so it already exists here.
            // This menu's own click handlers and the open submenu share it.
            mOpenMenu = new OpenMenu(openMenuOperations, mEventExceptionsCatcher);

            // Must run after the helpers above are assigned, because building the menu asks
            // mOpenMenu and mFilterMenuBuilder for their items.
            BuildComponents(wkInfo);
        }

        void IPlasticContextMenu.Popup(Control control, Point position)
        {
            // Refresh before opening so enablement matches the selection at this moment.
            UpdateMenuItems();

            // A 1x1 rectangle anchors the menu at the given point rather than around the whole
            // control.
            mMenu.PlacementRect = new Rect(position, new Size(1, 1));
            mMenu.Open(control);
        }

        internal bool ProcessKeyEvent(KeyEventArgs keyEvent)
        {
            // Keys that match no item gesture fall through without a refresh. Among this class's
            // own items, only checkout, delete and diff carry gestures.
            if (!ProcessMenuShortcut.IsShortcutAvailableForKeyEvent(mMenu, keyEvent))
                return false;

            // Refresh first so the shortcut acts on the items enabled for the current selection.
            // Returns true whenever a gesture matched.
            UpdateMenuItems();
            ProcessMenuShortcut.ForKeyEvent(mMenu, keyEvent);
            return true;
        }

        internal void Dispose()
        {
            // Each UnsetClickEvent pairs with a SetClickEvent in BuildComponents. Keep both lists
            // in step when adding an item.
            mEventExceptionsCatcher.UnsetClickEvent(mUndoChangesMenuItem, UndoChanges_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCheckoutMenuItem, Checkout_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDeleteMenuItem, Delete_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCopyFilePathMenuItem, CopyFilePath_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCopyRelativePathMenuItem, CopyRelativePath_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDiffWorkspaceContentMenuItem, DiffWorkspaceContent_Click);

            mOpenMenu.Dispose();
            mFilterMenuBuilder.Dispose();
            mExternalToolsMenu.Dispose();
            mMoveToChangelistMenu?.Dispose();
        }

        void UpdateMenuItems()
        {
            SelectedChangesGroupInfo selectedChangesGroupInfo =
                mCheckinViewOperations.GetSelectedChangesGroupInfo();

            CheckinViewMenuOperations operations =
                CheckinViewMenuUpdater.GetAvailableMenuOperations(selectedChangesGroupInfo);

            OpenMenuOperations openOperations = GetOpenMenuOperations.ForPendingChangesView(
                selectedChangesGroupInfo);

            mOpenMenu.UpdateMenuItems(openOperations, mExternalToolsMenu);

            mUndoChangesMenuItem.IsEnabled =
                operations.HasFlag(CheckinViewMenuOperations.UndoChanges);

            mCheckoutMenuItem.IsEnabled =
                operations.HasFlag(CheckinViewMenuOperations.Checkout);

            mDeleteMenuItem.IsEnabled =
                operations.HasFlag(CheckinViewMenuOperations.Delete);

            // Both copy items share the CopyPath flag. Only the click handlers choose relative
            // versus full path.
            mCopyFilePathMenuItem.IsEnabled =
                operations.HasFlag(CheckinViewMenuOperations.CopyPath);

            mCopyRelativePathMenuItem.IsEnabled =
                operations.HasFlag(CheckinViewMenuOperations.CopyPath);

            // The setting is read on every refresh, so toggling changelists takes effect at the
            // next popup without a rebuild. The separator is hidden along with the item so no
            // stray divider remains.
            if (PlasticGuiConfig.Get().Configuration.CommitUseChangeLists)
            {
                // Availability here comes from the changelist operations' own selection, not from
                // selectedChangesGroupInfo.
                ChangelistMenuOperations changelistMenuOperations =
                    ChangelistMenuUpdater.GetAvailableMenuOperations(
                        mChangelistMenuOperations.GetSelectedChangesGroupInfo(),
                        mChangelistMenuOperations.GetSelectedChangelistInfos());

                mMoveToChangelistMenuItem.IsVisible = true;
                mMoveToChangeListMenuSeparator.IsVisible = true;

                mMoveToChangelistMenuItem.IsEnabled =
                    changelistMenuOperations.HasFlag(ChangelistMenuOperations.MoveToChangelist);

                // The submenu entries are regenerated from the selected changes and the
                // changelists that already hold them.
                mMoveToChangelistMenu.UpdateMenuItems(
                    mMoveToChangelistMenuItem,
                    selectedChangesGroupInfo.SelectedChanges,
                    selectedChangesGroupInfo.ChangelistsWithSelectedChanges);
            }
            else
            {
                mMoveToChangelistMenuItem.IsVisible = false;
                mMoveToChangeListMenuSeparator.IsVisible = false;
            }

            FilterMenuActions filterMenuActions =
                FilterMenuUpdater.GetMenuActions(selectedChangesGroupInfo);

            mFilterMenuBuilder.SetApplicableMenuItems(filterMenuActions);
            // Zero means no filter action applies to the selection, so the whole submenu is
            // disabled.
            mFilterMenuItem.IsEnabled = filterMenuActions.Operations != 0;

            mFilterMenuBuilder.SetFilterMenuItemsLabels(filterMenuActions);

            mDiffWorkspaceContentMenuItem.IsEnabled =
                operations.HasFlag(CheckinViewMenuOperations.Diff);
        }

        void UndoChanges_Click(object sender, EventArgs args)
        {
            mCheckinViewOperations.UndoChanges();
        }

        void Checkout_Click(object sender, EventArgs args)
        {
            mCheckinViewOperations.Checkout();
        }

        void Delete_Click(object sender, EventArgs args)
        {
            mCheckinViewOperations.Delete();
        }

        void CopyFilePath_Click(object sender, EventArgs args)
        {
            mCheckinViewOperations.CopyFilePath(false);
        }

        void CopyRelativePath_Click(object sender, EventArgs args)
        {
            mCheckinViewOperations.CopyFilePath(true);
        }

        void DiffWorkspaceContent_Click(object sender, EventArgs args)
        {
            mCheckinViewOperations.Diff();
        }

        void BuildComponents(WorkspaceInfo wkInfo)
        {
            mUndoChangesMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.MenuUndoChangesCaption));

            mEventExceptionsCatcher.SetClickEvent(mUndoChangesMenuItem, UndoChanges_Click);


            mCheckoutMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.MenuCheckoutCaption));
            mCheckoutMenuItem.InputGesture = GetPlasticShortcut.ForCheckout();

            mEventExceptionsCatcher.SetClickEvent(mCheckoutMenuItem, Checkout_Click);


            mDeleteMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.MenuDeleteCaption));

            mEventExceptionsCatcher.SetClickEvent(mDeleteMenuItem, Delete_Click);
            mDeleteMenuItem.InputGesture = GetPlasticShortcut.ForDelete();


            mCopyFilePathMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.MenuCopyFilePathCaption));

            mEventExceptionsCatcher.SetClickEvent(mCopyFilePathMenuItem, CopyFilePath_Click);

            mCopyRelativePathMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.MenuCopyRelativePathCaption));

            mEventExceptionsCatcher.SetClickEvent(mCopyRelativePathMenuItem, CopyRelativePath_Click);


            mDiffWorkspaceContentMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.MenuDiffWorkspaceContentCaption));

            mDiffWorkspaceContentMenuItem.InputGesture = GetPlasticShortcut.ForDiff();

            mEventExceptionsCatcher.SetClickEvent(mDiffWorkspaceContentMenuItem, DiffWorkspaceContent_Click);

            // List order is display order. The move-to-changelist separator is a field rather than
            // an anonymous Separator so UpdateMenuItems can hide it.
            mMenu = MenuBuilder.BuildMenu(new List<Control>
                {
                    mOpenMenu.BuildComponents(),
                    new Separator(),
                    mUndoChangesMenuItem,
                    mCheckoutMenuItem,
                    mDeleteMenuItem,
                    new Separator(),
                    mCopyFilePathMenuItem,
                    mCopyRelativePathMenuItem,
                    mMoveToChangeListMenuSeparator,
                    BuildMoveToChangelistSubmenu(wkInfo),
                    new Separator(),
                    BuildFilterSubmenu(),
                    new Separator(),
                    mDiffWorkspaceContentMenuItem
                });
        }

        MenuItem BuildFilterSubmenu()
        {
            mFilterMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.MenuFilterCaption));

            mFilterMenuItem.ItemsSource = new List<MenuItem>
                {
                    mFilterMenuBuilder.GetHiddenChangesSubmenuItem(),
                    mFilterMenuBuilder.GetIgnoredSubmenuItem()
                };

            return mFilterMenuItem;
        }

        MenuItem BuildMoveToChangelistSubmenu(WorkspaceInfo wkInfo)
        {
            // Creates mMoveToChangelistMenu, which UpdateMenuItems and Dispose rely on. Only the
            // parent item is built here; its children are filled in on each refresh.
            mMoveToChangelistMenu = new MoveToChangelistMenu(wkInfo, mChangelistMenuOperations);

            mMoveToChangelistMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.MenuMoveToChangeList));

            return mMoveToChangelistMenuItem;
        }

        ContextMenu mMenu;
        MenuItem mUndoChangesMenuItem;
        MenuItem mCheckoutMenuItem;
        MenuItem mDeleteMenuItem;
        MenuItem mCopyFilePathMenuItem;
        MenuItem mCopyRelativePathMenuItem;
        MenuItem mMoveToChangelistMenuItem;
        MenuItem mFilterMenuItem;
        MenuItem mDiffWorkspaceContentMenuItem;

        MoveToChangelistMenu mMoveToChangelistMenu;

        readonly Separator mMoveToChangeListMenuSeparator = new Separator();

        readonly OpenMenu mOpenMenu;
        readonly FilesFilterPatternsMenuBuilder mFilterMenuBuilder;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly ICheckinViewMenuOperations mCheckinViewOperations;
        readonly IChangelistMenuOperations mChangelistMenuOperations;
        readonly ExternalToolsMenu mExternalToolsMenu;
    }
}
