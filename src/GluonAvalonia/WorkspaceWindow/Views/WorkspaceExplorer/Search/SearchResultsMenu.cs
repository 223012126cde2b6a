/*
 * Builds the search results context menu, which holds six workspace actions, a separator and an
 * Open submenu; each action forwards to ISearchResultsMenuOperations. Enabled states are not
 * fixed: UpdateMenuItems recomputes them from the current selection just before the menu pops up
 * and just before a keyboard shortcut is dispatched. Click handlers are registered through one
 * EventExceptionsCatcher in BuildComponents and must be removed through it in Dispose.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

using static AppUiFramework.DataGrid.ProcessDataGridEvent;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;

using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Search;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Open;
using PlasticGui.WorkspaceWindow.ExternalTools;
using PlasticGui.WorkspaceWindow.Menus;
using PlasticAvalonia.WorkspaceWindow.Views;
using Avalonia;

namespace GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Search
{
    internal class SearchResultsMenu : IPlasticContextMenu
    {
        internal ContextMenu Menu { get { return mMenu; } }

        internal SearchResultsMenu(
            ISearchResultsMenuOperations operations,
            IExternalToolsMenuOperations externalToolsMenuOperations,
            IOpenMenuOperations openMenuOperations)
        {
            mOperations = operations;

            mExternalToolsMenu = new ExternalToolsMenu(
                Codice.Client.BaseCommands.Config.GlobalConfig.Instance,
                externalToolsMenuOperations);

            // The Open submenu is given the same exception catcher this menu uses.
            mOpenMenu = new OpenMenu(
                openMenuOperations,
                mEventExceptionsCatcher);

            // Must run after mOpenMenu is assigned, because building the menu also asks the Open
            // submenu for its components.
            BuildComponents();
        }

        void IPlasticContextMenu.Popup(Control control, Point position)
        {
            UpdateMenuItems();
            // A 1 by 1 placement rectangle anchors the menu at the given point.
            mMenu.PlacementRect = new Rect(position, new Size(1, 1));
            mMenu.Open(control);
        }

        /// <summary>
        /// Returns false, leaving the items untouched, when no item in the menu has a shortcut for
        /// this key. Otherwise it first refreshes the enabled states so the shortcut acts on the
        /// current selection, then dispatches it and reports the key as handled.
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
        /// Detaches the same six handlers that BuildComponents attached, so any item added there
        /// needs a matching line here. The submenus are disposed last.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mCheckinMenuItem, Checkin_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCheckoutMenuItem, Checkout_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mLockAndCheckoutMenuItem, LockAndCheckout_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mUndoCheckoutMenuItem, UndoCheckout_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mUndoChangesMenuItem, UndoChanges_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mUpdateMenuItem, Update_Click);

            mOpenMenu.Dispose();
            mExternalToolsMenu.Dispose();
        }

        void UpdateMenuItems()
        {
            // One selection snapshot feeds both the action flags and the Open submenu, so both
            // reflect the same selection.
            SelectedSearchResultsInfo selectedSearchResultsInfo =
                mOperations.GetSelectedSearchResultsInfo();

            SearchResultsMenuOperations availableOperations = 
                SearchResultsMenuUpdater.GetAvailableMenuOperations(selectedSearchResultsInfo);

            OpenMenuOperations openMenuOperations =
                GetOpenMenuOperations.ForSearchResultsDialog(selectedSearchResultsInfo);

            mOpenMenu.UpdateMenuItems(openMenuOperations, mExternalToolsMenu);

            // Each action item is enabled only when its flag is set in the computed operations.
            mCheckinMenuItem.IsEnabled = availableOperations.HasFlag(SearchResultsMenuOperations.Checkin);
            mCheckoutMenuItem.IsEnabled = availableOperations.HasFlag(SearchResultsMenuOperations.Checkout);
            mLockAndCheckoutMenuItem.IsEnabled = availableOperations.HasFlag(SearchResultsMenuOperations.LockAndCheckout);
            mUndoCheckoutMenuItem.IsEnabled = availableOperations.HasFlag(SearchResultsMenuOperations.UndoCheckout);
            mUndoChangesMenuItem.IsEnabled = availableOperations.HasFlag(SearchResultsMenuOperations.UndoChanges);
            mUpdateMenuItem.IsEnabled = availableOperations.HasFlag(SearchResultsMenuOperations.Update);
        }

        /// <summary>
        /// The click handlers carry no selection; the operations object works out which results to
        /// act on.
        /// </summary>
        void Checkin_Click(object sender, System.EventArgs args)
        {
            mOperations.Checkin();
        }

        void Checkout_Click(object sender, System.EventArgs args)
        {
            mOperations.Checkout();
        }

        void LockAndCheckout_Click(object sender, System.EventArgs args)
        {
            mOperations.LockAndCheckout();
        }

        void UndoCheckout_Click(object sender, System.EventArgs args)
        {
            mOperations.UndoCheckout();
        }

        void UndoChanges_Click(object sender, System.EventArgs args)
        {
            mOperations.UndoChanges();
        }

        void Update_Click(object sender, System.EventArgs args)
        {
            mOperations.Update();
        }

        /// <summary>
        /// Only checkin, checkout and undo checkout get input gestures, so these are the only
        /// actions of the six that ProcessKeyEvent can trigger by key. Items appear in the menu in
        /// the order of the list below.
        /// </summary>
        void BuildComponents()
        {
            mCheckinMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.MenuCheckinItem));
            mCheckinMenuItem.InputGesture = PlasticAvalonia.Ui.GetPlasticShortcut.ForCheckin();
            mEventExceptionsCatcher.SetClickEvent(mCheckinMenuItem, Checkin_Click);

            mCheckoutMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.MenuCheckoutItem));
            mCheckoutMenuItem.InputGesture = PlasticAvalonia.Ui.GetPlasticShortcut.ForCheckout();
            mEventExceptionsCatcher.SetClickEvent(mCheckoutMenuItem, Checkout_Click);

            mLockAndCheckoutMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.MenuLockAndCheckoutItem));
            mEventExceptionsCatcher.SetClickEvent(mLockAndCheckoutMenuItem, LockAndCheckout_Click);

            mUndoCheckoutMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.MenuUndoCheckoutItem));
            mUndoCheckoutMenuItem.InputGesture = PlasticAvalonia.Ui.GetPlasticShortcut.ForUndo();
            mEventExceptionsCatcher.SetClickEvent(mUndoCheckoutMenuItem, UndoCheckout_Click);

            mUndoChangesMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.MenuUndoChangesItem));
            mEventExceptionsCatcher.SetClickEvent(mUndoChangesMenuItem, UndoChanges_Click);

            mUpdateMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.MenuUpdateWorkspaceItem));
            mEventExceptionsCatcher.SetClickEvent(mUpdateMenuItem, Update_Click);

            mMenu = MenuBuilder.BuildMenu(new System.Collections.Generic.List<Control>
            {
                mCheckinMenuItem,
                mCheckoutMenuItem,
                mLockAndCheckoutMenuItem,
                mUndoCheckoutMenuItem,
                mUndoChangesMenuItem,
                mUpdateMenuItem,

                new Separator(),

                mOpenMenu.BuildComponents()
            });
        }

        /// <summary>
        /// Created at field initialization, which runs before the constructor body, so it already
        /// exists when the constructor builds OpenMenu and calls BuildComponents.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();

        /// <summary>
        /// These are not readonly because BuildComponents assigns them rather than the constructor
        /// itself. They are still set only once, while the object is being built.
        /// </summary>
        ContextMenu mMenu;
        MenuItem mCheckinMenuItem;
        MenuItem mCheckoutMenuItem;
        MenuItem mLockAndCheckoutMenuItem;
        MenuItem mUndoCheckoutMenuItem;
        MenuItem mUndoChangesMenuItem;
        MenuItem mUpdateMenuItem;

        readonly OpenMenu mOpenMenu;
        readonly ISearchResultsMenuOperations mOperations;
        readonly ExternalToolsMenu mExternalToolsMenu;
    }
}
