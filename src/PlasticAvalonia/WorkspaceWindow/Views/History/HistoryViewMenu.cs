/*
 * Builds the history view's right-click menu and keeps each item's enabled state matched to the
 * current selection. The constructor creates an open submenu, an external-tools submenu and five
 * action items, and routes each item's click through a shared exception catcher to the history
 * operations interface. Before the menu opens, whether from a data grid or list box popup or from
 * a keyboard shortcut, UpdateMenuItems asks the operations for the selected group, derives the
 * allowed operations and enables items to match. Dispose unhooks the five click handlers and
 * disposes both submenus.
 */
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;

using AppUiFramework.DataGrid;
using AppUiFramework.ListBox;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Config;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Open;
using PlasticGui.WorkspaceWindow.History;
using PlasticGui.WorkspaceWindow.ExternalTools;

using PlasticAvalonia.Ui;

namespace PlasticAvalonia.WorkspaceWindow.Views.History
{
    internal class HistoryViewMenu :
        ProcessDataGridEvent.IPlasticContextMenu,
        ProcessListBoxEvent.IPlasticContextMenu
    {
        /// <summary>
        /// Built once by BuildComponents during construction, so it is set as soon as the
        /// constructor returns.
        /// </summary>
        internal Avalonia.Controls.ContextMenu Menu { get { return mMenu; } }

        /// <summary>
        /// Both popup interfaces forward to PopupMenu, so grid and list hosts refresh and show the
        /// menu the same way.
        /// </summary>
        void ProcessDataGridEvent.IPlasticContextMenu.Popup(Control control, Point position)
        {
            PopupMenu(control, position);
        }

        void ProcessListBoxEvent.IPlasticContextMenu.Popup(Control control, Point position)
        {
            PopupMenu(control, position);
        }

        internal HistoryViewMenu(
            IHistoryViewMenuOperations historyViewMenuOperations,
            IExternalToolsMenuOperations externalToolsMenuOperations,
            IOpenMenuOperations openMenuOperations)
        {
            mHistoryViewMenuOperations = historyViewMenuOperations;

            mExternalToolsMenu = new ExternalToolsMenu(GlobalConfig.Instance, externalToolsMenuOperations);

            // The catcher field's initializer runs before this constructor body, so the instance
            // passed here already exists.
            mOpenMenu = new OpenMenu(
                openMenuOperations,
                mEventExceptionsCatcher);

            // Must run after both submenus exist, because it asks them for their separator,
            // submenu and menu items.
            BuildComponents();
        }

        /// <summary>
        /// Returns false and leaves the menu untouched when no item matches the key; otherwise it
        /// refreshes enabled states first so the shortcut is handled against the menu as it stands
        /// for the current selection.
        /// </summary>
        internal bool ProcessKeyEvent(KeyEventArgs keyEvent)
        {
            if (!ProcessMenuShortcut.IsShortcutAvailableForKeyEvent(
                    mMenu, keyEvent))
                return false;

            UpdateMenuItems();

            ProcessMenuShortcut.ForKeyEvent(
                mMenu, keyEvent);
            return true;
        }

        /// <summary>
        /// Mirrors the SetClickEvent calls in BuildComponents; any item added there needs its
        /// matching UnsetClickEvent here.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mSaveRevisionAsMenuItem, SaveRevisionAs_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mDiffWithPreviousMenuItem, DiffWithPrevious_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mDiffSelectedRevisionsMenuItem, DiffSelectedRevisions_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mDiffChangesetMenuItem, DiffChangeset_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mRevertToThisRevisionMenuItem, RevertToThisRevision_Click);

            mOpenMenu.Dispose();
            mExternalToolsMenu.Dispose();
        }

        void PopupMenu(Control control, Point position)
        {
            UpdateMenuItems();

            // A 1x1 rectangle at the pointer position anchors the menu at that point relative to
            // the control.
            mMenu.PlacementRect = new Rect(position, new Size(1, 1));
            mMenu.Open(control);
        }

