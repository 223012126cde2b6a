/*
 * Provides the history view's context menu: an open submenu, save-revision, three diff items and
 * revert. The items are built once in the constructor, and their clicks are wired through an
 * EventExceptionsCatcher. Before the menu pops up, and before a shortcut is dispatched,
 * UpdateMenuItems asks the view for its current selection and enables only the operations
 * HistoryMenuUpdater allows. Both the data-grid and list-box context-menu interfaces lead to the
 * same popup. Dispose unregisters each click handler and disposes the open and external-tools
 * submenus.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

using static AppUiFramework.DataGrid.ProcessDataGridEvent;
using AppUiFramework.Exceptions;
using AppUiFramework.ListBox;
using AppUiFramework.Menu;

using PlasticAvalonia.WorkspaceWindow.Views;
using PlasticAvalonia.Ui;

using PlasticGui;
using PlasticGui.WorkspaceWindow.ExternalTools;
using PlasticGui.WorkspaceWindow.History;
using PlasticGui.WorkspaceWindow.Open;

using Codice.Client.BaseCommands.Config;

namespace GluonAvalonia.WorkspaceWindow.Views.Details.History
{
    internal class HistoryPanelMenu : IPlasticContextMenu, ProcessListBoxEvent.IPlasticContextMenu
    {
        internal Avalonia.Controls.ContextMenu Menu { get { return mMenu; } }

        internal HistoryPanelMenu(
            IHistoryViewMenuOperations historyViewMenuOperations,
            IExternalToolsMenuOperations externalToolsMenuOperations,
            IOpenMenuOperations openMenuOperations)
        {
            mHistoryViewMenuOperations = historyViewMenuOperations;

            // Both submenus must exist before BuildComponents runs. It embeds mOpenMenu's items,
            // and UpdateMenuItems later passes mExternalToolsMenu to mOpenMenu.
            mExternalToolsMenu = new ExternalToolsMenu(GlobalConfig.Instance, externalToolsMenuOperations);
            // The open menu shares this class's exception catcher, so its clicks are wrapped the
            // same way as the items built here.
            mOpenMenu = new OpenMenu(openMenuOperations, mEventExceptionsCatcher);

            BuildComponents();
        }

        void IPlasticContextMenu.Popup(Control control, Point position)
        {
            // Enabled states are recomputed on every popup so they match the selection at the
            // moment the menu opens.
            UpdateMenuItems();

            // A 1×1 placement rectangle at the given point anchors the menu at that spot within
            // the control.
            mMenu.PlacementRect = new Rect(position, new Size(1, 1));
            mMenu.Open(control);
        }

        /// <summary>
        /// The list-box interface has its own Popup signature, so it forwards to the data-grid
        /// implementation to keep a single popup path.
        /// </summary>
        void ProcessListBoxEvent.IPlasticContextMenu.Popup(Control control, Point position)
        {
            ((IPlasticContextMenu)this).Popup(control, position);
        }

        internal bool ProcessKeyEvent(KeyEventArgs keyEvent)
        {
            // When no menu item has a gesture matching this key, it returns false without touching
            // the menu, leaving the key to the caller.
            if (!ProcessMenuShortcut.IsShortcutAvailableForKeyEvent(mMenu, keyEvent))
                return false;

            // Items are refreshed before dispatch so the shortcut sees enabled states for the
            // current selection, as a popup would.
            UpdateMenuItems();

            ProcessMenuShortcut.ForKeyEvent(mMenu, keyEvent);
            return true;
        }

        /// <summary>
        /// Each unset pairs an item with the same handler given to SetClickEvent in
        /// BuildComponents. A different handler would leave the original registration in place.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mSaveRevisionAsMenuItem, SaveRevisionAs_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mDiffWithPreviousMenuItem, DiffWithPreviousMenuItem_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mDiffSelectedRevisionsMenuItem, DiffSelectedRevisionsMenuItem_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mDiffChangesetMenuItem, DiffChangesetMenuItem_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mRevertToThisRevisionMenuItem, RevertToThisRevisionMenuItem_Click);

            mOpenMenu.Dispose();

            mExternalToolsMenu.Dispose();
        }

        /// <summary>
        /// Maps the selected history group to a set of allowed operations, then turns each flag
        /// into one item's IsEnabled. The open submenu gets its own operation set, worked out
        /// separately from the same selection.
        /// </summary>
        void UpdateMenuItems()
        {
            SelectedHistoryGroupInfo selectedGroupInfo =
                mHistoryViewMenuOperations.GetSelectedHistoryGroupInfo();

            HistoryMenuOperations allowedOperations =
                HistoryMenuUpdater.GetAvailableMenuOperations(selectedGroupInfo);

            OpenMenuOperations openMenuOperations =
                GetOpenMenuOperations.ForHistoryView(selectedGroupInfo);

            mOpenMenu.UpdateMenuItems(openMenuOperations, mExternalToolsMenu);

            // For example, if the allowed set is SaveRevisionAs combined with DiffChangeset, only
            // those two items are enabled and the other three are disabled.
            mSaveRevisionAsMenuItem.IsEnabled =
                allowedOperations.HasFlag(HistoryMenuOperations.SaveRevisionAs);

            mDiffWithPreviousMenuItem.IsEnabled =
                allowedOperations.HasFlag(HistoryMenuOperations.DiffWithPrevious);

            mDiffSelectedRevisionsMenuItem.IsEnabled =
                allowedOperations.HasFlag(HistoryMenuOperations.DiffSelectedRevisions);

            mDiffChangesetMenuItem.IsEnabled =
                allowedOperations.HasFlag(HistoryMenuOperations.DiffChangeset);

            mRevertToThisRevisionMenuItem.IsEnabled =
                allowedOperations.HasFlag(HistoryMenuOperations.Revert);
        }

        void SaveRevisionAs_Click(object sender, System.EventArgs args)
        {
            mHistoryViewMenuOperations.SaveRevisionAs();
        }

        void DiffWithPreviousMenuItem_Click(object sender, System.EventArgs args)
        {
            mHistoryViewMenuOperations.DiffWithPrevious();
        }

        void DiffSelectedRevisionsMenuItem_Click(object sender, System.EventArgs args)
        {
            mHistoryViewMenuOperations.DiffSelectedRevisions();
        }

        void DiffChangesetMenuItem_Click(object sender, System.EventArgs args)
        {
            mHistoryViewMenuOperations.DiffChangeset();
        }

        void RevertToThisRevisionMenuItem_Click(object sender, System.EventArgs args)
        {
            mHistoryViewMenuOperations.RevertToThisRevision();
        }

        void BuildComponents()
        {
            mSaveRevisionAsMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.SaveRevisionAs_MenuItem));

            mEventExceptionsCatcher.SetClickEvent(
                mSaveRevisionAsMenuItem, SaveRevisionAs_Click);

            mDiffWithPreviousMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.DiffWithPrevious_MenuItem));

            // This is the only item built in this class that gets an input gesture, so it is the
            // only one here that ProcessKeyEvent can trigger.
            mDiffWithPreviousMenuItem.InputGesture = GetPlasticShortcut.ForDiff();

            mEventExceptionsCatcher.SetClickEvent(
                mDiffWithPreviousMenuItem, DiffWithPreviousMenuItem_Click);

            mDiffSelectedRevisionsMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.DiffSelectedRevisions_MenuItem));

            mEventExceptionsCatcher.SetClickEvent(
                mDiffSelectedRevisionsMenuItem, DiffSelectedRevisionsMenuItem_Click);

            mDiffChangesetMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.DiffChangeset_MenuItem));

            mEventExceptionsCatcher.SetClickEvent(
                mDiffChangesetMenuItem, DiffChangesetMenuItem_Click);

            mRevertToThisRevisionMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.RevertToThisRevision_MenuItem));

            mEventExceptionsCatcher.SetClickEvent(
                mRevertToThisRevisionMenuItem, RevertToThisRevisionMenuItem_Click);

            // The order sets the menu layout: the open submenu and save-revision first, then the
            // diff group, then revert, with separators between the groups.
            System.Collections.Generic.List<Control> items = new System.Collections.Generic.List<Control>();

            items.Add(mOpenMenu.BuildComponentsWithoutOpenInExplorerOption());
            items.Add(mSaveRevisionAsMenuItem);
            items.Add(new Separator());
            items.Add(mDiffWithPreviousMenuItem);
            items.Add(mDiffSelectedRevisionsMenuItem);
            items.Add(mDiffChangesetMenuItem);
            items.Add(new Separator());
            items.Add(mRevertToThisRevisionMenuItem);

            mMenu = MenuBuilder.BuildMenu(items);
        }

        /// <summary>
        /// Not readonly because BuildComponents assigns these from the constructor. They are set
        /// once and never replaced.
        /// </summary>
        Avalonia.Controls.ContextMenu mMenu;
        Avalonia.Controls.MenuItem mSaveRevisionAsMenuItem;
        Avalonia.Controls.MenuItem mDiffWithPreviousMenuItem;
        Avalonia.Controls.MenuItem mDiffSelectedRevisionsMenuItem;
        Avalonia.Controls.MenuItem mDiffChangesetMenuItem;
        Avalonia.Controls.MenuItem mRevertToThisRevisionMenuItem;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly OpenMenu mOpenMenu;

        readonly IHistoryViewMenuOperations mHistoryViewMenuOperations;
        readonly ExternalToolsMenu mExternalToolsMenu;
    }
}
