/*
 * Builds the application's native menu bar, with File, Edit, View, Actions and Window menus, and
 * routes clicks and enabled state to a caller-supplied IMainMenuOperations. The constructor builds
 * the whole tree in one pass, and the flavor decides which views and actions appear. Each submenu
 * except Window registers an update-needed handler that recomputes IsEnabled for its items from
 * the item's Command or its CommandParameter, which is a MainMenuAction or a ViewType. The Window
 * menu is instead rebuilt on each update from the desktop lifetime's open windows, sorted by
 * title. Click handlers are recorded as they are attached so Dispose can detach them.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;

using AvaloniaEdit;
using AvaloniaEdit.Search;

using AppUiFramework;
using AppUiFramework.Exceptions;

using PlasticGui;

using PlasticAvalonia.Ui;

namespace PlasticAvalonia
{
    internal class MainMenu
    {
        /// <summary>
        /// Root menu assembled by BuildComponents, which runs inside the constructor, so callers
        /// see the complete tree from construction on.
        /// </summary>
        internal NativeMenu Menu { get { return mMenu; } }

        /// <summary>
        /// Contract pairing an enable query with the execution of a MainMenuAction; the menu code
        /// here talks to IMainMenuOperations instead.
        /// </summary>
        internal interface IMainMenuActions
        {
            bool CanPerformAction(MainMenuAction action);

            void PerformAction(MainMenuAction action);
        }

        /// <summary>
        /// Callback target of the menu: the IsEnabled overloads answer enablement during menu
        /// updates, and PerformAction and ShowView run when action items and view items are
        /// clicked.
        /// </summary>
        internal interface IMainMenuOperations
        {
            bool IsEnabled(MainMenuAction action);
            bool IsEnabled(ViewType viewType);

            void PerformAction(MainMenuAction action);

            void ShowView(ViewType viewType);
        }

        /// <summary>
        /// Builds every submenu and registers its handlers right away, so Menu is complete on
        /// return; Dispose detaches what this registers.
        /// </summary>
        internal MainMenu(
            IMainMenuOperations mainMenuOperations,
            PlasticFlavor flavor)
        {
            mMainMenuOperations = mainMenuOperations;

            BuildComponents(flavor);
        }

        /// <summary>
        /// Unsetting needs the same menu and delegate pair that was set, which is why the submenu
        /// fields and the recorded click pairs are kept.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetUpdateNeededEvent(
                mFileMenu,
                Menu_NeedsUpdate);
            mEventExceptionsCatcher.UnsetUpdateNeededEvent(
                mEditMenu,
                Menu_NeedsUpdate);
            mEventExceptionsCatcher.UnsetUpdateNeededEvent(
                mViewMenu,
                Menu_NeedsUpdate);
            mEventExceptionsCatcher.UnsetUpdateNeededEvent(
                mActionsMenu,
                Menu_NeedsUpdate);
            mEventExceptionsCatcher.UnsetUpdateNeededEvent(
                mWindowMenu,
                WindowMenu_NeedsUpdate);

            // mClickEventHandlers also holds the items created for the Window menu on each
            // refresh, so this loop covers those too.
            foreach (Tuple<NativeMenuItem, EventHandler> clickEventHandler
                in mClickEventHandlers)
            {
                mEventExceptionsCatcher.UnsetClickEvent(
                    clickEventHandler.Item1,
                    clickEventHandler.Item2);
            }
        }

        /// <summary>
        /// Attached only by CreateMenuItemForViewType, so CommandParameter is always a boxed
        /// ViewType and the unboxing cast below holds.
        /// </summary>
        void ViewMenuItem_Click(object sender, EventArgs e)
        {
            NativeMenuItem menuItem = sender as NativeMenuItem;

            if (menuItem == null)
                return;

            if (menuItem.CommandParameter == null)
                return;

            ViewType viewType = (ViewType)menuItem.CommandParameter;

            mMainMenuOperations.ShowView(viewType);
        }

        /// <summary>
        /// Attached by CreateMenuItemForAction, which CreateMenuItemForActionWithCommand also uses,
        /// so the parameter is a MainMenuAction; for example, clicking Refresh calls
        /// PerformAction(MainMenuAction.FileRefresh).
        /// </summary>
        void ActionsMenuItem_Click(object sender, EventArgs e)
        {
            NativeMenuItem menuItem = sender as NativeMenuItem;

            if (menuItem == null)
                return;

            if (menuItem.CommandParameter == null)
                return;

            MainMenuAction action =
                (MainMenuAction)menuItem.CommandParameter;

            mMainMenuOperations.PerformAction(action);
        }

        /// <summary>
        /// Window menu items carry their Window as CommandParameter, so a click brings that window
        /// to the front.
        /// </summary>
        void WindowMenuItem_Click(object sender, EventArgs e)
        {
            NativeMenuItem menuItem = sender as NativeMenuItem;

            if (menuItem == null)
                return;

            if (menuItem.CommandParameter == null)
                return;
            
            Window window = (Window)menuItem.CommandParameter;

            window.BringToFront();
        }

        /// <summary>
        /// Recomputes IsEnabled for every NativeMenuItem in the submenu that raised the event; any
        /// other NativeMenuItemBase in the list is skipped.
        /// </summary>
        void Menu_NeedsUpdate(object sender, EventArgs e)
        {
            // This local shares the field's name, so the loop works on whichever submenu raised
            // the event, not on the root menu.
            NativeMenu mMenu = sender as NativeMenu;

            if (mMenu == null)
                return;

            foreach (NativeMenuItemBase menuItem in mMenu.Items)
            {
                if (!(menuItem is NativeMenuItem))
                    continue;

                NativeMenuItem actionMenuItem = (NativeMenuItem)menuItem;

                actionMenuItem.IsEnabled = IsMenuItemEnabled(actionMenuItem);
            }
        }

        /// <summary>
        /// Rebuilds the Window menu from scratch on each update, so it reflects windows opened or
        /// closed since it was last shown.
        /// </summary>
        void WindowMenu_NeedsUpdate(object sender, EventArgs e)
        {
            NativeMenu windowMenu = sender as NativeMenu;

            if (windowMenu == null)
                return;

            // Clearing first keeps entries from earlier updates from piling up.
            windowMenu.Items.Clear();

            // Assumes a classic desktop lifetime; under any other lifetime the cast throws
            // InvalidCastException.
            IReadOnlyList<Window> windows = ((IClassicDesktopStyleApplicationLifetime)
                Avalonia.Application.Current.ApplicationLifetime).Windows;

            var menuItems = new List<NativeMenuItem>();

            foreach (var window in windows)
                menuItems.Add(CreateMenuItemForWindow(window));

            // Sorting by title makes the order independent of the order the windows were opened;
            // titles "Settings" and "Main" list "Main" first.
            SortMenuItems(menuItems);

            foreach (NativeMenuItem item in menuItems)
                windowMenu.Add(item);
        }

        static void SortMenuItems(List<NativeMenuItem> menuItems)
        {
            // String.CompareTo compares using the current culture.
            menuItems.Sort((menuItem1, menuItem2) =>
                menuItem1.Header.CompareTo(menuItem2.Header));
        }

        /// <summary>
        /// Items with neither a command nor a parameter, such as the Edit menu's Find submenu
        /// holder, stay enabled. Otherwise either source is enough: Copy is enabled when
        /// ApplicationCommands.Copy can execute, or when IsEnabled(MainMenuAction.EditCopy) returns
        /// true.
        /// </summary>
        bool IsMenuItemEnabled(NativeMenuItem menuItem)
        {
            if (menuItem.Command == null && menuItem.CommandParameter == null)
                return true;

            return this.CommandCanExecute(menuItem.Command)
                || this.CommandParameterIsEnabled(menuItem.CommandParameter);
        }

        /// <summary>
        /// The command is asked with a null parameter, whatever CommandParameter the item holds.
        /// </summary>
        bool CommandCanExecute(System.Windows.Input.ICommand command)
        {
            return command != null && command.CanExecute(null);
        }

        /// <summary>
        /// Dispatches on the boxed parameter type: MainMenuAction and ViewType go to the matching
        /// IsEnabled overload, and any other type counts as disabled.
        /// </summary>
        bool CommandParameterIsEnabled(object commandParameter)
        {
            if (commandParameter == null)
                return false;

            if (commandParameter is MainMenuAction)
                return mMainMenuOperations.IsEnabled((MainMenuAction)commandParameter);

            if (commandParameter is ViewType)
                return mMainMenuOperations.IsEnabled((ViewType)commandParameter);

            return false;
        }

        /// <summary>
        /// Adds the top-level menus in display order: File, Edit, View, Actions, Window; each
        /// builder also stores its submenu in a field for Dispose.
        /// </summary>
        void BuildComponents(PlasticFlavor flavor)
        {
            mMenu = new NativeMenu();

            mMenu.Add(BuildFileMenu());

            mMenu.Add(BuildEditMenu());

            mMenu.Add(BuildViewMenu(flavor));

            mMenu.Add(BuildActionsMenu(flavor));

            mMenu.Add(BuildWindowMenu());
        }

        /// <summary>
        /// Undo and Redo depend on their commands alone. Cut, Copy, Paste, Delete and Select All
        /// combine a command with a MainMenuAction, so either path can enable them.
        /// </summary>
        NativeMenuItem BuildEditMenu()
        {
            mEditMenu = new NativeMenu();

            mEventExceptionsCatcher.SetUpdateNeededEvent(
                mEditMenu,
                Menu_NeedsUpdate);

            mEditMenu.Add(CreateMenuItemForCommand(
                PlasticLocalization.GetString(PlasticLocalization.Name.MenuEditUndo),
                MainMenuAction.EditUndo,
                ApplicationCommands.Undo));

            mEditMenu.Add(CreateMenuItemForCommand(
                PlasticLocalization.GetString(PlasticLocalization.Name.MenuEditRedo),
                MainMenuAction.EditRedo,
                ApplicationCommands.Redo));

            mEditMenu.Add(new NativeMenuItemSeparator());

            mEditMenu.Add(BuildFindMenu());

            mEditMenu.Add(new NativeMenuItemSeparator());

            mEditMenu.Add(CreateMenuItemForActionWithCommand(
                PlasticLocalization.GetString(PlasticLocalization.Name.MenuEditCut),
                MainMenuAction.EditCut,
                ApplicationCommands.Cut));

            mEditMenu.Add(CreateMenuItemForActionWithCommand(
                PlasticLocalization.GetString(PlasticLocalization.Name.MenuEditCopy),
                MainMenuAction.EditCopy,
                ApplicationCommands.Copy));

            mEditMenu.Add(CreateMenuItemForActionWithCommand(
                PlasticLocalization.GetString(PlasticLocalization.Name.MenuEditPaste),
                MainMenuAction.EditPaste,
                ApplicationCommands.Paste));

            mEditMenu.Add(CreateMenuItemForActionWithCommand(
                PlasticLocalization.GetString(PlasticLocalization.Name.MenuEditDelete),
                MainMenuAction.EditDelete,
                EditingCommands.Delete));

            mEditMenu.Add(CreateMenuItemForActionWithCommand(
                PlasticLocalization.GetString(PlasticLocalization.Name.MenuEditSelectAll),
                MainMenuAction.EditSelectAll,
                ApplicationCommands.SelectAll));

            NativeMenuItem editMenu = new NativeMenuItem();

            editMenu.Header = PlasticLocalization.GetString(PlasticLocalization.Name.MenuEdit);

            editMenu.Menu = mEditMenu;
            
            return editMenu;
        }

        /// <summary>
        /// Find, Find Next and Find Previous are driven only by their commands, and the two search
        /// entries only by actions. mFindMenu needs its own update handler because Menu_NeedsUpdate
        /// walks only the items of the menu that raised the event.
        /// </summary>
        NativeMenuItem BuildFindMenu()
        {
            mFindMenu = new NativeMenu();

            mEventExceptionsCatcher.SetUpdateNeededEvent(
                mFindMenu,
                Menu_NeedsUpdate);

            mFindMenu.Add(CreateMenuItemForCommand(
                PlasticLocalization.GetString(PlasticLocalization.Name.MenuFind),
                MainMenuAction.FindFind,
                ApplicationCommands.Find));

            mFindMenu.Add(CreateMenuItemForCommand(
                PlasticLocalization.GetString(PlasticLocalization.Name.MenuFindNext),
                MainMenuAction.FindNext,
                SearchCommands.FindNext));

            mFindMenu.Add(CreateMenuItemForCommand(
                PlasticLocalization.GetString(PlasticLocalization.Name.MenuFindPrevious),
                MainMenuAction.FindPrevious,
                SearchCommands.FindPrevious));

            mFindMenu.Add(CreateMenuItemForAction(
                PlasticLocalization.GetString(PlasticLocalization.Name.MenuFindSeparator),
                MainMenuAction.FindSearchInChanges));

            mFindMenu.Add(CreateMenuItemForAction(
                PlasticLocalization.GetString(PlasticLocalization.Name.MenuFindSearchInChildrenOfSelecteditems),
                MainMenuAction.FindSearchInSelectedItemsChildren));

            NativeMenuItem findMenu = new NativeMenuItem();

            findMenu.Header = PlasticLocalization.GetString(PlasticLocalization.Name.MenuFindWithEllipsis);

            findMenu.Menu = mFindMenu;

            return findMenu;
        }

        /// <summary>
        /// The view entries come from GetViewTypes, so the flavor controls which views appear and
        /// in what order; the zoom items and the theme action follow.
        /// </summary>
        NativeMenuItem BuildViewMenu(PlasticFlavor flavor)
        {
            List<ViewType> availableView = GetViewTypes(flavor);

            mViewMenu = new NativeMenu();

            mEventExceptionsCatcher.SetUpdateNeededEvent(
                mViewMenu,
                Menu_NeedsUpdate);

            foreach (ViewType viewType in availableView)
            {
                mViewMenu.Add(CreateMenuItemForViewType(viewType, flavor));
            }

            mViewMenu.Add(new NativeMenuItemSeparator());

            mViewMenu.Add(new NativeMenuItemSeparator());

            // Zoom

            mZoomResetMenuItem = BuildZoomResetMenu();

            mZoomInMenuItem = BuildZoomInMenu();

            mZoomOutMenuItem = BuildZoomOutMenu();

            // Zoom items carry ZoomHandler commands and no CommandParameter, so Menu_NeedsUpdate
            // enables them through CanExecute(null) alone.
            mViewMenu.Add(mZoomResetMenuItem);

            mViewMenu.Add(mZoomInMenuItem);

            mViewMenu.Add(mZoomOutMenuItem);

            mViewMenu.Add(new NativeMenuItemSeparator());

            mViewMenu.Add(CreateMenuItemForAction(
                PlasticLocalization.GetString(PlasticLocalization.Name.MainMenuViewTheme),
                MainMenuAction.ViewTheme));

            NativeMenuItem ViewMenu = new NativeMenuItem();

            ViewMenu.Header = PlasticLocalization.GetString(PlasticLocalization.Name.MenuView);

            ViewMenu.Menu = mViewMenu;

            return ViewMenu;
        }

        /// <summary>
        /// The three zoom builders differ only in localized text, gesture and ZoomHandler command;
        /// none registers a click handler, so execution relies on the item's Command.
        /// </summary>
        NativeMenuItem BuildZoomOutMenu()
        {
            NativeMenuItem item = new NativeMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.ZoomOut));

            item.Gesture = GetPlasticShortcut.ForZoomOut;

            item.Command = ZoomHandler.ZoomOutCommand;

            return item;
        }

        NativeMenuItem BuildZoomInMenu()
        {
            NativeMenuItem item = new NativeMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.ZoomIn));

            item.Gesture = GetPlasticShortcut.ForZoomIn;

            item.Command = ZoomHandler.ZoomInCommand;

            return item;
        }

        NativeMenuItem BuildZoomResetMenu()
        {
            NativeMenuItem item = new NativeMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.ZoomReset));

            item.Gesture = GetPlasticShortcut.ForZoomReset;

            item.Command = ZoomHandler.ZoomResetCommand;

            return item;
        }

        /// <summary>
        /// Checkin, undo checkout, incoming changes, hide pending changes and switch are added only
        /// for the Plastic flavor; Explore and Sign appear in every flavor.
        /// </summary>
        NativeMenuItem BuildActionsMenu(PlasticFlavor flavor)
        {
            mActionsMenu = new NativeMenu();

            mEventExceptionsCatcher.SetUpdateNeededEvent(
                mActionsMenu,
                Menu_NeedsUpdate);

            if (flavor.IsPlastic())
            {
                mActionsMenu.Add(CreateMenuItemForAction(
                    PlasticLocalization.GetString(PlasticLocalization.Name.CheckinButton),
                    MainMenuAction.ActionCheckin));

                mActionsMenu.Add(CreateMenuItemForAction(
                    PlasticLocalization.GetString(PlasticLocalization.Name.UndoCheckoutButton),
                    MainMenuAction.ActionUndoCheckout));

                mActionsMenu.Add(new NativeMenuItemSeparator());

                mActionsMenu.Add(CreateMenuItemForAction(
                    PlasticLocalization.GetString(PlasticLocalization.Name.MenuItemActionsMergeIncomingChanges),
                    MainMenuAction.ActionUpdate));

                mActionsMenu.Add(CreateMenuItemForAction(
                    PlasticLocalization.GetString(PlasticLocalization.Name.MenuPendingChangesShelveHidePending),
                    MainMenuAction.ActionHidePendingChanges));

                mActionsMenu.Add(new NativeMenuItemSeparator());

                mActionsMenu.Add(CreateMenuItemForAction(
                    PlasticLocalization.GetString(PlasticLocalization.Name.MenuActionsBranchesSwitch),
                    MainMenuAction.ActionSwitch));

                mActionsMenu.Add(new NativeMenuItemSeparator());
            }

            mActionsMenu.Add(CreateMenuItemForAction(
                PlasticLocalization.GetString(PlasticLocalization.Name.BranchExplorerToolbarExplore),
                MainMenuAction.ActionExplore));

            mActionsMenu.Add(new NativeMenuItemSeparator());

            mActionsMenu.Add(CreateMenuItemForAction(
                PlasticLocalization.GetString(PlasticLocalization.Name.MenuItemActionsSign),
                MainMenuAction.ActionSign));

            NativeMenuItem actionsMenu = new NativeMenuItem();

            actionsMenu.Header = PlasticLocalization.GetString(PlasticLocalization.Name.MenuActions);

            actionsMenu.Menu = mActionsMenu;

            return actionsMenu;
        }

        /// <summary>
        /// Every File entry is a plain action, forwarded to PerformAction on click and enabled
        /// through IsEnabled(MainMenuAction).
        /// </summary>
        NativeMenuItem BuildFileMenu()
        {
            mFileMenu = new NativeMenu();

            mEventExceptionsCatcher.SetUpdateNeededEvent(
                mFileMenu,
                Menu_NeedsUpdate);

            mFileMenu.Add(CreateMenuItemForAction(
                PlasticLocalization.GetString(PlasticLocalization.Name.MenuFileSettings),
                MainMenuAction.FileSettings));

            mFileMenu.Add(CreateMenuItemForAction(
                PlasticLocalization.GetString(PlasticLocalization.Name.MenuFileRefresh),
                MainMenuAction.FileRefresh));

            mFileMenu.Add(new NativeMenuItemSeparator());

            mFileMenu.Add(CreateMenuItemForAction(
                PlasticLocalization.GetString(PlasticLocalization.Name.MenuFileCreateAReport),
                MainMenuAction.FileCreateIssue));

            mFileMenu.Add(new NativeMenuItemSeparator());

            mFileMenu.Add(CreateMenuItemForAction(
                PlasticLocalization.GetString(PlasticLocalization.Name.MenuFileExit),
                MainMenuAction.FileExit));

            NativeMenuItem fileMenu = new NativeMenuItem();

            fileMenu.Header = PlasticLocalization.GetString(PlasticLocalization.Name.MenuFile);

            fileMenu.Menu = mFileMenu;
            
            return fileMenu;
        }

        /// <summary>
        /// Starts empty; WindowMenu_NeedsUpdate fills it, so no window entries exist until the
        /// first update request.
        /// </summary>
        NativeMenuItem BuildWindowMenu()
        {
            mWindowMenu = new NativeMenu();

            mEventExceptionsCatcher.SetUpdateNeededEvent(
                mWindowMenu, WindowMenu_NeedsUpdate);
            
            NativeMenuItem windowMenu = new NativeMenuItem();

            windowMenu.Header = PlasticLocalization.GetString(PlasticLocalization.Name.MenuWindow);

            windowMenu.Menu = mWindowMenu;

            return windowMenu;
        }

        /// <summary>
        /// The header is the sidebar button text for the view, and the gesture is looked up with
        /// both the view and the flavor.
        /// </summary>
        NativeMenuItem CreateMenuItemForViewType(ViewType viewType, PlasticFlavor flavor)
        {
            NativeMenuItem menuItem = new NativeMenuItem();

            menuItem.Header =
                PlasticGui.WorkspaceWindow.GetSidebarButtonText.ForView(viewType);
            menuItem.CommandParameter = viewType;
            menuItem.Gesture =
                GetPlasticShortcut.ForShowView(viewType, flavor);

            mEventExceptionsCatcher.SetClickEvent(
                menuItem,
                ViewMenuItem_Click);

            // Recorded so Dispose can unset this exact delegate on this item.
            mClickEventHandlers.Add(Tuple.Create(
                    menuItem, (EventHandler)ViewMenuItem_Click));

            return menuItem;
        }

        /// <summary>
        /// The action plays three roles: CommandParameter for enablement, value passed to
        /// PerformAction on click, and key for the shortcut lookup.
        /// </summary>
        NativeMenuItem CreateMenuItemForAction(
            string header,
            MainMenuAction action)
        {
            NativeMenuItem menuItem = new NativeMenuItem();

            menuItem.Header = header;
            menuItem.CommandParameter = action;

            menuItem.Gesture =
                GetPlasticShortcut.ForMainMenuAction(action);

            mEventExceptionsCatcher.SetClickEvent(
                menuItem,
                ActionsMenuItem_Click);

            mClickEventHandlers.Add(Tuple.Create(
                menuItem, (EventHandler)ActionsMenuItem_Click));

            return menuItem;
        }

        /// <summary>
        /// No CommandParameter and no click handler: the action is used only to find the shortcut,
        /// while enablement and execution come from the command.
        /// </summary>
        NativeMenuItem CreateMenuItemForCommand(
            string header,
            MainMenuAction action,
            System.Windows.Input.ICommand command)
        {
            NativeMenuItem menuItem = new NativeMenuItem();

            menuItem.Header = header;

            menuItem.Command = command;

            menuItem.Gesture =
                GetPlasticShortcut.ForMainMenuAction(action);

            return menuItem;
        }

        /// <summary>
        /// Command is set after the action setup, so the item has both a parameter and a command,
        /// and IsMenuItemEnabled ORs the two sources.
        /// </summary>
        NativeMenuItem CreateMenuItemForActionWithCommand(
            string header, 
            MainMenuAction action, 
            System.Windows.Input.ICommand command)
        {
            NativeMenuItem menuItem = CreateMenuItemForAction(
                header, 
                action);
            
            menuItem.Command = command;

            return menuItem;
        }

        /// <summary>
        /// Called on every Window menu refresh, and each call appends a new pair to
        /// mClickEventHandlers.
        /// </summary>
        NativeMenuItem CreateMenuItemForWindow(Window window)
        {
            NativeMenuItem menuItem = new NativeMenuItem();

            menuItem.Header = window.Title;

            menuItem.CommandParameter = window;

            mEventExceptionsCatcher.SetClickEvent(
                menuItem,
                WindowMenuItem_Click);

            mClickEventHandlers.Add(Tuple.Create(
                menuItem, (EventHandler)WindowMenuItem_Click));

            return menuItem;
        }

        /// <summary>
        /// The Plastic flavor yields eleven views and any other flavor six, starting with Diffs;
        /// list order becomes menu order.
        /// </summary>
        static List<ViewType> GetViewTypes(PlasticFlavor flavor)
        {
            if (flavor.IsPlastic())
            {
                List<ViewType> result = new List<ViewType>();

                result.Add(ViewType.PendingChangesView);
                result.Add(ViewType.IncomingChangesView);
                result.Add(ViewType.BranchExplorerView);
                result.Add(ViewType.HistoryView);
                result.Add(ViewType.LaunchTool);
                result.Add(ViewType.BranchesView);
                result.Add(ViewType.ChangesetsView);
                result.Add(ViewType.ShelvesView);
                result.Add(ViewType.Locks);
                result.Add(ViewType.LinksView);
                result.Add(ViewType.WorkspaceExplorerView);
                return result;
            }

            return new List<ViewType>(){
                ViewType.Diffs,
                ViewType.CollabPendingChangesView,
                ViewType.CollabIncomingChangesView,
                ViewType.HistoryView,
                ViewType.LinksView,
                ViewType.WorkspaceExplorerView };
        }

        NativeMenu mMenu;

        /// <summary>
        /// Submenus are kept so Dispose can detach the update handlers registered on them.
        /// </summary>
        NativeMenu mFileMenu;
        NativeMenu mEditMenu;
        NativeMenu mFindMenu;
        NativeMenu mViewMenu;
        NativeMenu mActionsMenu;
        NativeMenu mWindowMenu;

        NativeMenuItem mZoomResetMenuItem;
        NativeMenuItem mZoomInMenuItem;
        NativeMenuItem mZoomOutMenuItem;

        /// <summary>
        /// Receives clicks and enablement queries; set once in the constructor.
        /// </summary>
        readonly IMainMenuOperations mMainMenuOperations;

        /// <summary>
        /// Each click handler registered through mEventExceptionsCatcher, paired with its item, so
        /// Dispose can unset them all.
        /// </summary>
        readonly List<Tuple<NativeMenuItem, EventHandler>>
            mClickEventHandlers = new List<Tuple<NativeMenuItem, EventHandler>>();

        /// <summary>
        /// All event wiring in this class goes through this one instance, so each set call has its
        /// unset counterpart on the same object.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();
    }
}
