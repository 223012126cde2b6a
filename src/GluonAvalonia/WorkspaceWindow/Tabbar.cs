/*
 * Hosts a tab control with four tabs (workspace explorer, checkin, incoming changes and
 * changesets) and creates each tab's view only the first time it is shown. A created view goes
 * into its tab item's content and is registered with the view host as refreshable. Views are
 * switched either through SwitchView or by the user picking a tab; the programmatic path
 * suppresses the selection handler so the two paths don't re-enter each other. The class tracks
 * the current view and its type so that status bar messages from hidden views are dropped. The
 * updaters and the new-changes source given through the setters are passed into view constructors,
 * so they need to be set before the view that uses them is first shown.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;

using Codice;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.FsNodeReaders;
using Codice.Client.Common.GameUI;
using Codice.Client.Commands.WkTree;
using Codice.Client.Common.Threading;
using Codice.Client.Common.Views;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using GluonGui;
using PlasticGui;
using PlasticGui.Gluon;
using PlasticGui.Gluon.WorkspaceWindow;
using PlasticGui.Gluon.WorkspaceWindow.CheckIncomingChanges;
using PlasticGui.Gluon.WorkspaceWindow.Views.IncomingChanges;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.CheckPendingChanges;
using PlasticGui.WorkspaceWindow.PendingChanges;
using PlasticGui.WorkspaceWindow.CheckShelvedChanges;
using Codice.CM.Common.Partial;
using GluonAvalonia.WorkspaceWindow.Views.IncomingChanges;
using GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer;
using GluonAvalonia.WorkspaceWindow.Views.Checkin;
using GluonAvalonia.WorkspaceWindow.Views.Changesets;
using PlasticGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer;
using PlasticGui.Help;
using PlasticAvalonia.WorkspaceWindow.Views.Merge;
using AppUiFramework.Theme;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls;
using PlasticAvalonia;
using PlasticAvalonia.Ui;
using static PlasticAvalonia.MainMenu;
using PlasticAvalonia.Preferences;
using AppUiFramework;
using AppUiFramework.Exceptions;
using GluonAvalonia.WorkspaceWindow.DeveloperMessages;
using PlasticGui.WorkspaceWindow.PendingChangesNotifications;
using PlasticGui.WorkspaceWindow.PendingChanges.Errors;
using PlasticAvalonia.Installation;
using PlasticGui.Gluon.Configuration;
using PlasticAvalonia.Avatar;

namespace GluonAvalonia.WorkspaceWindow
{
    /// <summary>
    /// Besides being the visible panel, this object is passed to the views it creates as their
    /// checkin switcher and as the target of their status bar notifications.
    /// </summary>
    internal class Tabbar :
        Panel,
        ICheckinViewSwitcher,
        IPendingChangesView,
        IAutoRefreshIncomingChangesView,
        NotifyStatusBar.INotify,
        IMainMenuActions
    {
        /// <summary>
        /// Null until some view has been shown through SelectTabItem.
        /// </summary>
        internal Panel CurrentView { get { return mCurrentView; } }
        internal TabControl TabControl { get { return mTabView; } }

        /// <summary>
        /// Only stores dependencies and builds empty tab items; no view is constructed here.
        /// </summary>
        internal Tabbar(
            WorkspaceInfo wkInfo,
            ViewHost viewHost,
            GluonWindow window,
            XMergeLauncher.IWindowHandler mergeWindowHandler,
            GuiHelpEvents guiHelpEvents,
            IWorkspaceModeNotificationUpdater workspaceModeNotificationUpdater,
            WindowStatusBar statusBar,
            IUpdateProgress updateProgressPanel,
            IUpdatePendingChanges updatePendingChanges,
            IUpdateIncomingChanges updateIncomingChanges,
            IUpdateShelvedChangesNotification updateShelvedChanges,
            IWorkspaceStatusChangeListener workspaceStatusChangeListener,
            PreferencesWindow.IWindowHandler preferencesWindowHandler)
        {
            mWkInfo = wkInfo;
            mViewHost = viewHost;
            mWindow = window;
            mMergeWindowHandler = mergeWindowHandler;
            mGuiHelpEvents = guiHelpEvents;
            mWorkspaceModeNotificationUpdater = workspaceModeNotificationUpdater;
            mStatusBar = statusBar;
            mUpdateProgressPanel = updateProgressPanel;

            mUpdatePendingChanges = updatePendingChanges;
            mUpdateIncomingChanges = updateIncomingChanges;
            mUpdateShelvedChanges = updateShelvedChanges;
            mWorkspaceStatusChangeListener = workspaceStatusChangeListener;
            // One checked-state manager is shared by the workspace explorer and checkin views,
            // since both receive this same instance.
            mCheckedStateManager = new PendingChangesViewCheckedStateManager();
            mPreferencesWindowHandler = preferencesWindowHandler;

            // Creates the tab items and the tab control and hooks the selection handler, leaving
            // every tab's content empty.
            BuildComponents();
        }

        /// <summary>
        /// Read only when the checkin view is first created; a later call does not reach a checkin
        /// view that already exists.
        /// </summary>
        internal void SetNewChangesInWk(INewChangesInWk newChangesInWk)
        {
            mNewChangesInWk = newChangesInWk;
        }

        /// <summary>
        /// Passed to most views when they are constructed, so setting it after a view exists does
        /// not update that view.
        /// </summary>
        internal void SetPendingChangesUpdater(PendingChangesUpdater pendingChangesUpdater)
        {
            mPendingChangesUpdater = pendingChangesUpdater;
        }

        internal void SetIncomingChangesUpdater(IncomingChangesUpdater incomingChangesUpdater)
        {
            mIncomingChangesUpdater = incomingChangesUpdater;
        }

        /// <summary>
        /// Unhooks the tab selection handler, then disposes only the views that were actually
        /// created; views never shown are still null and are skipped.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mTabView, TabView_SelectionChanged);

            if (mWorkspaceExplorerView != null)
                mWorkspaceExplorerView.Dispose();

            if (mCheckinView != null)
                mCheckinView.Dispose();

            if (mIncomingChangesView != null)
                mIncomingChangesView.Dispose();

            if (mChangesetsView != null)
                mChangesetsView.Dispose();
        }

        /// <summary>
        /// WorkspaceView and WorkspaceExplorerView both lead to the explorer tab, and any value not
        /// listed here does nothing.
        /// </summary>
        internal void SwitchView(ViewType viewType)
        {
            switch (viewType)
            {
                case ViewType.WorkspaceView:
                case ViewType.WorkspaceExplorerView:
                    ShowWorkspaceExplorerView();
                    break;
                case ViewType.WorkspaceExplorerWindow:
                    ShowWorkspaceExplorerView();
                    // The explorer view is non-null at this point because
                    // ShowWorkspaceExplorerView creates it when missing.
                    mWorkspaceExplorerView.EnterConfigurationMode();
                    break;
                case ViewType.CheckinView:
                    ShowCheckinView();
                    break;
                case ViewType.ChangesetsView:
                    ShowChangesetsView();
                    break;
                case ViewType.IncomingChangesView:
                    ShowIncomingChangesView();
                    break;
            }
        }

        /// <summary>
        /// Looks at the tab control's selected content rather than mCurrentView, so the result
        /// follows whatever tab is selected. It returns null when the incoming changes tab or an
        /// empty tab is selected.
        /// </summary>
        internal IProgressControls GetCurrentViewProgressControls()
        {
            WorkspaceExplorerView workspaceExplorerView =
                mTabView.SelectedContent as WorkspaceExplorerView;

            if (workspaceExplorerView != null)
                return workspaceExplorerView.ProgressControls;

            CheckinView checkinView = mTabView.SelectedContent as CheckinView;

            if (checkinView != null)
                return checkinView.ProgressControls;

            ChangesetsView changesetsView = mTabView.SelectedContent as ChangesetsView;

            if (changesetsView != null)
                return changesetsView.ProgressControls;

            return null;
        }

        /// <summary>
        /// On first call builds the view and registers it. Every call selects and focuses it, then
        /// auto-refreshes it and replays its status message.
        /// </summary>
        internal void ShowIncomingChangesView()
        {
            if (mIncomingChangesView == null)
            {
                mIncomingChangesView = new IncomingChangesView(
                    mWkInfo,
                    mWindow,
                    mViewHost,
                    mPendingChangesUpdater,
                    mIncomingChangesUpdater,
                    mUpdateIncomingChanges,
                    mUpdateProgressPanel,
                    mWindow.WorkspacePanel,
                    new IncomingChangesViewLogic.ApplyGluonWorkspaceLocalChanges(),
                    new IncomingChangesViewLogic.OutOfDateItemsOperations(),
                    new IncomingChangesViewLogic.GetWorkingBranch(),
                    new XMergeLauncher(mMergeWindowHandler),
                    mWindow.WindowNotificationControl,
                    new NotifyStatusBar(ViewType.IncomingChangesView, this));

                // Putting the view into the tab item is what makes it visible under that tab;
                // registering it lets the view host refresh it by type.
                mIncomingChangesTabItem.Content = mIncomingChangesView;
                mViewHost.AddRefreshableView(ViewType.IncomingChangesView, mIncomingChangesView);
            }

            SelectTabItem(mIncomingChangesView, ViewType.IncomingChangesView);

            FocusView(mIncomingChangesView);

            // Here the refresh runs after the tab is selected, whereas the checkin view is
            // refreshed before selection.
            mIncomingChangesView.AutoRefresh();
            mIncomingChangesView.NotifyStatusBar.ShowCurrentMessage();
        }

        /// <summary>
        /// Goes through SwitchView first so the checkin view exists before its shelve members are
        /// used.
        /// </summary>
        internal void ShowShelvesView(ChangesetInfo shelveToSelect)
        {
            SwitchView(ViewType.CheckinView);

            mCheckinView.SetShelveToSelect(shelveToSelect);
            mCheckinView.ShowShelvesView();
            // Keeps the toggle button in step with the shelves view just shown.
            mCheckinView.ShowShelvesToggleButton.IsChecked = true;
        }

        /// <summary>
        /// Does nothing when no view has been shown yet or the current view is not refreshable.
        /// </summary>
        internal void RefreshCurrentView()
        {
            IRefreshableView refreshableView =
                mCurrentView as IRefreshableView;

            if (refreshableView == null)
                return;

            refreshableView.Refresh();
        }

        /// <summary>
        /// pathsToSelect only matters when the view is created here; on later calls the existing
        /// view is reused and the paths are ignored.
        /// </summary>
        internal void ShowWorkspaceExplorerView(List<string> pathsToSelect = null)
        {
            if (mWorkspaceExplorerView == null)
            {
                mWorkspaceExplorerView = new WorkspaceExplorerView(mWkInfo,
                    mWindow,
                    mMergeWindowHandler,
                    mViewHost,
                    this,
                    mWindow.WorkspacePanel.OperationHandler,
                    mGuiHelpEvents,
                    mWorkspaceModeNotificationUpdater,
                    new NotifyStatusBar(ViewType.WorkspaceExplorerView, this),
                    mCheckedStateManager,
                    mPendingChangesUpdater,
                    mIncomingChangesUpdater,
                    pathsToSelect);
                mWorkspaceExplorerTabItem.Content = mWorkspaceExplorerView;
                mViewHost.AddRefreshableView(ViewType.WorkspaceExplorerView, mWorkspaceExplorerView);
            }

            SelectTabItem(mWorkspaceExplorerView, ViewType.WorkspaceExplorerView);

            FocusView(mWorkspaceExplorerView);
            mWorkspaceExplorerView.NotifyStatusBar.ShowCurrentMessage();
        }

        /// <summary>
        /// RefreshView is the only main menu action this tab bar enables.
        /// </summary>
        bool IMainMenuActions.CanPerformAction(MainMenuAction action)
        {
            switch (action)
            {
                case MainMenuAction.RefreshView:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Mirrors CanPerformAction: any action other than RefreshView is ignored.
        /// </summary>
        void IMainMenuActions.PerformAction(MainMenuAction action)
        {
            switch (action)
            {
                case MainMenuAction.RefreshView:
                    RefreshCurrentView();
                    break;
            }
        }

        /// <summary>
        /// The selected paths are not used; the checkin view is opened as it is.
        /// </summary>
        void ICheckinViewSwitcher.ShowCheckinView(List<string> selectedPaths)
        {
            ShowCheckinView();
        }

        /// <summary>
        /// Each view has its own NotifyStatusBar tagged with its type. A message from a view that
        /// is not current is dropped here, and the Show methods call ShowCurrentMessage so the
        /// view's message reaches the status bar once it becomes current.
        /// </summary>
        void NotifyStatusBar.INotify.ShowMessage(ViewType viewType, NotifyStatusBar.Message message)
        {
            if (mCurrentViewType != viewType)
                return;

            mStatusBar.SetStatusBarMessage(message);
        }

        /// <summary>
        /// Answers false for another workspace, and also when the checkin view was never created,
        /// since there is then no diff viewer to hold edits.
        /// </summary>
        bool IPendingChangesView.HasUnsavedChanges(WorkspaceInfo wkInfo)
        {
            if (!mWkInfo.Equals(wkInfo))
                return false;

            if (mCheckinView == null)
                return false;

            return mCheckinView.DiffViewer.HasUnsavedChanges();
        }

        /// <summary>
        /// Pending changes for another workspace, or arriving before the checkin view exists, are
        /// ignored.
        /// </summary>
        void IPendingChangesView.Refresh(
            WorkspaceInfo wkInfo, PendingChangesStatus pendingChangesStatus)
        {
            if (!mWkInfo.Equals(wkInfo))
                return;

            if (mCheckinView == null)
                return;

            mCheckinView.Refresh(pendingChangesStatus);
        }

        /// <summary>
        /// Refreshes incoming changes only for this workspace, and only when that view exists and
        /// is visible.
        /// </summary>
        void IAutoRefreshIncomingChangesView.IfVisible(WorkspaceInfo wkInfo)
        {
            if (!mWkInfo.Equals(wkInfo))
                return;

            if (mIncomingChangesView == null)
                return;

            if (!mIncomingChangesView.IsVisible)
                return;

            mIncomingChangesView.AutoRefresh();
        }

        /// <summary>
        /// Handles user tab clicks. SwitchView calls SelectTabItem, which sets SelectedItem again;
        /// the disable flag makes that nested selection change return here at once instead of
        /// looping.
        /// </summary>
        void TabView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mIsSelectionChangedEventDisabled)
                return;

            // Selection changes that only remove items carry nothing to switch to.
            if (e.AddedItems.Count == 0)
                return;

            TabItem tabItem = e.AddedItems[0] as TabItem;

            // The Tag set in CreateTabItem holds the tab's ViewType; items without one are
            // ignored.
            if (tabItem == null || tabItem.Tag == null)
                return;

            SwitchView((ViewType)tabItem.Tag);
        }

        private void ShowCheckinView()
        {
            // A help event is recorded each time the checkin view is opened, not only when it is
            // created.
            mGuiHelpEvents.AddGuiEvent("checkin-open", DateTime.Now);

            if (mCheckinView == null)
            {
                mCheckinView = new CheckinView(mWkInfo,
                    mWindow,
                    mMergeWindowHandler,
                    mViewHost,
                    mWindow.WorkspacePanel.OperationHandler,
                    mWindow.WorkspacePanel.OperationHandler,
                    mWindow.WorkspacePanel.OperationHandler,
                    mGuiHelpEvents,
                    new NotifyStatusBar(ViewType.CheckinView, this),
                    mCheckedStateManager,
                    mPreferencesWindowHandler,
                    mNewChangesInWk,
                    mPendingChangesUpdater,
                    mIncomingChangesUpdater,
                    mWindow.WorkspacePanel.ShelvedChangesUpdater,
                    mUpdatePendingChanges);

                mCheckinTabItem.Content = mCheckinView;
                mViewHost.AddRefreshableView(ViewType.CheckinView, mCheckinView);
            }

            // Refreshed on every show and before the tab is selected.
            mCheckinView.AutoRefresh();

            SelectTabItem(mCheckinView, ViewType.CheckinView);
            FocusView(mCheckinView);
            mCheckinView.NotifyStatusBar.ShowCurrentMessage();
        }

        private void ShowChangesetsView()
        {
            if (mChangesetsView == null)
            {
                mChangesetsView = new ChangesetsView(
                    mWkInfo,
                    mWindow,
                    mViewHost,
                    mPendingChangesUpdater,
                    mIncomingChangesUpdater,
                    mGuiHelpEvents,
                    new NotifyStatusBar(ViewType.ChangesetsView, this),
                    mUpdateProgressPanel,
                    mWindow.WorkspacePanel,
                    mWorkspaceStatusChangeListener);

                mChangesetsTabItem.Content = mChangesetsView;
                mViewHost.AddRefreshableView(ViewType.ChangesetsView, mChangesetsView);
            }

            SelectTabItem(mChangesetsView, ViewType.ChangesetsView);
            FocusView(mChangesetsView);
            mChangesetsView.NotifyStatusBar.ShowCurrentMessage();
        }

        /// <summary>
        /// Sets mCurrentView and mCurrentViewType together with the selection, which ShowMessage
        /// and RefreshCurrentView rely on. The flag is cleared in finally so an exception while
        /// selecting cannot leave user tab clicks disabled for good.
        /// </summary>
        private void SelectTabItem(Panel currentView, ViewType viewType)
        {
            mIsSelectionChangedEventDisabled = true;

            try
            {
                mTabView.SelectedItem = GetTabItem(mTabView, viewType);

                mCurrentView = currentView;
                mCurrentViewType = viewType;
            }
            finally
            {
                mIsSelectionChangedEventDisabled = false;
            }
        }

        /// <summary>
        /// Linear search over the tab items by their ViewType tag; returns null when no tab carries
        /// that type. The foreach casts every entry of ItemsSource to TabItem.
        /// </summary>
        private static TabItem GetTabItem(TabControl tabView, ViewType viewType)
        {
            foreach (TabItem item in tabView.ItemsSource)
            {
                if (item.Tag == null)
                    continue;

                // Equals on the enum compares against the boxed Tag value, so a Tag of another
                // type never matches.
                if (viewType.Equals(item.Tag))
                    return item;
            }

            return null;
        }

        /// <summary>
        /// All four view types are passed here, so each of them is an IFocusableView.
        /// </summary>
        private void FocusView(IFocusableView focusableView)
        {
            focusableView.Focus();
        }

        /// <summary>
        /// The order of the arguments to CreateTabControl sets the order of the tabs left to right.
        /// </summary>
        private void BuildComponents()
        {
            mWorkspaceExplorerTabItem = CreateTabItem(ViewType.WorkspaceExplorerView);
            mCheckinTabItem = CreateTabItem(ViewType.CheckinView);
            mIncomingChangesTabItem = CreateTabItem(ViewType.IncomingChangesView);
            mChangesetsTabItem = CreateTabItem(ViewType.ChangesetsView);

            mTabView = TabView.CreateTabControl(
                mWorkspaceExplorerTabItem,
                mCheckinTabItem,
                mIncomingChangesTabItem,
                mChangesetsTabItem);

            mTabView.Margin = new Thickness(10, 0);
            mTabView.Padding = new Thickness(0, 5, 0, 20);
            mTabView.HorizontalAlignment = HorizontalAlignment.Stretch;
            // The control stretches across the panel while the tab headers stay packed to the
            // left.
            TabControlItems.SetHorizontalAlignment(mTabView, HorizontalAlignment.Left);

            // The handler is attached through the exception catcher and is removed through it
            // again in Dispose.
            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mTabView, TabView_SelectionChanged);

            Children.Add(mTabView);
        }

        /// <summary>
        /// The Tag stores the ViewType that GetTabItem and the selection handler read. A tooltip
        /// showing the keyboard shortcut is added only when one exists for this view in the Gluon
        /// flavor.
        /// </summary>
        private TabItem CreateTabItem(ViewType viewType)
        {
            string tabItemText = GetTabItemText(viewType);

            double fontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.LabelNormal);
            Thickness padding = new Thickness(10, 0);

            TabItem result = TabView.CreateTabItem(tabItemText);
            result.Tag = viewType;
            result.FontSize = fontSize;
            result.Padding = padding;

            var shortcut = GetPlasticShortcut.ForShowView(viewType, PlasticFlavor.Gluon);

            if (shortcut == null)
                return result;

            string tooltip = PlasticLocalization.GetString(
                PlasticLocalization.Name.ShortcutTooltip, tabItemText, shortcut.ToDisplayString());

            ToolTip.SetTip(result, tooltip);
            return result;
        }

        /// <summary>
        /// Gives null for any view type without a tab of its own.
        /// </summary>
        static string GetTabItemText(ViewType viewType)
        {
            switch (viewType)
            {
                case ViewType.WorkspaceExplorerView:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.TabWorkspaceExplorer);

                case ViewType.CheckinView:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.TabCheckin);

                case ViewType.IncomingChangesView:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.TabIncomingChanges);

                case ViewType.ChangesetsView:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.TabChangesets);
            }

            return null;
        }

        readonly EventExceptionsCatcher
            mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// True only while SelectTabItem is changing the selection.
        /// </summary>
        bool mIsSelectionChangedEventDisabled = false;
        /// <summary>
        /// Keeps the enum's default value until the first SelectTabItem call sets the real type.
        /// </summary>
        ViewType mCurrentViewType = default(ViewType);

        Panel mCurrentView;

        // first level of tabs
        WorkspaceExplorerView mWorkspaceExplorerView;
        /// <summary>
        /// These views stay null until first shown, so every use outside their Show methods checks
        /// for null.
        /// </summary>
        CheckinView mCheckinView;
        IncomingChangesView mIncomingChangesView;
        ChangesetsView mChangesetsView;

        TabControl mTabView;
        TabItem
            mWorkspaceExplorerTabItem,
            mCheckinTabItem,
            mIncomingChangesTabItem,
            mChangesetsTabItem;

        /// <summary>
        /// Compared with the workspace passed into the interface callbacks so that notifications
        /// for other workspaces are ignored.
        /// </summary>
        WorkspaceInfo mWkInfo;
        /// <summary>
        /// Not readonly because these three are supplied through setters after construction.
        /// </summary>
        INewChangesInWk mNewChangesInWk;
        PendingChangesUpdater mPendingChangesUpdater;
        IncomingChangesUpdater mIncomingChangesUpdater;
        readonly IUpdateProgress mUpdateProgressPanel;
        readonly WindowStatusBar mStatusBar;
        readonly IWorkspaceModeNotificationUpdater mWorkspaceModeNotificationUpdater;
        readonly GuiHelpEvents mGuiHelpEvents;
        readonly GluonWindow mWindow;
        readonly XMergeLauncher.IWindowHandler mMergeWindowHandler;
        readonly ViewHost mViewHost;
        readonly IUpdatePendingChanges mUpdatePendingChanges;
        readonly IUpdateIncomingChanges mUpdateIncomingChanges;
        readonly IUpdateShelvedChangesNotification mUpdateShelvedChanges;
        readonly IWorkspaceStatusChangeListener mWorkspaceStatusChangeListener;
        /// <summary>
        /// Created in the constructor rather than passed in, and handed to the explorer and checkin
        /// views.
        /// </summary>
        readonly PendingChangesViewCheckedStateManager mCheckedStateManager;
        readonly PreferencesWindow.IWindowHandler mPreferencesWindowHandler;
    }
}
