/*
 * Shows a right-click menu for the incoming changes view and turns each menu choice into a call on
 * the operations object passed to the constructor. The constructor builds the seven items and the
 * menu once. Each Popup first asks the operations object for the selected group info and enables
 * only the items that the resulting flags allow, then opens the menu. Click handlers are attached
 * through a shared EventExceptionsCatcher when the items are built, and Dispose detaches them
 * through the same catcher.
 */
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;

using AppUiFramework.Dialogs;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;
using static AppUiFramework.DataGrid.ProcessDataGridEvent;

using PlasticGui;
using PlasticGui.Gluon.WorkspaceWindow.Views.IncomingChanges;

namespace GluonAvalonia.WorkspaceWindow.Views.IncomingChanges
{
    internal class IncomingChangesViewMenu : IPlasticContextMenu
    {
        /// <summary>
        /// The operations object is both where the selection is read and where every click ends up,
        /// so it must be set before BuildComponents runs.
        /// </summary>
        internal IncomingChangesViewMenu(
            IIncomingChangesViewMenuOperations incomingChangesViewMenuOperations)
        {
            mIncomingChangesViewMenuOperations = incomingChangesViewMenuOperations;

            BuildComponents();
        }

        void IPlasticContextMenu.Popup(Control control, Point position)
        {
            // The enabled states are recomputed on every popup, so they always match the selection
            // at the moment the menu opens.
            UpdateMenuItems();

            // A 1x1 rectangle at the given point anchors the menu to the clicked spot inside the
            // control rather than to the whole control.
            mMenu.PlacementRect = new Avalonia.Rect(position, new Avalonia.Size(1, 1));
            mMenu.Open(control);
        }

        /// <summary>
        /// Each handler is removed through the same catcher and the same method it was attached
        /// with in BuildComponents. Both copy handlers call the same operation, so they must stay
        /// in step when items are added or removed.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mMergeSelectedFilesMenuItem, MergeSelectedFiles_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mMergeKeepingSourceChangesMenuItem, MergeKeepingSourceChanges_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mMergeKeepingWorkspaceChangesMenuItem, MergeKeepingWorkspaceChanges_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mDiffYoursWithIncomingMenuItem, DiffYoursWithIncoming_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mDiffIncomingChangesMenuItem, DiffIncomingChanges_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCopyFilePathMenuItem, CopyFilePath_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCopyRelativeFilePathMenuItem, CopyRelativeFilePath_Click);
        }

        /// <summary>
        /// The flags come from the shared UpdateIncomingChangesMenu rules applied to the current
        /// selection. An item is disabled whenever its flag is missing, so an empty result disables
        /// all seven items.
        /// </summary>
        void UpdateMenuItems()
        {
            IncomingChangesMenuOperations operations =
                UpdateIncomingChangesMenu.GetAvailableMenuOperations(
                    mIncomingChangesViewMenuOperations.GetSelectedIncomingChangesGroupInfo());

            mMergeSelectedFilesMenuItem.IsEnabled = operations.HasFlag(
                IncomingChangesMenuOperations.MergeSelectedFiles);

            mMergeKeepingSourceChangesMenuItem.IsEnabled = operations.HasFlag(
                IncomingChangesMenuOperations.MergeKeepingSourceChanges);

            mMergeKeepingWorkspaceChangesMenuItem.IsEnabled = operations.HasFlag(
                IncomingChangesMenuOperations.MergeKeepingWorkspaceChanges);

            mDiffYoursWithIncomingMenuItem.IsEnabled = operations.HasFlag(
                IncomingChangesMenuOperations.DiffYoursWithIncoming);

            mDiffIncomingChangesMenuItem.IsEnabled = operations.HasFlag(
                IncomingChangesMenuOperations.DiffIncomingChanges);

            mCopyFilePathMenuItem.IsEnabled = operations.HasFlag(
                IncomingChangesMenuOperations.CopyFilePath);

            // The relative-path item has no flag of its own and is enabled exactly when the
            // full-path copy item is.
            mCopyRelativeFilePathMenuItem.IsEnabled = operations.HasFlag(
                IncomingChangesMenuOperations.CopyFilePath);
        }

        void MergeSelectedFiles_Click(object sender, System.EventArgs e)
        {
            mIncomingChangesViewMenuOperations.MergeContributors();
        }

        void MergeKeepingSourceChanges_Click(object sender, System.EventArgs e)
        {
            mIncomingChangesViewMenuOperations.MergeKeepingSourceChanges();
        }

