/*
 * Builds and drives the right-click menu of a diff tree. The constructor creates each item once,
 * wires its click through a shared exception catcher and keeps it in a readonly field. Before
 * every popup or handled shortcut, UpdateMenuItems reads the current selection from the operations
 * object, turns it into a flag set of allowed operations and enables each item from those flags.
 * The nested open menu gets its own operation set from the same selection. Clicks forward straight
 * to the operations object, and Dispose releases the nested menus and unhooks every click handler
 * set at construction.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

using AppUiFramework;
using static AppUiFramework.DataGrid.ProcessDataGridEvent;
using AppUiFramework.Menu;
using AppUiFramework.Exceptions;

using PlasticGui;

using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.ExternalTools;
using PlasticGui.WorkspaceWindow.Open;

using PlasticAvalonia.Ui;

using Codice.Client.BaseCommands.Config;

namespace PlasticAvalonia.WorkspaceWindow.Views.Diff
{
    /// <summary>
    /// Implements IPlasticContextMenu so callers open it through Popup; key handling goes through
    /// ProcessKeyEvent separately.
    /// </summary>
    internal class DiffTreeViewMenu : IPlasticContextMenu
    {
        internal ContextMenu Menu { get { return mMenu; } }
        /// <summary>
        /// Null unless the menu was built for an embedded view.
        /// </summary>
        internal MenuItem DiffClientDiffMenuItem { get { return mDiffClientDiffMenuItem; } }
        internal MenuItem DiffInNewWindowMenuItem { get { return mDiffInNewWindowMenuItem; } }

        /// <summary>
        /// bIsForEmbeddedView decides whether a separate, initially hidden Diff item exists and
        /// which item carries the Diff shortcut. The external tools menu is created here but
        /// reaches the open menu only when items are updated. The open menu shares this class's
        /// exception catcher, which the field initializer has already created.
        /// </summary>
        internal DiffTreeViewMenu(
            IDiffTreeViewMenuOperations diffTreeViewMenuOperations,
            IExternalToolsMenuOperations externalToolsMenuOperations,
            IOpenMenuOperations openMenuOperations,
            bool bIsForEmbeddedView)
        {
            mDiffTreeViewMenuOperations = diffTreeViewMenuOperations;
            mExternalToolsMenu = new ExternalToolsMenu(
                GlobalConfig.Instance, externalToolsMenuOperations);

            mOpenMenu = new OpenMenu(openMenuOperations, mEventExceptionsCatcher);
            // Out arguments let the helper assign the readonly fields, which C# allows only while
            // the constructor runs.
            BuildComponents(
                mOpenMenu,
                bIsForEmbeddedView,
                out mDiffClientDiffMenuItem,
                out mDiffInNewWindowMenuItem,
                out mUndeleteMenuItem,
                out mUndeleteToSpecifiedPathMenuItem,
                out mAnnotateMenuItem,
                out mHistoryMenuItem,
                out mCopyFilePathMenuItem,
                out mCopyRelativeFilePathMenuItem,
                out mMenu);
        }

        /// <summary>
        /// Refreshes the enabled state first so the menu reflects the selection at the moment it
        /// opens.
        /// </summary>
        void IPlasticContextMenu.Popup(Control control, Point position)
        {
            UpdateMenuItems();

            // A 1x1 rectangle at the given position anchors the menu to that point on the control.
            mMenu.PlacementRect = new Rect(position, new Size(1, 1));
            mMenu.Open(control);
        }

        /// <summary>
        /// Returns false without touching the items when no item in the menu owns the pressed key
        /// combination, so the caller can handle the key elsewhere. Otherwise the items are
        /// refreshed against the current selection before the shortcut is dispatched, and true is
        /// returned.
        /// </summary>
        internal bool ProcessKeyEvent(KeyEventArgs keyEvent)
        {
            if (!ProcessMenuShortcut.IsShortcutAvailableForKeyEvent(
                    mMenu, keyEvent))
                return false;

            UpdateMenuItems();

            ProcessMenuShortcut.ForKeyEvent(mMenu, keyEvent);
            return true;
        }

        /// <summary>
        /// Computes the allowed set fresh from the current selection instead of reading item state,
        /// so it works even if the menu was never opened. HasFlag requires every bit of the
        /// argument: with allowed Diff|History, History yields true and Undelete false; a zero
        /// argument always yields true.
        /// </summary>
        internal bool IsOperationEnabled(DiffTreeViewMenuOperations operation)
        {
            SelectedDiffsGroupInfo selectedDiffsGroupInfo =
                mDiffTreeViewMenuOperations.GetSelectedDiffsGroupInfo();

            DiffTreeViewMenuOperations availableMenuOperations = 
                DiffTreeViewMenuUpdater.GetAvailableMenuOperations(selectedDiffsGroupInfo);

            return availableMenuOperations.HasFlag(operation);
        }

        /// <summary>
        /// No-op for non-embedded menus, where the Diff item was never created.
        /// </summary>
        internal void SetDiffMenuItemVisible(bool isVisible)
        {
            if (mDiffClientDiffMenuItem == null)
                return;

            mDiffClientDiffMenuItem.IsVisible = isVisible;
        }

        /// <summary>
        /// Unhooks exactly the handlers set in BuildComponents; the Diff item is guarded because it
        /// exists only for embedded views.
        /// </summary>
        internal void Dispose()
        {
            mOpenMenu.Dispose();
            mExternalToolsMenu.Dispose();

            if (mDiffClientDiffMenuItem != null)
            {
                mEventExceptionsCatcher.UnsetClickEvent(
                    mDiffClientDiffMenuItem, DiffClientDiff_Click);
            }

            mEventExceptionsCatcher.UnsetClickEvent(
                mDiffInNewWindowMenuItem, DiffInNewWindow_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mUndeleteMenuItem, Undelete_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mUndeleteToSpecifiedPathMenuItem, UndeleteToSpecifiedPath_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mHistoryMenuItem, History_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mAnnotateMenuItem, Annotate_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCopyFilePathMenuItem, CopyFilePath_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCopyRelativeFilePathMenuItem, CopyRelativeFilePath_Click);
        }

        /// <summary>
        /// Recomputes everything from scratch on each call, so an item's enabled flag is only as
        /// fresh as the last popup or handled shortcut.
        /// </summary>
        void UpdateMenuItems()
        {
            SelectedDiffsGroupInfo selectedDiffsGroupInfo =
                mDiffTreeViewMenuOperations.GetSelectedDiffsGroupInfo();

            DiffTreeViewMenuOperations availableMenuOperations =
                DiffTreeViewMenuUpdater.GetAvailableMenuOperations(
                    selectedDiffsGroupInfo);

            // The open submenu gets its own operation set derived from the same selection.
            OpenMenuOperations availableOpenOperations =
                GetOpenMenuOperations.ForDiffView(selectedDiffsGroupInfo);

            mOpenMenu.UpdateMenuItems(availableOpenOperations, mExternalToolsMenu);

            if (mDiffClientDiffMenuItem != null)
            {
                mDiffClientDiffMenuItem.IsEnabled =
                    availableMenuOperations.HasFlag(
                        DiffTreeViewMenuOperations.Diff);
            }

            mDiffInNewWindowMenuItem.IsEnabled =
                availableMenuOperations.HasFlag(
                    DiffTreeViewMenuOperations.DiffInNewWindow);

            mUndeleteMenuItem.IsEnabled =
                availableMenuOperations.HasFlag(
                    DiffTreeViewMenuOperations.Undelete);

            mUndeleteToSpecifiedPathMenuItem.IsEnabled =
                availableMenuOperations.HasFlag(
                    DiffTreeViewMenuOperations.UndeleteToSpecifiedPath);

            mAnnotateMenuItem.IsEnabled =
                availableMenuOperations.HasFlag(
                    DiffTreeViewMenuOperations.Annotate);

            mHistoryMenuItem.IsEnabled =
                availableMenuOperations.HasFlag(
                    DiffTreeViewMenuOperations.History);

            mCopyFilePathMenuItem.IsEnabled =
                availableMenuOperations.HasFlag(
                    DiffTreeViewMenuOperations.CopyFilePath);

            // Both copy items follow the CopyFilePath flag; they differ only in the boolean their
            // click handlers pass.
            mCopyRelativeFilePathMenuItem.IsEnabled =
                availableMenuOperations.HasFlag(
                    DiffTreeViewMenuOperations.CopyFilePath);
        }

        void DiffClientDiff_Click(object sender, EventArgs args)
        {
            mDiffTreeViewMenuOperations.Diff();
        }

        void DiffInNewWindow_Click(object sender, EventArgs args)
        {
            mDiffTreeViewMenuOperations.DiffInNewWindow();
        }

        void Undelete_Click(object sender, EventArgs args)
        {
            mDiffTreeViewMenuOperations.Undelete();
        }

        void UndeleteToSpecifiedPath_Click(object sender, EventArgs args)
        {
            mDiffTreeViewMenuOperations.UndeleteToSpecifiedPaths();
        }

        void Annotate_Click(object sender, EventArgs args)
        {
            mDiffTreeViewMenuOperations.Annotate();
        }

        void History_Click(object sender, EventArgs args)
        {
            mDiffTreeViewMenuOperations.History();
        }

        void CopyFilePath_Click(object sender, EventArgs args)
        {
            mDiffTreeViewMenuOperations.CopyFilePath(false);
        }

        void CopyRelativeFilePath_Click(object sender, EventArgs args)
        {
            mDiffTreeViewMenuOperations.CopyFilePath(true);
        }

        /// <summary>
        /// Creates every item, hooks each click through mEventExceptionsCatcher and assembles them
        /// into groups divided by separators: open options, diff, undelete, history and annotate,
        /// copy paths.
        /// </summary>
        void BuildComponents(
            OpenMenu openMenu,
            bool bIsForEmbeddedView,
            out MenuItem diffClientDiffMenuItem,
            out MenuItem diffInNewWindowMenuItem,
            out MenuItem undeleteMenuItem,
            out MenuItem undeleteToSpecifiedPathMenuItem,
            out MenuItem annotateMenuItem,
            out MenuItem historyMenuItem,
            out MenuItem copyFilePathMenuItem,
            out MenuItem copyRelativeFilePathMenuItem,
            out ContextMenu menu)
        {
            // An out parameter must be assigned on every path; it stays null outside embedded
            // views, and later code checks for that.
            diffClientDiffMenuItem = null;

            // In an embedded view the Diff item takes the Diff shortcut but starts hidden until
            // SetDiffMenuItemVisible shows it.
            if (bIsForEmbeddedView)
            {
                diffClientDiffMenuItem = MenuBuilder.BuildMenuItem(
                    PlasticLocalization.GetString(PlasticLocalization.Name.Diff));
                diffClientDiffMenuItem.InputGesture = GetPlasticShortcut.ForDiff();
                diffClientDiffMenuItem.IsVisible = false;

                mEventExceptionsCatcher.SetClickEvent(
                    diffClientDiffMenuItem, DiffClientDiff_Click);
            }
            diffInNewWindowMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.DiffInSeparateWindow));

            // Outside an embedded view there is no Diff item, so the Diff shortcut moves to the
            // new-window entry, keeping the gesture bound to one item.
            if (!bIsForEmbeddedView)
                diffInNewWindowMenuItem.InputGesture = GetPlasticShortcut.ForDiff();

            mEventExceptionsCatcher.SetClickEvent(
                diffInNewWindowMenuItem, DiffInNewWindow_Click);

            undeleteMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.Undelete));

            mEventExceptionsCatcher.SetClickEvent(undeleteMenuItem, Undelete_Click);

            undeleteToSpecifiedPathMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.UndeleteToSpecificLocation));

            mEventExceptionsCatcher.SetClickEvent(
                undeleteToSpecifiedPathMenuItem, UndeleteToSpecifiedPath_Click);

            annotateMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.Annotate));

            mEventExceptionsCatcher.SetClickEvent(annotateMenuItem, Annotate_Click);

            annotateMenuItem.InputGesture = GetPlasticShortcut.ForAnnotate();

            historyMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.History));
            mEventExceptionsCatcher.SetClickEvent(historyMenuItem, History_Click);
            historyMenuItem.InputGesture = GetPlasticShortcut.ForHistory();

            copyFilePathMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.CopyPath));

            mEventExceptionsCatcher.SetClickEvent(
                copyFilePathMenuItem, CopyFilePath_Click);

            copyRelativeFilePathMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.CopyRelativePath));

            mEventExceptionsCatcher.SetClickEvent(
                copyRelativeFilePathMenuItem, CopyRelativeFilePath_Click);

            var menuItems = new List<Control>();
            // The open menu contributes its items without the open-in-explorer option.
            menuItems.Add(openMenu.BuildComponentsWithoutOpenInExplorerOption());
            menuItems.Add(new Separator());

            if (diffClientDiffMenuItem != null)
                menuItems.Add(diffClientDiffMenuItem);

            menuItems.Add(diffInNewWindowMenuItem);

            menuItems.Add(new Separator());

            menuItems.Add(undeleteMenuItem);
            menuItems.Add(undeleteToSpecifiedPathMenuItem);

            menuItems.Add(new Separator());

            menuItems.Add(historyMenuItem);
            menuItems.Add(annotateMenuItem);

            menuItems.Add(new Separator());

            menuItems.Add(copyFilePathMenuItem);
            menuItems.Add(copyRelativeFilePathMenuItem);

            menu = MenuBuilder.BuildMenu(menuItems);
        }

        readonly ContextMenu mMenu;
        readonly MenuItem mDiffClientDiffMenuItem;
        readonly MenuItem mDiffInNewWindowMenuItem;
        readonly MenuItem mUndeleteMenuItem;
        readonly MenuItem mUndeleteToSpecifiedPathMenuItem;
        readonly MenuItem mAnnotateMenuItem;
        readonly MenuItem mHistoryMenuItem;
        readonly MenuItem mCopyFilePathMenuItem;
        readonly MenuItem mCopyRelativeFilePathMenuItem;

        readonly OpenMenu mOpenMenu;

        readonly IDiffTreeViewMenuOperations mDiffTreeViewMenuOperations;
        readonly ExternalToolsMenu mExternalToolsMenu;

        /// <summary>
        /// Created by the field initializer, which runs before the constructor body, so it is ready
        /// when the open menu and the items are built; the same instance later removes the handlers
        /// it set.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
