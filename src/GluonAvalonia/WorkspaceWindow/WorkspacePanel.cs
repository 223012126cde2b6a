/*
 * Hosts the Gluon workspace window's main area: a tab bar of views, a workspace mode notification
 * strip, progress panels and an update report panel, plus background updaters for pending,
 * incoming and shelved changes. The constructor builds the fixed layout and the workspace topbar.
 * OpenWorkspace must run before any view switching, because it creates the tab bar and rewires
 * every updater to it. Window activation starts the updaters and deactivation stops them. Views
 * join a shared view host only when they belong to the open workspace's repository, and Dispose
 * tears down the views, updaters and tab bar.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Threading;

using CodiceApp.Ui;

using PlasticGui;
using PlasticGui.Gluon;
using PlasticGui.Gluon.WorkspaceWindow;
using PlasticGui.Gluon.WorkspaceWindow.CheckIncomingChanges;
using PlasticGui.Gluon.WorkspaceWindow.Commands;
using PlasticGui.Help;
using static PlasticGui.Help.ShowHelp;
using PlasticGui.Home.Workspaces;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.CheckIncomingChanges;
using PlasticGui.WorkspaceWindow.CheckPendingChanges;
using PlasticGui.WorkspaceWindow.CheckShelvedChanges;
using PlasticGui.WorkspaceWindow.NotificationBar;
using PlasticGui.WorkspaceWindow.Topbar;
using PlasticGui.WorkspaceWindow.WorkingObjectInfo;

using Codice.CM.Common;
using Codice.Client.Common.FsNodeReaders;
using static Codice.Client.Common.GuiMessage;
using Codice.Client.Common.WebApi;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;

using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow;
using ShelvedChangesNotificationPanel = PlasticAvalonia.WorkspaceWindow.Topbar.ShelvedChangesNotificationPanel;

using GluonAvalonia.WorkspaceWindow.Topbar;
using GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer;
using GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Dialogs;

using GluonGui;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using Codice.Client.Common;
using static PlasticAvalonia.Home.Repositories.Details.RepositoryDetailsPanel;
using AppUiFramework;

namespace GluonAvalonia.WorkspaceWindow
{
    /// <summary>
    /// Serves as its own progress container, mode notification update action, update report sink,
    /// view switcher and repository-scoped view registry, so collaborators receive this panel
    /// rather than separate objects.
    /// </summary>
    internal class WorkspacePanel :
        Panel,
        IDisposable,
        ProgressOperationHandler.IProgressContainer,
        WorkspaceModeNotification.IUpdateAction,
        IUpdateReport,
        IGluonViewSwitcher,
        IWorkspaceRefreshableView
    {
        internal WorkspacePanel(
            GluonWindow window,
            IPlasticWebRestApi restApi,
            PlasticAvalonia.WorkspaceWindow.Topbar.Topbar topbar,
            WindowStatusBar statusBar,
            PlasticAvalonia.WorkspaceWindow.Views.Merge.XMergeLauncher.IWindowHandler mergeWindowHandler,
            GuiHelpEvents guiHelpEvents,
            ICalculateIncomingChanges calculateIncomingChanges)
        {
            // These fields are assigned before BuildComponents because it reads mStatusBar and
            // mRestApi when it builds the notification bar updater.
            mWindow = window;
            mRestApi = restApi;
            mStatusBar = statusBar;
            mMergeWindowHandler = mergeWindowHandler;
            mGuiHelpEvents = guiHelpEvents;
            mCalculateIncomingChanges = calculateIncomingChanges;

            BuildComponents();

            // Created after BuildComponents because it needs mProgressOperationHandler, which
            // BuildComponents creates; mViewHost already exists from its field initializer.
            mWorkspaceTopbar = new WorkspaceTopbar(
                window, window, mViewHost,
                mProgressOperationHandler, this);

            // Gives the shared window topbar the workspace-specific topbar built here.
            topbar.SetWorkspaceTopbar(mWorkspaceTopbar);
        }

        internal ProgressOperationHandler OperationHandler
        {
            get { return mProgressOperationHandler; }
        }

        internal Tabbar Tabbar
        {
            get { return mTabbar; }
        }

        internal IRefreshView ViewHost
        {
            get { return mViewHost; }
        }

        internal WorkspaceInfo WorkspaceInfo
        {
            get { return mCurrentWkInfo; }
        }

        internal WorkspaceTopbar WorkspaceTopbar
        {
            get { return mWorkspaceTopbar; }
        }

        internal PendingChangesUpdater PendingChangesUpdater
        {
            get { return mPendingChangesUpdater; }
        }

        internal IncomingChangesUpdater IncomingChangesUpdater
        {
            get { return mIncomingChangesUpdater; }
        }

        internal IShelvedChangesUpdater ShelvedChangesUpdater
        {
            get { return mShelvedChangesUpdater; }
        }

        internal void Dispose()
        {
            // Views are disposed first. The click handler is detached only if AppendReport ever
            // created the toggle button. The null-conditional calls cover members that exist only
            // after OpenWorkspace or only on cloud edition.
            DisposeAllViews();

            if (mShowUpdateReportToggleButton != null)
            {
                mEventExceptionsCatcher.UnsetClickEvent(
                    mShowUpdateReportToggleButton,
                    ShowUpdateReportButton_Click);
            }

            mWorkspaceTopbar.Dispose();
            mWorkspaceModeNotification.Dispose();
            mWorkspaceModeNotificationUpdater?.Dispose();
            mPendingChangesUpdater?.Dispose();
            mIncomingChangesUpdater?.Dispose();
            mShelvedChangesUpdater?.Dispose();
            mTabbar?.Dispose();
            mNotificationBarUpdater?.Dispose();
        }

        internal void OnGluonWindowActivated()
        {
            // The updaters are null until OpenWorkspace runs, so activation before any workspace
            // is opened does nothing. Each existing updater is started and then asked to
            // AutoUpdate.
            if (mPendingChangesUpdater != null)
            {
                mPendingChangesUpdater.Start();
                mPendingChangesUpdater.AutoUpdate();
            }
            if (mIncomingChangesUpdater != null)
            {
                mIncomingChangesUpdater.Start();
                mIncomingChangesUpdater.AutoUpdate();
            }
            if (mShelvedChangesUpdater != null)
            {
                mShelvedChangesUpdater.Start();
                mShelvedChangesUpdater.AutoUpdate();
            }
        }

        internal void OnGluonWindowDeactivated()
        {
            // Stops each existing updater while the window is inactive; OnGluonWindowActivated
            // starts them again.
            mPendingChangesUpdater?.Stop();
            mIncomingChangesUpdater?.Stop();
            mShelvedChangesUpdater?.Stop();
        }

        internal WorkspaceExplorerView GetWorkspaceExplorerView()
        {
            // Returns null when no explorer view is registered or the registered object has
            // another type, because the as-cast yields null.
            return mViewHost.GetRefreshableView(
                ViewType.WorkspaceExplorerView) as WorkspaceExplorerView;
        }

        internal void FocusWorkspaceExplorerPath(
            string filePath,
            string changeset)
        {
            // Switches to the explorer tab before looking up the view. If the lookup returns null,
            // the null-conditionals skip both focus calls.
            ShowView(ViewType.WorkspaceExplorerView);

            WorkspaceExplorerView workspaceExplorerView = mViewHost.GetRefreshableView(
                ViewType.WorkspaceExplorerView) as WorkspaceExplorerView;

            workspaceExplorerView?.SetPathsToFocus(new List<string> { filePath });
            workspaceExplorerView?.SetChangesetToFocus(changeset);
        }

        internal void OpenWorkspace(
            WorkspaceInfo wkInfo,
            ViewType viewToShow,
            PlasticAvalonia.Preferences.PreferencesWindow.IWindowHandler preferencesWindowHandler)
        {
            mCurrentWkInfo = wkInfo;

            // Keeps the old tab bar so ReplaceTabbar can detach and dispose it after the new one
            // is in place. On the first open this is null.
            Tabbar tabbar = mTabbar;

            mTabbar = new Tabbar(
                wkInfo,
                mViewHost,
                mWindow,
                mMergeWindowHandler,
                mGuiHelpEvents,
                mWorkspaceModeNotificationUpdater,
                mStatusBar,
                mProgressOperationHandler,
                mWorkspaceTopbar.WorkingObjectInfoButton,
                mWorkspaceTopbar.IncomingChangesNotificationPanel,
                mWorkspaceTopbar.ShelvedChangesNotificationPanel,
                mWorkspaceTopbar,
                preferencesWindowHandler);

            mWorkspaceTopbar.SetWorkspace(wkInfo);

            // The previous updaters are tied to the previous workspace and tab bar, so they are
            // disposed before the Initialize methods overwrite the fields.
            mPendingChangesUpdater?.Dispose();
            mIncomingChangesUpdater?.Dispose();
            mShelvedChangesUpdater?.Dispose();

            // The working object button and the two notification panels come from the topbar and
            // are passed in as the targets each new updater reports to.
            InitializePendingChangesUpdater(
                mCurrentWkInfo,
                mWorkspaceTopbar.WorkingObjectInfoButton,
                mTabbar);

            InitializeIncomingChangesUpdater(
                mCurrentWkInfo,
                mWorkspaceTopbar.IncomingChangesNotificationPanel,
                mTabbar,
                mCalculateIncomingChanges);

            InitializeShelvedChangesUpdater(
                mCurrentWkInfo,
                mWorkspaceTopbar.ShelvedChangesNotificationPanel,
                mTabbar);

            // The swap happens only after the updaters are wired, so the new tab bar enters the
            // container with its updaters already set.
            ReplaceTabbar(mTabbarContainer, mTabbar, tabbar);

            // Requires the new tab bar, so it must follow the assignment of mTabbar above.
            ShowView(viewToShow);

            UpdateWorkspaceInfoBar.UpdateWorkspaceInfo(
                mCurrentWkInfo,
                mWorkspaceTopbar,
                mWorkspaceTopbar);

            mWorkspaceModeNotificationUpdater.SetWorkspace(wkInfo);
            mNotificationBarUpdater?.SetWorkspace(wkInfo);

            // Records this workspace's client path as the last opened workspace.
            PlasticGui.Plastic.ConfigAPI.SaveLastOpenedWorkspace(
                wkInfo.ClientPath);
        }

        /// <summary>
        /// Requires OpenWorkspace to have run, because mTabbar is null before that.
        /// </summary>
        internal void ShowView(ViewType viewType)
        {
            mTabbar.SwitchView(viewType);
        }

        internal bool CheckOperationInProgress()
        {
            return mProgressOperationHandler.CheckOperationInProgress();
        }

        internal bool IsOperationInProgress()
        {
            return mProgressOperationHandler.IsOperationInProgress();
        }

        internal void CloseUpdateReportPanel()
        {
            // Expects AppendReport to have created the toggle button. Hides and clears the report,
            // hides the status bar button area, and resets the toggle to unchecked with the show
            // label, so the next report starts from a closed state.
            mUpdateReportPanel.Hide();
            mUpdateReportPanel.Clear();

            mStatusBar.UpdateReportButtonPanel.IsVisible = false;

            mShowUpdateReportToggleButton.IsChecked = false;
            mShowUpdateReportToggleButton.Content =
                PlasticLocalization.GetString(PlasticLocalization.Name.ShowUpdateReportButton);
        }

        void IGluonViewSwitcher.ShowIncomingChangesView()
        {
            mTabbar.ShowIncomingChangesView();
        }

        void WorkspaceModeNotification.IUpdateAction.Launch()
        {
            // Returns early unless an explorer view is registered, because the update needs that
            // view's model operations and progress controls.
            WorkspaceExplorerView wkExplorerView = mViewHost.GetRefreshableView(
                ViewType.WorkspaceExplorerView) as WorkspaceExplorerView;

            if (wkExplorerView == null)
                return;

            // Runs the explorer tree update with this panel as the update report sink and with the
            // mode notification and incoming changes updaters. The final callback shows a
            // completion notification in the window's notification control.
            UpdateExplorerOperation.UpdateExplorerTree(
                 mCurrentWkInfo,
                 mViewHost,
                 wkExplorerView.GetModelOperations(),
                 wkExplorerView.ProgressControls,
                 new PlasticGuiMessage(mWindow),
                 mProgressOperationHandler,
                 this,
                 null,
                 mWorkspaceModeNotificationUpdater,
                 null,
                 null,
                 mIncomingChangesUpdater,
                 () => ShowWindowNotification.ForWorkspaceUpdateCompleted(
                     mWindow.WindowNotificationControl));
        }

        UpdateReportResult IUpdateReport.ShowUpdateReport(
            WorkspaceInfo wkInfo,
            List<ErrorMessage> errors)
        {
            // Delegates to UpdateReportDialog, passing the Gluon window.
            return UpdateReportDialog.ShowUpdateReport(wkInfo, mWindow, errors);
        }

        void IUpdateReport.AppendReport(string updateReport)
        {
            // Creates the separator and toggle button only for the first report. Later calls reuse
            // them, show the area and append. Example: three reports yield one button and three
            // AppendReport calls on the panel.
            if (mShowUpdateReportToggleButton == null)
            {
                mUpdateReportButtonSeparator = Separators.CreateVerticalSeparator();
                mUpdateReportButtonSeparator.Margin = new Avalonia.Thickness(10, 5, 5, 5);

                mShowUpdateReportToggleButton = Buttons.CreateToggleButton(
                        PlasticLocalization.GetString(PlasticLocalization.Name.ShowUpdateReportButton));

                mShowUpdateReportToggleButton.MinHeight = 0;
                mShowUpdateReportToggleButton.FontSize = 11;
                mShowUpdateReportToggleButton.Margin = new Avalonia.Thickness(5, 3, 0, 2);
                mShowUpdateReportToggleButton.Padding = new Avalonia.Thickness(5, 2, 5, 2);

                // The handler is registered through mEventExceptionsCatcher, which Dispose uses to
                // unset it.
                mEventExceptionsCatcher.SetClickEvent(
                    mShowUpdateReportToggleButton,
                    ShowUpdateReportButton_Click);

                mStatusBar.UpdateReportButtonPanel.Children.Add(mUpdateReportButtonSeparator);
                mStatusBar.UpdateReportButtonPanel.Children.Add(mShowUpdateReportToggleButton);
            }

            mStatusBar.UpdateReportButtonPanel.IsVisible = true;
            mUpdateReportPanel.AppendReport(updateReport);
        }

        void IDisposable.Dispose()
        {
            Dispose();
        }

        void ProgressOperationHandler.IProgressContainer.AddProgressPanel(Panel panel)
        {
            // Each added panel gets its own row in the vertical mProgressPanel stack.
            mProgressPanel.Children.Add(panel);
        }

        void ProgressOperationHandler.IProgressContainer.RemoveProgressPanel(Panel panel)
        {
            mProgressPanel.Children.Remove(panel);
        }

        void IWorkspaceRefreshableView.RegisterViewForRepository(
            RepositorySpec repSpec,
            ViewType viewType,
            IRefreshableView refreshableView,
            IDisposable disposable)
        {
            // Views for any other repository are ignored; only views matching the open workspace's
            // repository are added to mViewHost.
            RepositorySpec currentRepSpec = PlasticGui.Plastic.API.GetRepositorySpec(mCurrentWkInfo);

            if (!repSpec.Equals(currentRepSpec))
                return;

            mViewHost.AddRefreshableView(viewType, refreshableView);
        }

        void IWorkspaceRefreshableView.UnregisterViewForRepository(
            RepositorySpec repSpec,
            ViewType viewType,
            IRefreshableView refreshableView,
            IDisposable disposable)
        {
            // Mirrors registration: removal happens only for the current workspace's repository.
            RepositorySpec currentRepSpec = PlasticGui.Plastic.API.GetRepositorySpec(mCurrentWkInfo);

            if (!repSpec.Equals(currentRepSpec))
                return;

            mViewHost.RemoveRefreshableView(viewType, refreshableView);
        }

        IRefreshView IWorkspaceRefreshableView.GetRefreshViewForRepository(
            RepositorySpec repSpec)
        {
            // Returns null for any other repository, so callers receive the view host only for the
            // open workspace's repository.
            RepositorySpec currentRepSpec = PlasticGui.Plastic.API.GetRepositorySpec(mCurrentWkInfo);

            if (!repSpec.Equals(currentRepSpec))
                return null;

            return mViewHost;
        }

        void ShowUpdateReportButton_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so only an explicit true shows the panel; false or
            // null hides it and restores the show label.
            if (mShowUpdateReportToggleButton.IsChecked == true)
            {
                mShowUpdateReportToggleButton.Content =
                    PlasticLocalization.GetString(PlasticLocalization.Name.HideUpdateReportButton);
                mUpdateReportPanel.Show();
            }
            else
            {
                mShowUpdateReportToggleButton.Content =
                    PlasticLocalization.GetString(PlasticLocalization.Name.ShowUpdateReportButton);
                mUpdateReportPanel.Hide();
            }
        }

        void InitializeWorkspaceModeNotification()
        {
            // Built with mCurrentWkInfo, which is still null when BuildComponents calls this
            // method. OpenWorkspace later calls SetWorkspace on this updater with the actual
            // workspace.
            mWorkspaceModeNotificationUpdater = WorkspaceModeNotificationUpdater.BuildForGluon(
                mCurrentWkInfo,
                mWorkspaceModeNotification,
                PlasticTimerBuilder.Get());

            mWorkspaceModeNotificationUpdater.Start();
        }

        void InitializePendingChangesUpdater(
            WorkspaceInfo wkInfo,
            IUpdatePendingChanges updatePendingChanges,
            Tabbar tabbar)
        {
            // The same tracker instance goes to the pending changes updater and to the tab bar
            // below.
            mNewChangesInWk = NewChangesInWk.Build(
                wkInfo,
                new BuildWorkspacekIsRelevantNewChange());

            mPendingChangesUpdater = new PendingChangesUpdater(
                wkInfo,
                mNewChangesInWk,
                PlasticTimerBuilder.Get(),
                tabbar,
                new CalculatePendingChanges(),
                updatePendingChanges);

            tabbar.SetNewChangesInWk(mNewChangesInWk);
            tabbar.SetPendingChangesUpdater(mPendingChangesUpdater);

            // Started as soon as it is created; window deactivation and activation later stop and
            // start it.
            mPendingChangesUpdater.Start();
        }

        void InitializeIncomingChangesUpdater(
            WorkspaceInfo wkInfo,
            IncomingChangesNotificationPanel incomingChangesNotificationPanel,
            Tabbar tabbar,
            ICalculateIncomingChanges calculateIncomingChanges)
        {
            mIncomingChangesUpdater = new IncomingChangesUpdater(
              wkInfo,
              PlasticTimerBuilder.Get(),
              tabbar,
              calculateIncomingChanges,
              incomingChangesNotificationPanel);

            // The tab bar gets the updater before Start, so it is wired before the first update
            // runs.
            tabbar.SetIncomingChangesUpdater(mIncomingChangesUpdater);

            mIncomingChangesUpdater.Start();
        }

        void InitializeShelvedChangesUpdater(
            WorkspaceInfo wkInfo,
            ShelvedChangesNotificationPanel shelvedChangesNotificationPanel,
            Tabbar tabBar)
        {
            mShelvedChangesUpdater = new ShelvedChangesUpdater(
                wkInfo,
                PlasticTimerBuilder.Get(),
                null,
                new CalculateShelvedChanges(new BaseCommandsImpl()),
                shelvedChangesNotificationPanel);

            // Wires the notification panel to the tab bar, the updater and the view host before
            // the updater starts.
            shelvedChangesNotificationPanel.Initialize(
                tabBar,
                mShelvedChangesUpdater,
                mViewHost);

            mShelvedChangesUpdater.Start();
        }

        void DisposeAllViews()
        {
            // Only registered views that implement IDisposable are disposed; other views are
            // skipped.
            foreach (IDisposable disposableView in
                    mViewHost.GetAllViews().OfType<IDisposable>())
            {
                disposableView.Dispose();
            }
        }

        void BuildComponents()
        {
            mUpdateReportPanel = new UpdateReportPanel(this);

            mWorkspaceModeNotification = WorkspaceModeNotification.BuildForGluon(this);
            // Starts hidden.
            mWorkspaceModeNotification.IsVisible = false;

            InitializeWorkspaceModeNotification();

            // create this before creating the tabs
            mProgressOperationHandler = new ProgressOperationHandler(this);

            mTabbarContainer = new Panel();

            mProgressPanel = new StackPanel();

            DockPanel mainView = new DockPanel();

            // Puts the mode notification, the tab bar container, and the progress and update
            // report panels into one dock panel that fills this panel.
            mainView.AddChildren(
                new Control[] { mWorkspaceModeNotification },
                null,
                mTabbarContainer,
                null,
                new Control[] { mProgressPanel, mUpdateReportPanel },
                DockPanelChildrenOrder.BySize);

            Children.Add(mainView);

            // The notification bar updater is built only on cloud edition. Elsewhere
            // mNotificationBarUpdater stays null, which is why OpenWorkspace and Dispose use
            // null-conditionals on it.
            if (!Codice.Client.Common.EditionToken.IsCloudEdition())
                return;

            mNotificationBarUpdater = new NotificationBarUpdater(
                mStatusBar,
                mRestApi,
                PlasticTimerBuilder.Get(),
                new NotificationBarUpdater.NotificationBarConfig(),
                CodiceApp.EventTracking.BuildEventModel.CurrentApplicationString,
                CodiceApp.ApplicationVersion.GetExecutingAssemblyVersionString(),
                CodiceApp.EventTracking.Plastic.BuildEvent.CurrentPlatform.ToString());

            mNotificationBarUpdater.Start();
        }

        static void ReplaceTabbar(
            Panel content,
            Tabbar currentWorkspaceView,
            Tabbar oldWorkspaceView)
        {
            // Wraps the swap in BeginInit and EndInit. The new tab bar is added before the old one
            // is removed, and the old one is disposed only after it leaves the container. On the
            // first open the old one is null, so the disposal is skipped.
            content.BeginInit();

            content.Children.Add(currentWorkspaceView);
            content.Children.Remove(oldWorkspaceView);

            content.EndInit();

            oldWorkspaceView?.Dispose();
        }

        /// <summary>
        /// Replaced on each OpenWorkspace; null until the first workspace is opened.
        /// </summary>
        Tabbar mTabbar;
        Panel mTabbarContainer;
        /// <summary>
        /// Null until OpenWorkspace assigns it; the repository checks and the updaters read it.
        /// </summary>
        WorkspaceInfo mCurrentWkInfo;

        UpdateReportPanel mUpdateReportPanel;
        WorkspaceModeNotification mWorkspaceModeNotification;
        WorkspaceModeNotificationUpdater mWorkspaceModeNotificationUpdater;

        ProgressOperationHandler mProgressOperationHandler;

        INewChangesInWk mNewChangesInWk;
        PendingChangesUpdater mPendingChangesUpdater;

        IncomingChangesUpdater mIncomingChangesUpdater;

        ShelvedChangesUpdater mShelvedChangesUpdater;

        /// <summary>
        /// Null until the first update report arrives; it is created once and then reused.
        /// </summary>
        ToggleButton mShowUpdateReportToggleButton;
        Panel mUpdateReportButtonSeparator;

        StackPanel mProgressPanel;

        NotificationBarUpdater mNotificationBarUpdater;

        readonly WorkspaceTopbar mWorkspaceTopbar;
        readonly GluonWindow mWindow;
        readonly WindowStatusBar mStatusBar;
        readonly PlasticAvalonia.WorkspaceWindow.Views.Merge.XMergeLauncher.IWindowHandler mMergeWindowHandler;
        readonly GuiHelpEvents mGuiHelpEvents;
        readonly ICalculateIncomingChanges mCalculateIncomingChanges;
        /// <summary>
        /// Shared registry of refreshable views. Views are added and removed here through
        /// IWorkspaceRefreshableView, and DisposeAllViews disposes those that are disposable.
        /// </summary>
        readonly ViewHost mViewHost = new();
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new();
        readonly IPlasticWebRestApi mRestApi;
    }
}