        void MergeKeepingWorkspaceChanges_Click(object sender, System.EventArgs e)
        {
            mIncomingChangesViewMenuOperations.MergeKeepingWorkspaceChanges();
        }

        void DiffYoursWithIncoming_Click(object sender, System.EventArgs e)
        {
            mIncomingChangesViewMenuOperations.DiffYoursWithIncoming();
        }

        void DiffIncomingChanges_Click(object sender, System.EventArgs e)
        {
            mIncomingChangesViewMenuOperations.DiffIncomingChanges();
        }

        void CopyFilePath_Click(object sender, System.EventArgs e)
        {
            // The argument is false here and true in CopyRelativeFilePath_Click; it is the only
            // thing that tells the two copy items apart.
            mIncomingChangesViewMenuOperations.CopyFilePath(false);
        }

        void CopyRelativeFilePath_Click(object sender, System.EventArgs e)
        {
            mIncomingChangesViewMenuOperations.CopyFilePath(true);
        }

        /// <summary>
        /// Every item is created with its localized label and gets its click handler at the same
        /// time. Dispose expects the same item-and-handler pairs.
        /// </summary>
        void BuildComponents()
        {
            mMergeSelectedFilesMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.MergeSelectedFilesMenuItem));
            mEventExceptionsCatcher.SetClickEvent(
                mMergeSelectedFilesMenuItem, MergeSelectedFiles_Click);

            mMergeKeepingSourceChangesMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.MergeKeepingSourceChangesMenuOption));
            mEventExceptionsCatcher.SetClickEvent(
                mMergeKeepingSourceChangesMenuItem, MergeKeepingSourceChanges_Click);

            mMergeKeepingWorkspaceChangesMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.MergeKeepingWorkspaceChangesMenuOption));
            mEventExceptionsCatcher.SetClickEvent(
                mMergeKeepingWorkspaceChangesMenuItem, MergeKeepingWorkspaceChanges_Click);

            mDiffYoursWithIncomingMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ContextMenuDiffWithIncomingChanges));
            mEventExceptionsCatcher.SetClickEvent(
                mDiffYoursWithIncomingMenuItem, DiffYoursWithIncoming_Click);

            mDiffIncomingChangesMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ContextMenuDiffIncomingChangesLabel));
            mEventExceptionsCatcher.SetClickEvent(
                mDiffIncomingChangesMenuItem, DiffIncomingChanges_Click);

            mCopyFilePathMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ContextMenuCopyFilePath));
            mEventExceptionsCatcher.SetClickEvent(
                mCopyFilePathMenuItem, CopyFilePath_Click);

            mCopyRelativeFilePathMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ContextMenuCopyRelativeFilePath));
            mEventExceptionsCatcher.SetClickEvent(
                mCopyRelativeFilePathMenuItem, CopyRelativeFilePath_Click);

            // The list order is the menu layout: three merge items, a separator, two diff items, a
            // separator, then the two copy items.
            List<Control> menuItems = new List<Control>();
            menuItems.Add(mMergeSelectedFilesMenuItem);
            menuItems.Add(mMergeKeepingSourceChangesMenuItem);
            menuItems.Add(mMergeKeepingWorkspaceChangesMenuItem);
            menuItems.Add(new Separator());
            menuItems.Add(mDiffYoursWithIncomingMenuItem);
            menuItems.Add(mDiffIncomingChangesMenuItem);
            menuItems.Add(new Separator());
            menuItems.Add(mCopyFilePathMenuItem);
            menuItems.Add(mCopyRelativeFilePathMenuItem);

            mMenu = MenuBuilder.BuildMenu(menuItems);
        }

        ContextMenu mMenu;
        MenuItem mMergeSelectedFilesMenuItem;
        MenuItem mMergeKeepingSourceChangesMenuItem;
        MenuItem mMergeKeepingWorkspaceChangesMenuItem;
        MenuItem mDiffYoursWithIncomingMenuItem;
        MenuItem mDiffIncomingChangesMenuItem;
        MenuItem mCopyFilePathMenuItem;
        MenuItem mCopyRelativeFilePathMenuItem;

        /// <summary>
        /// Because this is a field initializer, the catcher already exists when the constructor
        /// body calls BuildComponents.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly IIncomingChangesViewMenuOperations mIncomingChangesViewMenuOperations;
    }
}
