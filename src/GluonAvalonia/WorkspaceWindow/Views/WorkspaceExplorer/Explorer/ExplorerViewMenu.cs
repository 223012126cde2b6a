/*
 * Builds the explorer view's right-click menu once, then before each popup or shortcut it enables
 * or disables every entry to suit the current selection. Clicks go through an
 * EventExceptionsCatcher to handlers that forward each action to IExplorerViewMenuOperations. The
 * "Open", "External tools" and ignore-filter parts come from helper builders that this class owns
 * and disposes. Two flags, private items hidden and private item sizes excluded, are seeded by the
 * caller, kept in step with their check items and read back through properties. The expected order
 * is: construct, then Popup or ProcessKeyEvent any number of times, then Dispose.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;

using static AppUiFramework.DataGrid.ProcessDataGridEvent;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;
using PlasticAvalonia.WorkspaceWindow.Views;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.ExternalTools;
using PlasticGui.WorkspaceWindow.Open;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using PlasticGui.WorkspaceWindow.Items;
using PlasticAvalonia.Ui;

namespace GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    /// <summary>
    /// Context menu for the explorer view, exposed to callers through IPlasticContextMenu.Popup,
    /// ProcessKeyEvent and the Menu property.
    /// </summary>
    internal class ExplorerViewMenu : IPlasticContextMenu
    {
        /// <summary>
        /// Current "hide private items" state. It starts as the constructor argument and changes
        /// only in HidePrivate_Click.
        /// </summary>
        internal bool ArePrivateHidden { get { return mbArePrivateHidden; } }
        /// <summary>
        /// Current "exclude private item sizes" state. It starts as the constructor argument and
        /// changes only in ExcludePrivateSizes_Click.
        /// </summary>
        internal bool ExcludePrivateItemsSize { get { return mbArePrivateItemsSizesExcluded; } }

        /// <summary>
        /// The built menu. It is created in BuildComponents, so it is set once the constructor
        /// returns.
        /// </summary>
        internal Avalonia.Controls.ContextMenu Menu { get { return mMenu; } }

        /// <summary>
        /// The order of the steps matters. The two flags must be stored before BuildComponents,
        /// because BuildOptionsSubMenu reads them for the initial check marks. mFilterMenuBuilder
        /// and mOpenMenu must exist before it too, because BuildComponents asks them for their
        /// submenus.
        /// </summary>
        internal ExplorerViewMenu(
            IExplorerViewMenuOperations explorerViewOperations,
            IFilesFilterPatternsMenuOperations filterMenuOperations,
            IExternalToolsMenuOperations externalToolsMenuOperations,
            IOpenMenuOperations openMenuOperations,
            GuiHelpEvents guiHelpEvents,
            bool bArePrivateHidden,
            bool bArePrivateItemsSizesExcluded)
        {
            // The operations object is kept for the menu's whole life. UpdateMenuItems queries it
            // for the selection, and every click handler calls into it.
            mExplorerViewOperations = explorerViewOperations;
            mGuiHelpEvents = guiHelpEvents;
            mbArePrivateHidden = bArePrivateHidden;
            mbArePrivateItemsSizesExcluded = bArePrivateItemsSizesExcluded;
            mFilterMenuBuilder = new FilesFilterPatternsMenuBuilder(filterMenuOperations);

            // The external tools menu is built from the global configuration singleton. It is not
            // added to the menu list here; UpdateMenuItems hands it to mOpenMenu on each refresh.
            mExternalToolsMenu = new ExternalToolsMenu(
                Codice.Client.BaseCommands.Config.GlobalConfig.Instance,
                externalToolsMenuOperations);
            // mEventExceptionsCatcher is already set at this point because field initializers run
            // before the constructor body, so OpenMenu shares the same catcher as this class's own
            // items.
            mOpenMenu = new OpenMenu(openMenuOperations, mEventExceptionsCatcher);

            // BuildComponents creates every menu item and hooks its click handler. Until it runs,
            // mMenu and all the item fields are null.
            BuildComponents();
        }

        /// <summary>
        /// Refreshes which entries are enabled for the current selection before showing the menu,
        /// so a popup never shows the states left from the previous selection.
        /// </summary>
        void IPlasticContextMenu.Popup(Control control, Avalonia.Point position)
        {
            UpdateMenuItems();

            // A 1×1 rectangle at the given point anchors the menu at that position relative to the
            // control, rather than to the control's bounds.
            mMenu.PlacementRect = new Avalonia.Rect(position, new Avalonia.Size(1, 1));
            mMenu.Open(control);
        }

        /// <summary>
        /// Returns false, with no refresh, when no item of this menu has a shortcut matching the
        /// key event, so the caller can handle the key some other way. Otherwise it returns true
        /// after dispatching, whatever the dispatch then does.
        /// </summary>
        internal bool ProcessKeyEvent(KeyEventArgs keyEvent)
        {
            if (!ProcessMenuShortcut.IsShortcutAvailableForKeyEvent(mMenu, keyEvent))
                return false;

            // Enabled states are only refreshed on popup or here. Without this call a shortcut
            // would be judged against the selection from the last time the menu was shown.
            UpdateMenuItems();

            ProcessMenuShortcut.ForKeyEvent(mMenu, keyEvent);
            return true;
        }

        /// <summary>
        /// Unhooks the 20 click handlers hooked in BuildComponents, BuildNewSubMenu and
        /// BuildOptionsSubMenu, then disposes the three helper menus. Any item given a handler in
        /// those builders needs a matching UnsetClickEvent here. The New and Options parent items
        /// have no handler and are not listed.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mAddMenuItem, Add_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mAddRecursiveMenuItem, AddRecursive_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDiffWithPreviousMenuItem, DiffWithPrevious_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCheckinMenuItem, Checkin_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCheckoutMenuItem, Checkout_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCheckoutRecursiveMenuItem, CheckoutRecursive_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mLockAndCheckoutMenuItem, LockAndCheckout_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mUndoCheckoutMenuItem, UndoCheckout_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mUndoChangesMenuItem, UndoChanges_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mUpdateMenuItem, Update_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCopyFilePathMenuItem, CopyFilePath_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCopyRelativeFilePathMenuItem, CopyRelativeFilePath_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCutMenuItem, Cut_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mPasteMenuItem, Paste_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mRenameMenuItem, Rename_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDeleteMenuItem, Delete_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mNewFileMenuItem, NewFile_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mNewDirectoryMenuItem, NewDirectory_Click);
            // The check items are hooked and unhooked through their inner MenuItem, the same
            // control that SetClickEvent received.
            mEventExceptionsCatcher.UnsetClickEvent(mHidePrivateMenuItem.MenuItem, HidePrivate_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mExcludePrivateSizesMenuItem.MenuItem, ExcludePrivateSizes_Click);

            mFilterMenuBuilder.Dispose();
            mOpenMenu.Dispose();
            mExternalToolsMenu.Dispose();
        }

        /// <summary>
        /// Asks the operations object for a summary of the selected paths and turns it into a flags
        /// value of the allowed operations. Each item is then enabled when its flag bit is set. For
        /// example, flags of Checkin | Checkout enable only those two items; New and Options stay
        /// disabled because none of their children are enabled. The same summary also drives the
        /// Open submenu and the ignore-filter submenu.
        /// </summary>
        void UpdateMenuItems()
        {
            SelectedPathsGroupInfo groupInfo = mExplorerViewOperations.GetSelectedPathsGroupInfo();

            ExplorerViewMenuOperations viewMenuOperations = ExplorerViewMenuUpdater.GetAvailableMenuOperations(groupInfo);

            // The Open submenu computes its own allowed operations from the same group info and
            // refreshes its items, including the external tools entries.
            OpenMenuOperations openMenuOperations = GetOpenMenuOperations.ForExplorerView(groupInfo);
            mOpenMenu.UpdateMenuItems(openMenuOperations, mExternalToolsMenu);

            mAddMenuItem.IsEnabled = ((viewMenuOperations & ExplorerViewMenuOperations.Add) != 0);
            mAddRecursiveMenuItem.IsEnabled = ((viewMenuOperations & ExplorerViewMenuOperations.AddRecursive) != 0);
            mCheckinMenuItem.IsEnabled = ((viewMenuOperations & ExplorerViewMenuOperations.Checkin) != 0);
            mCheckoutMenuItem.IsEnabled = ((viewMenuOperations & ExplorerViewMenuOperations.Checkout) != 0);
            mLockAndCheckoutMenuItem.IsEnabled = ((viewMenuOperations & ExplorerViewMenuOperations.LockAndCheckout) != 0);
            mCheckoutRecursiveMenuItem.IsEnabled = ((viewMenuOperations & ExplorerViewMenuOperations.CheckoutRecursive) != 0);
            mUndoCheckoutMenuItem.IsEnabled = ((viewMenuOperations & ExplorerViewMenuOperations.UndoCheckout) != 0);
            mUndoChangesMenuItem.IsEnabled = ((viewMenuOperations & ExplorerViewMenuOperations.UndoChanges) != 0);
            mUpdateMenuItem.IsEnabled = ((viewMenuOperations & ExplorerViewMenuOperations.Update) != 0);
            mDiffWithPreviousMenuItem.IsEnabled = ((viewMenuOperations & ExplorerViewMenuOperations.DiffWithPrevious) != 0);
            mCopyFilePathMenuItem.IsEnabled = ((viewMenuOperations & ExplorerViewMenuOperations.CopyFilePath) != 0);
            // Both copy path items test the CopyFilePath flag, so they are always enabled or
            // disabled together.
            mCopyRelativeFilePathMenuItem.IsEnabled = ((viewMenuOperations & ExplorerViewMenuOperations.CopyFilePath) != 0);
            mCutMenuItem.IsEnabled = ((viewMenuOperations & ExplorerViewMenuOperations.Cut) != 0);
            mPasteMenuItem.IsEnabled = ((viewMenuOperations & ExplorerViewMenuOperations.Paste) != 0);
            mRenameMenuItem.IsEnabled = ((viewMenuOperations & ExplorerViewMenuOperations.Rename) != 0);
            mDeleteMenuItem.IsEnabled = ((viewMenuOperations & ExplorerViewMenuOperations.Delete) != 0);
            mNewFileMenuItem.IsEnabled = ((viewMenuOperations & ExplorerViewMenuOperations.NewFile) != 0);
            mNewDirectoryMenuItem.IsEnabled = ((viewMenuOperations & ExplorerViewMenuOperations.NewDirectory) != 0);

            // A parent submenu is enabled only while at least one of its children is, so the user
            // never opens a New submenu with nothing clickable in it.
            mNewMenuItem.IsEnabled = mNewFileMenuItem.IsEnabled || mNewDirectoryMenuItem.IsEnabled;

            mHidePrivateMenuItem.MenuItem.IsEnabled = ((viewMenuOperations & ExplorerViewMenuOperations.HidePrivate) != 0);
            mExcludePrivateSizesMenuItem.MenuItem.IsEnabled = ((viewMenuOperations & ExplorerViewMenuOperations.ExcludePrivateSizes) != 0);

            // The Options parent follows the same rule, using the inner MenuItem of each check
            // item.
            mOptionsSubMenuItem.IsEnabled = mHidePrivateMenuItem.MenuItem.IsEnabled || mExcludePrivateSizesMenuItem.MenuItem.IsEnabled;

            // The ignore-filter submenu gets its own applicable actions from FilterMenuUpdater,
            // separately from the flags above.
            mFilterMenuBuilder.SetApplicableMenuItems(FilterMenuUpdater.GetMenuActions(groupInfo));
        }

        /// <summary>
        /// The plain action handlers only forward to the matching operation. Whether an action is
        /// allowed was decided when UpdateMenuItems last enabled the item.
        /// </summary>
        void Add_Click(object sender, System.EventArgs e)
        {
            mExplorerViewOperations.Add();
        }

        void AddRecursive_Click(object sender, System.EventArgs e)
        {
            mExplorerViewOperations.AddRecursive();
        }

        void DiffWithPrevious_Click(object sender, System.EventArgs e)
        {
            mExplorerViewOperations.DiffWithPrevious();
        }

        void Checkin_Click(object sender, System.EventArgs e)
        {
            mExplorerViewOperations.Checkin();
        }

        void Checkout_Click(object sender, System.EventArgs e)
        {
            // Checkout is the only handler that also records a help GUI event, keyed
            // "explorer-checkout" and stamped with local time, before running the operation.
            mGuiHelpEvents.AddGuiEvent("explorer-checkout", System.DateTime.Now);
            mExplorerViewOperations.Checkout();
        }

        void LockAndCheckout_Click(object sender, System.EventArgs e)
        {
            mExplorerViewOperations.LockAndCheckout();
        }

        void CheckoutRecursive_Click(object sender, System.EventArgs e)
        {
            mExplorerViewOperations.CheckoutRecursive();
        }

        void UndoCheckout_Click(object sender, System.EventArgs e)
        {
            mExplorerViewOperations.UndoCheckout();
        }

        void UndoChanges_Click(object sender, System.EventArgs e)
        {
            mExplorerViewOperations.UndoChanges();
        }

        void Update_Click(object sender, System.EventArgs e)
        {
            mExplorerViewOperations.Update();
        }

        void Rename_Click(object sender, System.EventArgs e)
        {
            mExplorerViewOperations.Rename();
        }

        /// <summary>
        /// The boolean picks the path form: false copies the full path, and
        /// CopyRelativeFilePath_Click passes true for the relative one.
        /// </summary>
        void CopyFilePath_Click(object sender, System.EventArgs e)
        {
            mExplorerViewOperations.CopyFilePath(false);
        }

        void CopyRelativeFilePath_Click(object sender, System.EventArgs e)
        {
            mExplorerViewOperations.CopyFilePath(true);
        }

        void Cut_Click(object sender, System.EventArgs e)
        {
            mExplorerViewOperations.Cut();
        }

        void Paste_Click(object sender, System.EventArgs e)
        {
            mExplorerViewOperations.Paste();
        }

        void Delete_Click(object sender, System.EventArgs e)
        {
            mExplorerViewOperations.Delete();
        }

        void NewFile_Click(object sender, System.EventArgs e)
        {
            mExplorerViewOperations.NewFile();
        }

        void NewDirectory_Click(object sender, System.EventArgs e)
        {
            mExplorerViewOperations.NewDirectory();
        }

        /// <summary>
        /// Toggles the hide-private state. The field, the check mark and the view are updated in
        /// that order, so ArePrivateHidden already shows the new state while ShowPrivateItems or
        /// HidePrivateItems runs. The enabled state is not checked here; UpdateMenuItems controls
        /// whether the item can be clicked at all.
        /// </summary>
        void HidePrivate_Click(object sender, System.EventArgs e)
        {
            if (mbArePrivateHidden)
            {
                mbArePrivateHidden = false;
                mHidePrivateMenuItem.IsChecked = false;
                mExplorerViewOperations.ShowPrivateItems();
            }
            else
            {
                mbArePrivateHidden = true;
                mHidePrivateMenuItem.IsChecked = true;
                mExplorerViewOperations.HidePrivateItems();
            }
        }

        /// <summary>
        /// Same toggle pattern for private item sizes. The field and check mark change before
        /// IncludePrivateItemsSize or ExcludePrivateItemsSize is called, so ExcludePrivateItemsSize
        /// on this class already returns the new value during that call.
        /// </summary>
        void ExcludePrivateSizes_Click(object sender, System.EventArgs e)
        {
            if (mbArePrivateItemsSizesExcluded)
            {
                mbArePrivateItemsSizesExcluded = false;
                mExcludePrivateSizesMenuItem.IsChecked = false;
                mExplorerViewOperations.IncludePrivateItemsSize();
            }
            else
            {
                mbArePrivateItemsSizesExcluded = true;
                mExcludePrivateSizesMenuItem.IsChecked = true;
                mExplorerViewOperations.ExcludePrivateItemsSize();
            }
        }

        /// <summary>
        /// Each item gets its localized label, an input gesture where one is defined, and a click
        /// handler through the exceptions catcher. Lock and checkout, recursive checkout, undo
        /// changes, update and both copy path items have no gesture. The order in menuItems is the
        /// order on screen, with separators splitting it into groups.
        /// </summary>
        void BuildComponents()
        {
            mAddMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.AddActionMenu));
            mAddMenuItem.InputGesture = GetPlasticShortcut.ForAdd();
            mEventExceptionsCatcher.SetClickEvent(mAddMenuItem, Add_Click);

            mAddRecursiveMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.AddRecursiveActionMenu));
            mAddRecursiveMenuItem.InputGesture = GetPlasticShortcut.ForAddRecursive();
            mEventExceptionsCatcher.SetClickEvent(mAddRecursiveMenuItem, AddRecursive_Click);

            mCheckinMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.CheckinActionMenu));
            mCheckinMenuItem.InputGesture = GetPlasticShortcut.ForCheckin();
            mEventExceptionsCatcher.SetClickEvent(mCheckinMenuItem, Checkin_Click);
            mCheckoutMenuItem = MenuBuilder.BuildMenuItem(
                                           PlasticLocalization.GetString(
                                                PlasticLocalization.Name.CheckoutActionMenu));
            mCheckoutMenuItem.InputGesture = GetPlasticShortcut.ForCheckout();
            mEventExceptionsCatcher.SetClickEvent(mCheckoutMenuItem, Checkout_Click);

            mLockAndCheckoutMenuItem = MenuBuilder.BuildMenuItem(
                                           PlasticLocalization.GetString(
                                                PlasticLocalization.Name.LockAndCheckoutActionMenu));
            mEventExceptionsCatcher.SetClickEvent(mLockAndCheckoutMenuItem, LockAndCheckout_Click);

            mCheckoutRecursiveMenuItem = MenuBuilder.BuildMenuItem(
                                           PlasticLocalization.GetString(
                                                PlasticLocalization.Name.CheckoutRecursiveActionMenu));
            mEventExceptionsCatcher.SetClickEvent(mCheckoutRecursiveMenuItem, CheckoutRecursive_Click);

            mUndoCheckoutMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.UndoCheckoutActionMenu));
            mUndoCheckoutMenuItem.InputGesture = GetPlasticShortcut.ForUndo();
            mEventExceptionsCatcher.SetClickEvent(mUndoCheckoutMenuItem, UndoCheckout_Click);

            mUndoChangesMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.UndoChangesActionMenu));
            mEventExceptionsCatcher.SetClickEvent(mUndoChangesMenuItem, UndoChanges_Click);

            mUpdateMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.UpdateActionMenu));
            mEventExceptionsCatcher.SetClickEvent(mUpdateMenuItem, Update_Click);

            mDiffWithPreviousMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.DiffWithPreviousActionMenu));
            mDiffWithPreviousMenuItem.InputGesture = GetPlasticShortcut.ForDiff();
            mEventExceptionsCatcher.SetClickEvent(mDiffWithPreviousMenuItem, DiffWithPrevious_Click);

            mRenameMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.RenameActionMenu));
            mRenameMenuItem.InputGesture = GetPlasticShortcut.ForRename();
            mEventExceptionsCatcher.SetClickEvent(mRenameMenuItem, Rename_Click);

            mCopyFilePathMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.CopyFilePathActionMenu));
            mEventExceptionsCatcher.SetClickEvent(mCopyFilePathMenuItem, CopyFilePath_Click);

            mCopyRelativeFilePathMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.CopyRelativeFilePathActionMenu));
            mEventExceptionsCatcher.SetClickEvent(mCopyRelativeFilePathMenuItem, CopyRelativeFilePath_Click);

            mCutMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.CutActionMenu));
            mCutMenuItem.InputGesture = GetPlasticShortcut.ForCut();
            mEventExceptionsCatcher.SetClickEvent(mCutMenuItem, Cut_Click);

            mPasteMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.PasteActionMenu));
            mPasteMenuItem.InputGesture = GetPlasticShortcut.ForPaste();
            mEventExceptionsCatcher.SetClickEvent(mPasteMenuItem, Paste_Click);

            mDeleteMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.DeleteActionMenu));
            mDeleteMenuItem.InputGesture = GetPlasticShortcut.ForDelete();
            mEventExceptionsCatcher.SetClickEvent(mDeleteMenuItem, Delete_Click);

            mNewMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.NewActionMenu));
            // BuildNewSubMenu also assigns mNewFileMenuItem and mNewDirectoryMenuItem as a side
            // effect. UpdateMenuItems and Dispose depend on these fields being set.
            mNewMenuItem.ItemsSource = BuildNewSubMenu();

            mOptionsSubMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.OptionsActionMenu));
            // BuildOptionsSubMenu likewise assigns both check item fields, and it must run after
            // the constructor has stored the two flags they start from.
            mOptionsSubMenuItem.ItemsSource = BuildOptionsSubMenu();

            var menuItems = new System.Collections.Generic.List<Control>();
            menuItems.Add(mAddMenuItem);
            menuItems.Add(mAddRecursiveMenuItem);
            menuItems.Add(new Separator());
            menuItems.Add(mCheckinMenuItem);
            menuItems.Add(mCheckoutMenuItem);
            menuItems.Add(mLockAndCheckoutMenuItem);
            menuItems.Add(mCheckoutRecursiveMenuItem);
            menuItems.Add(mUndoCheckoutMenuItem);
            menuItems.Add(mUndoChangesMenuItem);
            menuItems.Add(mUpdateMenuItem);
            menuItems.Add(new Separator());
            // The ignored-items submenu is supplied by the filter builder. Its items are refreshed
            // through SetApplicableMenuItems in UpdateMenuItems, not through this class's flags.
            menuItems.Add(mFilterMenuBuilder.GetIgnoredSubmenuItem());
            menuItems.Add(new Separator());
            // The Open submenu is built by OpenMenu, which also owns its items' handlers and their
            // cleanup in mOpenMenu.Dispose.
            menuItems.Add(mOpenMenu.BuildComponents());
            menuItems.Add(new Separator());
            menuItems.Add(mDiffWithPreviousMenuItem);
            menuItems.Add(new Separator());
            menuItems.Add(mCopyFilePathMenuItem);
            menuItems.Add(mCopyRelativeFilePathMenuItem);
            menuItems.Add(mCutMenuItem);
            menuItems.Add(mPasteMenuItem);
            menuItems.Add(new Separator());
            menuItems.Add(mRenameMenuItem);
            menuItems.Add(mDeleteMenuItem);
            menuItems.Add(new Separator());
            menuItems.Add(mNewMenuItem);
            menuItems.Add(mOptionsSubMenuItem);

            // mMenu is only assigned here. Popup, ProcessKeyEvent and the Menu property all use
            // this single instance.
            mMenu = MenuBuilder.BuildMenu(menuItems);
        }

        /// <summary>
        /// Builds the two children of the New submenu, each with a gesture and a click handler.
        /// Their enabled states also decide whether the New parent is enabled.
        /// </summary>
        System.Collections.Generic.List<Control> BuildNewSubMenu()
        {
            var submenuItems = new System.Collections.Generic.List<Control>();

            mNewFileMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.NewFileMenu));
            mNewFileMenuItem.InputGesture = GetPlasticShortcut.ForNewFile();
            mEventExceptionsCatcher.SetClickEvent(mNewFileMenuItem, NewFile_Click);
            submenuItems.Add(mNewFileMenuItem);

            mNewDirectoryMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.NewDirectoryMenu));
            mNewDirectoryMenuItem.InputGesture = GetPlasticShortcut.ForNewDirectory();
            mEventExceptionsCatcher.SetClickEvent(mNewDirectoryMenuItem, NewDirectory_Click);
            submenuItems.Add(mNewDirectoryMenuItem);

            return submenuItems;
        }

        /// <summary>
        /// Builds the two check items of the Options submenu. Their initial check marks copy the
        /// stored flags, so a caller that passes true for bArePrivateHidden sees "Hide private
        /// items" already checked on the first popup.
        /// </summary>
        System.Collections.Generic.List<Control> BuildOptionsSubMenu()
        {
            var submenuItems = new System.Collections.Generic.List<Control>();

            mHidePrivateMenuItem = MenuBuilder.BuildCheckMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.HidePrivateItems));
            // IsChecked is set on the CheckMenuItem wrapper, while enabling and click hooking use
            // its MenuItem. Later code keeps this same split.
            mHidePrivateMenuItem.IsChecked = mbArePrivateHidden;
            mEventExceptionsCatcher.SetClickEvent(mHidePrivateMenuItem.MenuItem, HidePrivate_Click);

            submenuItems.Add(mHidePrivateMenuItem.MenuItem);

            mExcludePrivateSizesMenuItem = MenuBuilder.BuildCheckMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.ExcludePrivateSizes));
            mExcludePrivateSizesMenuItem.IsChecked = mbArePrivateItemsSizesExcluded;
            mEventExceptionsCatcher.SetClickEvent(mExcludePrivateSizesMenuItem.MenuItem, ExcludePrivateSizes_Click);

            submenuItems.Add(mExcludePrivateSizesMenuItem.MenuItem);

            return submenuItems;
        }

        Avalonia.Controls.ContextMenu mMenu;

        MenuItem mAddMenuItem;
        MenuItem mAddRecursiveMenuItem;
        MenuItem mCheckinMenuItem;
        MenuItem mCheckoutMenuItem;
        MenuItem mCheckoutRecursiveMenuItem;
        MenuItem mLockAndCheckoutMenuItem;
        MenuItem mUndoCheckoutMenuItem;
        MenuItem mUndoChangesMenuItem;
        MenuItem mUpdateMenuItem;
        MenuItem mDiffWithPreviousMenuItem;
        MenuItem mCopyFilePathMenuItem;
        MenuItem mCopyRelativeFilePathMenuItem;
        MenuItem mCutMenuItem;
        MenuItem mPasteMenuItem;
        MenuItem mRenameMenuItem;
        MenuItem mDeleteMenuItem;
        MenuItem mNewMenuItem;
        MenuItem mNewFileMenuItem;
        MenuItem mNewDirectoryMenuItem;
        MenuItem mOptionsSubMenuItem;

        /// <summary>
        /// Wrappers around MenuItem that carry a check state. Their check marks are changed only by
        /// the builder and the two toggle handlers.
        /// </summary>
        CheckMenuItem mHidePrivateMenuItem;
        CheckMenuItem mExcludePrivateSizesMenuItem;

        /// <summary>
        /// The state shared by the toggle handlers, the public properties and the initial check
        /// marks. Each flag must match its item's check mark for the handlers' if/else to flip the
        /// right way.
        /// </summary>
        bool mbArePrivateHidden;
        bool mbArePrivateItemsSizesExcluded;

        IExplorerViewMenuOperations mExplorerViewOperations;

        /// <summary>
        /// Created inline so the constructor can pass it to OpenMenu before any item exists. It is
        /// the one catcher used for every SetClickEvent and UnsetClickEvent in this class.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly OpenMenu mOpenMenu;
        readonly GuiHelpEvents mGuiHelpEvents;
        readonly FilesFilterPatternsMenuBuilder mFilterMenuBuilder;
        readonly ExternalToolsMenu mExternalToolsMenu;
    }
}