        /// <summary>
        /// Each action item is enabled only when its flag is present in the computed operations.
        /// For example, if the flags hold only SaveRevision and DiffWithPrevious, those two items
        /// are enabled and the other three are disabled.
        /// </summary>
        void UpdateMenuItems()
        {
            SelectedHistoryGroupInfo selectedHistoryGroupInfo =
                mHistoryViewMenuOperations.GetSelectedHistoryGroupInfo();

            HistoryMenuOperations historyMenuOperations =
                HistoryMenuUpdater.GetAvailableMenuOperations(
                    selectedHistoryGroupInfo);

            OpenMenuOperations openMenuOperation =
                GetOpenMenuOperations.ForHistoryView(selectedHistoryGroupInfo);

            // The open submenu computes its own items from the open operations, and it also
            // receives the external-tools menu.
            mOpenMenu.UpdateMenuItems(openMenuOperation, mExternalToolsMenu);

            mSaveRevisionAsMenuItem.IsEnabled = historyMenuOperations.HasFlag(HistoryMenuOperations.SaveRevision);
            mDiffWithPreviousMenuItem.IsEnabled = historyMenuOperations.HasFlag(HistoryMenuOperations.DiffWithPrevious);
            mDiffSelectedRevisionsMenuItem.IsEnabled = historyMenuOperations.HasFlag(HistoryMenuOperations.DiffSelectedRevisions);
            mDiffChangesetMenuItem.IsEnabled = historyMenuOperations.HasFlag(HistoryMenuOperations.DiffChangeset);
            // The revert item is governed by the RevertToChangeset flag.
            mRevertToThisRevisionMenuItem.IsEnabled = historyMenuOperations.HasFlag(HistoryMenuOperations.RevertToChangeset);
        }

        void SaveRevisionAs_Click(object sender, System.EventArgs args)
        {
            mHistoryViewMenuOperations.SaveRevisionAs();
        }

        void DiffWithPrevious_Click(object sender, System.EventArgs args)
        {
            mHistoryViewMenuOperations.DiffWithPrevious();
        }

        void DiffSelectedRevisions_Click(object sender, System.EventArgs args)
        {
            mHistoryViewMenuOperations.DiffSelectedRevisions();
        }

        void DiffChangeset_Click(object sender, System.EventArgs args)
        {
            mHistoryViewMenuOperations.DiffChangeset();
        }

        void RevertToThisRevision_Click(object sender, System.EventArgs args)
        {
            mHistoryViewMenuOperations.RevertToThisRevision();
        }

        /// <summary>
        /// Creates the five action items with localized captions, hooks their clicks through the
        /// catcher, then assembles the menu in display order with separators between groups.
        /// </summary>
        void BuildComponents()
        {
            mSaveRevisionAsMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                    PlasticLocalization.Name.SaveRevisionAsMenuItem));
            mEventExceptionsCatcher.SetClickEvent(
                mSaveRevisionAsMenuItem, SaveRevisionAs_Click);

            mDiffWithPreviousMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                    PlasticLocalization.Name.DiffWithPreviousMenuItem));
            // Shows the diff shortcut's gesture next to this item.
            mDiffWithPreviousMenuItem.InputGesture = GetPlasticShortcut.ForDiff();
            mEventExceptionsCatcher.SetClickEvent(
                mDiffWithPreviousMenuItem, DiffWithPrevious_Click);

            mDiffSelectedRevisionsMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                    PlasticLocalization.Name.DiffSelectedRevisionsMenuItem));
            mEventExceptionsCatcher.SetClickEvent(
                mDiffSelectedRevisionsMenuItem, DiffSelectedRevisions_Click);

            mDiffChangesetMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                    PlasticLocalization.Name.DiffChangesetMenuItem));
            mEventExceptionsCatcher.SetClickEvent(
                mDiffChangesetMenuItem, DiffChangeset_Click);

            mRevertToThisRevisionMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                    PlasticLocalization.Name.RevertToThisRevisionMenuItem));
            mEventExceptionsCatcher.SetClickEvent(
                mRevertToThisRevisionMenuItem, RevertToThisRevision_Click);

            var items = new List<Control>();

            // The open submenu is built without its open-in-explorer entry.
            items.Add(mOpenMenu.BuildComponentsWithoutOpenInExplorerOption());
            items.Add(mSaveRevisionAsMenuItem);
            items.Add(new Separator());
            items.Add(mDiffWithPreviousMenuItem);
            items.Add(mDiffSelectedRevisionsMenuItem);
            items.Add(mDiffChangesetMenuItem);
            items.Add(new Separator());
            items.Add(mRevertToThisRevisionMenuItem);
            // The external-tools separator and submenu always come last.
            items.Add(mExternalToolsMenu.GetSeparator());
            items.Add(mExternalToolsMenu.GetExternalToolsSubmenuItem());

            mMenu = MenuBuilder.BuildMenu(items);
        }

        Avalonia.Controls.ContextMenu mMenu;

        MenuItem mSaveRevisionAsMenuItem;
        MenuItem mDiffWithPreviousMenuItem;
        MenuItem mDiffSelectedRevisionsMenuItem;
        MenuItem mDiffChangesetMenuItem;
        MenuItem mRevertToThisRevisionMenuItem;

        readonly OpenMenu mOpenMenu;

        readonly IHistoryViewMenuOperations mHistoryViewMenuOperations;
        readonly ExternalToolsMenu mExternalToolsMenu;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
