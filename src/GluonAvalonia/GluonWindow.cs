/*
 * Main application window that swaps its central area between a home panel (repositories and
 * workspaces) and a workspace panel, surrounded by a fixed banner, top bar and status bar. The
 * constructor restores saved size and position, hooks window events, builds the fixed layout, then
 * starts the new-version updater. OpenWorkspace and ShowHomePanel both replace the single child of
 * mContent through ReplaceView, and the visibility checks test that child, so shortcuts,
 * activation and refresh reach only the panel on screen. mCurrentWkInfo is the shared state: it
 * drives the title and the top bar back button, and is cleared when delete listeners report that
 * workspace or its repository gone. Closing asks for confirmation while an operation runs, saves
 * the window configuration, then releases every component.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Platform.Storage;
using Avalonia.Threading;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.Client.Common.WebApi;
using Codice.Client.Common.Threading;
using Codice.Utils;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Diff;
using static PlasticGui.WorkspaceWindow.Home.Repositories.RepositoryOperations;
using static PlasticGui.WorkspaceWindow.Home.Workspaces.WorkspaceOperations;
using PlasticGui.Gluon.WorkspaceWindow;
using PlasticGui.Gluon.WorkspaceWindow.CheckIncomingChanges;
using PlasticGui.NewVersion;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using AppUiFramework.Threading;
using AppUiFramework.Controls;
using AppUiFramework.Controls.Notifications;
using AppUiFramework.Controls.DialogHostAvalonia;

using CodiceApp;

using PlasticAvalonia;
using PlasticAvalonia.Ui;
using PlasticAvalonia.NewVersion;
using PlasticAvalonia.Home;
using PlasticAvalonia.Preferences;
using PlasticAvalonia.WorkspaceWindow.Banner;
using PlasticAvalonia.WorkspaceWindow.Topbar;

using GluonAvalonia.WorkspaceWindow;
using static GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.ProcessFilePlasticLink;

namespace GluonAvalonia
{
    /// <summary>
    /// Implements the container and listener interfaces itself, so the top bar, home panel and
    /// workspace dialogs call back into this window instead of holding separate handlers.
    /// </summary>
    internal class GluonWindow : PlasticWindowBase,
        IRegisterDiffWindows,
        IWorkspaceWindow,
        IOpenWorkspace,
        Topbar.IHomeContainer,
        HomePanel.ITopbarContainer,
        IDeleteWorkspacesListener,
        IDeleteRepositoriesListener
    {
        /// <summary>
        /// Created in OnApplyTemplate, so this returns null until the window template has been
        /// applied.
        /// </summary>
        internal WindowNotificationControl WindowNotificationControl { get { return mWindowNotificationControl; } }
        internal WorkspacePanel WorkspacePanel { get { return mWorkspacePanel; } }
        internal HomePanel HomePanel { get { return mHomePanel; } }
        internal WorkspaceInfo WorkspaceInfo { get { return mCurrentWkInfo; } }
        internal Topbar Topbar { get { return mTopbar; } }
        internal DialogHost DialogHost { get { return mDialogHost; } }

        /// <summary>
        /// Order matters: BuildComponents must run before the notification logic is built, because
        /// that logic takes the top bar options button and the status bar download bar, which exist
        /// only after BuildComponents.
        /// </summary>
        internal GluonWindow(
            IPlasticWebRestApi restApi,
            PlasticAvalonia.LaunchWindow.IWindowHandler launchWindowHandler,
            PlasticAvalonia.WorkspaceWindow.Views.Merge.XMergeLauncher.IWindowHandler mergeWindowLauncher,
            PlasticAvalonia.WorkspaceWindow.Topbar.OptionsContextMenuButton.IWindowHandler optionsContextMenuWindowHandler,
            PlasticAvalonia.Preferences.PreferencesWindow.IWindowHandler preferencesWindowHandler,
            NewVersionNotificationLogic.IApplicationCloser applicationCloser,
            ICalculateIncomingChanges calculateIncomingChanges,
            PingEventLoop pingEventLoop,
            GuiHelpEvents guiHelpEvents)
            : base(
                PlasticWindowBase.ZoomResizeBehaviour.PreventZoom)
        {
            mRestApi = restApi;
            mLaunchWindowHandler = launchWindowHandler;
            mMergeWindowLauncher = mergeWindowLauncher;
            mPreferencesWindowHandler = preferencesWindowHandler;
            mCalculateIncomingChanges = calculateIncomingChanges;
            mPingEventLoop = pingEventLoop;
            mGuiHelpEvents = guiHelpEvents;

            InitializeWindow();
            BuildComponents(optionsContextMenuWindowHandler);

            mNewVersionUpdater = new NewVersionUpdater(
                restApi,
                PlasticTimerBuilder.Get());

            mNewVersionNotificationLogic = new NewVersionNotificationLogic(
                mTopbar.OptionsContextMenuButton,
                mStatusBar.DownloadNewVersionBar,
                applicationCloser,
                mNewVersionUpdater,
                NewVersionNotificationLogic.AppToStartAfterUpgrade.Gluon,
                DownloadTask.Get());

            // The updater is started only after the notification logic has been constructed around
            // it.
            mNewVersionUpdater.Start();
        }

        /// <summary>
        /// Does nothing when no workspace has been opened yet; any exception from switching views
        /// goes to the shared handler instead of reaching the caller.
        /// </summary>
        public void Changesets()
        {
            try
            {
                mWorkspacePanel?.ShowView(ViewType.ChangesetsView);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Comparing with true turns a missing workspace panel (null result) into false.
        /// </summary>
        public bool CheckOperationInProgress()
        {
            return mWorkspacePanel?.CheckOperationInProgress() == true;
        }

        /// <summary>
        /// Opens a workspace in this window, reusing one workspace panel for every workspace opened
        /// over the window's life; the incoming changes view is the default.
        /// </summary>
        internal void OpenWorkspace(
            WorkspaceInfo wkInfo,
            ViewType viewToShow = ViewType.IncomingChangesView)
        {
            // Ignore rules are set up before any view of the workspace is built or loaded.
            InitIgnoredRules.ForWorkspace(wkInfo);

            mCurrentWkInfo = wkInfo;
            SetTitle(wkInfo);

            // Clearing the content first removes whichever panel was shown while the workspace
            // loads; the workspace panel is created only on the first open.
            ReplaceView(mContent, null);
            if (mWorkspacePanel == null)
                mWorkspacePanel = new WorkspacePanel(
                    this, mRestApi, mTopbar, mStatusBar,
                    mMergeWindowLauncher, mGuiHelpEvents,
                    mCalculateIncomingChanges);
            mWorkspacePanel.WorkspaceTopbar.SetLoadingForWorkspace(wkInfo);

            // The progress message covers only the metadata upgrade call, which runs on this
            // thread; passing null afterwards clears it.
            mStatusBar.SetStatusBarMessage(new NotifyStatusBar.Message(
                NotifyStatusBar.Message.Type.Progress,
                PlasticLocalization.GetString(PlasticLocalization.Name.StatusBarLoadingRepository)));
            PlasticGui.Plastic.API.UpgradeWorkspaceMetadataAfterOrgUnificationNeeded(wkInfo);
            mStatusBar.SetStatusBarMessage(null);

            // The panel is loaded before it is put back into the content area, so it appears
            // already filled.
            mWorkspacePanel.OpenWorkspace(
                wkInfo, viewToShow, mPreferencesWindowHandler);
            ReplaceView(mContent, mWorkspacePanel);

            mPingEventLoop?.SetWorkspace(wkInfo);

            // Marks the workspace in the home sidebar, if the home panel exists, and shows the
            // back button so the user can return here from home.
            OnHomeSelectionDataChanged(wkInfo);

            mBanner.ShowForWorkspace(wkInfo);
            mTopbar.SetWorkspace(wkInfo);
            mTopbar.ShowForWorkspaceView();
        }

        internal HomePanel OpenHome()
        {
            return ShowHomePanel(ViewType.None);
        }

        /// <summary>
        /// The notification control is bound to this window once its template exists; it shows at
        /// most three items at a time, offset 17 pixels from the bottom edge.
        /// </summary>
        protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
        {
            base.OnApplyTemplate(e);
            mWindowNotificationControl = new WindowNotificationControl(this);
            mWindowNotificationControl.MaxItems = 3;
            mWindowNotificationControl.Margin = new Thickness(0, 0, 0, 17);
        }

        /// <summary>
        /// Opens preferences on the diff and merge tab unless another tab is asked for.
        /// </summary>
        internal void LaunchPreferencesWindow(
            PreferencesToolbarArea.TabItem tabToSelect = PreferencesToolbarArea.TabItem.DiffAndMerge)
        {
            PreferencesWindow.ShowAsync(mRestApi,
                PlasticGui.PlasticFlavor.Gluon, tabToSelect,
                this, mPreferencesWindowHandler, null);
        }

        internal void LaunchAboutWindow()
        {
            AboutWindow.ShowAsync(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.GluonMenuItem),
                this);
        }

        internal void ShowNewVersionDialog()
        {
            NewVersionDialog.ShowAsync(
                mStatusBar,
                mNewVersionNotificationLogic,
                mNewVersionUpdater,
                this);
        }

        /// <summary>
        /// "Visible" here means being the current child of mContent, not the control's IsVisible
        /// property.
        /// </summary>
        internal bool IsHomePanelVisible()
        {
            return IsPanelVisible(mHomePanel, mContent);
        }

        internal bool IsWorkspacePanelVisible()
        {
            return IsPanelVisible(mWorkspacePanel, mContent);
        }

        /// <summary>
        /// Repositories and Workspaces always route to the home panel; every other view is ignored
        /// unless the workspace panel is the shown content, so a view shortcut pressed on the home
        /// screen does nothing.
        /// </summary>
        internal void ShowView(ViewType viewType)
        {
            if (viewType == ViewType.Repositories ||
                viewType == ViewType.Workspaces)
            {
                ShowHomePanel(viewType);
                return;
            }

            if (!IsWorkspacePanelVisible())
                return;

            WorkspacePanel.ShowView(viewType);
        }

        /// <summary>
        /// The home panel is created once, with the workspace and workspace panel current at that
        /// moment. The back button shows only while a workspace is open. When home is already
        /// shown, the requested view is still applied but the title reset, content swap and focus
        /// move are skipped.
        /// </summary>
        internal HomePanel ShowHomePanel(ViewType viewType = ViewType.None)
        {
            mTopbar.ShowForHomeView();

            if (mHomePanel == null)
                mHomePanel = new HomePanel(
                    this, mStatusBar, this, mRestApi, mCurrentWkInfo, this, this, this, null,
                    PlasticGui.PlasticFlavor.Gluon, mWorkspacePanel);
            mTopbar.BackButton.IsVisible = mCurrentWkInfo != null;

            if (viewType != ViewType.None)
                mHomePanel.ShowView(viewType);

            if (IsHomePanelVisible())
                return mHomePanel;

            SetDefaultTitle();

            ReplaceView(mContent, mHomePanel);

            mHomePanel.SetKeyboardFocusToFirstControl();

            return mHomePanel;
        }

        /// <summary>
        /// Removes this window from the window handler's registration once it has closed.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            WindowHandler.UnregisterGluonWindow();
        }

        /// <summary>
        /// The preferences shortcut is checked here in addition to the shortcuts handled by
        /// Window_KeyDown.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (GetPlasticShortcut.ForAppMenuPreferences().Matches(e))
                LaunchPreferencesWindow();

            base.OnKeyDown(e);
        }

        void IOpenWorkspace.OpenWorkspace(WorkspaceInfo wkInfo)
        {
            OpenWorkspace(wkInfo);
        }

        void IOpenWorkspace.OpenWorkspace(WorkspaceInfo wkInfo, ViewType viewToShow)
        {
            OpenWorkspace(wkInfo, viewToShow);
        }

        /// <summary>
        /// Opens on the incoming changes view, the same view OpenWorkspace uses by default.
        /// </summary>
        void IOpenWorkspace.OpenWorkspaceAndUpdate(WorkspaceInfo wkInfo)
        {
            OpenWorkspace(wkInfo, ViewType.IncomingChangesView);
        }

        /// <summary>
        /// Opening by path goes to the launch handler rather than this window, with an empty trace
        /// span.
        /// </summary>
        void IOpenWorkspace.LaunchWorkspaceWindow(
            string wkPath,
            bool shouldCloseOtherWorkspaceWindows)
        {
            mLaunchWindowHandler.OpenWorkspace(
                wkPath, shouldCloseOtherWorkspaceWindows, TraceTimer.Span.Empty);
        }

        void IOpenWorkspace.ShowWorkspacesView()
        {
            ShowHomePanel(ViewType.Workspaces);
        }

        void IOpenWorkspace.ShowRepositoriesView()
        {
            ShowHomePanel(ViewType.Repositories);
        }

        /// <summary>
        /// Back from home: restores the workspace title and panel. SetTitle reads the workspace
        /// name, so mCurrentWkInfo is expected to be set here; the back button leading here is
        /// hidden whenever it is cleared.
        /// </summary>
        void Topbar.IHomeContainer.HideHomePanel()
        {
            SetTitle(mCurrentWkInfo);
            ReplaceView(mContent, mWorkspacePanel);
            mTopbar.ShowForWorkspaceView();
        }

        void Topbar.IHomeContainer.ShowHomePanel()
        {
            ShowHomePanel();
        }

        bool Topbar.IHomeContainer.IsHomePanelVisible()
        {
            return IsHomePanelVisible();
        }

        /// <summary>
        /// Lets the home panel show or hide the top bar without swapping the content area.
        /// </summary>
        void HomePanel.ITopbarContainer.ShowTopbar()
        {
            mTopbar.IsVisible = true;
        }

        void HomePanel.ITopbarContainer.HideTopbar()
        {
            mTopbar.IsVisible = false;
        }

        /// <summary>
        /// The list is locked for each access; removing a window that was never added is a no-op.
        /// </summary>
        void IRegisterDiffWindows.RemoveDiffWindow(IDiffWindow diffWindow)
        {
            lock (mDiffWindows)
            {
                if (!mDiffWindows.Contains(diffWindow))
                    return;

                mDiffWindows.Remove(diffWindow);
            }
        }

        /// <summary>
        /// Duplicates are ignored, so each diff window is held at most once.
        /// </summary>
        void IRegisterDiffWindows.AddDiffWindow(IDiffWindow diffWindow)
        {
            lock (mDiffWindows)
            {
                if (mDiffWindows.Contains(diffWindow))
                    return;

                mDiffWindows.Add(diffWindow);
            }
        }

        /// <summary>
        /// The title is only rebuilt while a workspace is open.
        /// </summary>
        void IWorkspaceWindow.UpdateTitle() { if (mCurrentWkInfo != null) SetTitle(mCurrentWkInfo); }

        void IWorkspaceWindow.RefreshView(ViewType viewType) { mWorkspacePanel?.ViewHost.RefreshView(viewType); }

        void IWorkspaceWindow.FocusWorkspaceExplorerPath(string itemPath, string changeset)
        {
            if (mWorkspacePanel == null)
                return;
            mWorkspacePanel.FocusWorkspaceExplorerPath(itemPath, changeset);
        }

        /// <summary>
        /// Reacts only when the open workspace is among the deleted ones: it forgets the workspace
        /// and hides the back button, so home can no longer return to it. The workspace panel
        /// itself is left as it is.
        /// </summary>
        void IDeleteWorkspacesListener.OnDeleteWorkspaces(IList<WorkspaceInfo> wkInfos)
        {
            if (mCurrentWkInfo == null)
                return;

            bool areCurrentWkDeleted = false;
            foreach (WorkspaceInfo wkInfo in wkInfos)
            {
                if (wkInfo.Equals(mCurrentWkInfo))
                {
                    areCurrentWkDeleted = true;
                    break;
                }
            }

            if (!areCurrentWkDeleted)
                return;

            mCurrentWkInfo = null;
            mTopbar.BackButton.IsVisible = false;
        }

        /// <summary>
        /// Each deleted repository's spec is compared with the repository spec of the open
        /// workspace; a match forgets the workspace just as a workspace deletion does.
        /// </summary>
        void IDeleteRepositoriesListener.OnDeleteRepositories(IList<RepositoryInfo> repInfos)
        {
            if (mCurrentWkInfo == null)
                return;

            bool isCurrentRepWkParentDeleted = false;
            foreach (RepositoryInfo repInfo in repInfos)
            {
                if (repInfo.GetRepSpec().Equals(PlasticGui.Plastic.API.GetRepositorySpec(mCurrentWkInfo)))
                {
                    isCurrentRepWkParentDeleted = true;
                    break;
                }
            }

            if (!isCurrentRepWkParentDeleted)
                return;

            mCurrentWkInfo = null;

            mTopbar.BackButton.IsVisible = false;
        }

        /// <summary>
        /// Undoes InitializeWindow's event hooks, then disposes the top bar, status bar, both
        /// panels if created, the new-version objects and the drag-and-drop decorator. Called at
        /// the end of Window_Closing.
        /// </summary>
        private void Dispose()
        {
            mEventExceptionsCatcher.UnsetClosingEvent(this, Window_Closing);
            mEventExceptionsCatcher.UnsetActivatedEvent(this, Window_Activated);
            mEventExceptionsCatcher.UnsetDeactivatedEvent(this, Window_Deactivated);
            mEventExceptionsCatcher.UnsetKeyDownEvent(this, Window_KeyDown);

            mTopbar.Dispose();

            mStatusBar.Dispose();

            mWorkspacePanel?.Dispose();

            mHomePanel?.Dispose();

            mNewVersionNotificationLogic.Dispose();
            ((IDisposable)mNewVersionUpdater).Dispose();

            mDragDropWindowDecorator.Dispose();
        }

        /// <summary>
        /// Activation is forwarded only to the panel currently in the content area.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            if (IsWorkspacePanelVisible())
                mWorkspacePanel.OnGluonWindowActivated();

            if (IsHomePanelVisible())
                mHomePanel.Sidebar?.OnPlasticWindowActivated();
        }

        /// <summary>
        /// Deactivation reaches the workspace panel whenever it exists, even while home is shown.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            mWorkspacePanel?.OnGluonWindowDeactivated();
        }

        /// <summary>
        /// Every ViewType is tested against its shortcut for this flavor; types with no shortcut
        /// return null and are skipped, and each matching gesture triggers its own ShowView call.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs keyEvent)
        {
            if (GetPlasticShortcut.ForRefresh().Matches(keyEvent))
            {
                RefreshCurrentView();
            }

            foreach (ViewType viewType in Enum.GetValues(typeof(ViewType)))
            {
                KeyGesture shortcut = GetPlasticShortcut.ForShowView(viewType, PlasticGui.PlasticFlavor.Gluon);
                if (shortcut == null || !shortcut.Matches(keyEvent))
                    continue;
                ShowView(viewType);
            }
        }

        /// <summary>
        /// Refreshes only the view of the panel currently in the content area.
        /// </summary>
        private void RefreshCurrentView()
        {
            if (IsWorkspacePanelVisible())
                mWorkspacePanel.Tabbar.RefreshCurrentView();

            if (IsHomePanelVisible())
                mHomePanel.Sidebar?.RefreshCurrentView();
        }

        /// <summary>
        /// A cancelled close leaves the window open with nothing saved; otherwise the window layout
        /// is saved under its section, all configuration is written, and components are released.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            HandleRunningOperation(out bool cancel);

            if (cancel)
            {
                e.Cancel = true;
                return;
            }

            WindowConfiguration.SaveWindowConfig(
                this, PlasticGuiConfig.GetConfigFile(), GLUON_WINDOW_SECTION);

            ConfigurationManager.SaveAll();

            Dispose();
        }

        /// <summary>
        /// The question is asked only while an operation is in progress; if the user does not
        /// confirm, cancel becomes true and closing stops.
        /// </summary>
        private void HandleRunningOperation(out bool cancel)
        {
            cancel = false;

            if (!IsOperationInProgress())
                return;

            cancel = !GuiMessage.ShowQuestion(
                PlasticLocalization.GetString(PlasticLocalization.Name.MainGluon),
                PlasticLocalization.GetString(PlasticLocalization.Name.YouHaveOperationInProgress),
                PlasticLocalization.GetString(PlasticLocalization.Name.No));
        }

        /// <summary>
        /// Also called when a workspace is opened, which is why the back button is shown
        /// unconditionally here.
        /// </summary>
        private void OnHomeSelectionDataChanged(WorkspaceInfo wkInfo)
        {
            mHomePanel?.Sidebar?.SetSelection(wkInfo);
            mTopbar.BackButton.IsVisible = true;
        }

        private bool IsOperationInProgress()
        {
            return mWorkspacePanel?.IsOperationInProgress() == true;
        }

        /// <summary>
        /// Builds "name - app name (version)"; for a workspace named wk1 the title reads "wk1 -
        /// &lt;localized app name&gt; (&lt;assembly version&gt;)".
        /// </summary>
        private void SetTitle(WorkspaceInfo wkInfo)
        {
            string repName = wkInfo.Name;
            string appName = PlasticLocalization.GetString(PlasticLocalization.Name.GluonMenuItem);
            string appVersion = ApplicationVersion.GetExecutingAssemblyVersion().ToString();
            Title = $"{repName} - {appName} ({appVersion})";
        }

        /// <summary>
        /// Used whenever no workspace is shown: at startup and when switching to the home panel.
        /// </summary>
        private void SetDefaultTitle()
        {
            string appName = "Gluon";
            string appVersion = ApplicationVersion.GetExecutingAssemblyVersion().ToString();
            Title = appName + " (" + appVersion + ")";
        }

        /// <summary>
        /// Saved size and position are read from the window section, with 1300 by 800 as defaults;
        /// the minimum size is 1050 by 500. Events are hooked through the exception catcher so
        /// Dispose can unhook the same handlers.
        /// </summary>
        private void InitializeWindow()
        {
            Icon = PlasticImages.GetApplicationWindowIcon();
            SetDefaultTitle();

            WindowConfiguration.LoadWindowConfig(
                this,
                DEFAULT_WIDTH,
                DEFAULT_HEIGHT,
                PlasticGuiConfig.GetConfigFile(),
                GLUON_WINDOW_SECTION);

            MinWidth = 1050;
            MinHeight = 500;

            mEventExceptionsCatcher.SetClosingEvent(this, Window_Closing);
            mEventExceptionsCatcher.SetActivatedEvent(this, Window_Activated);
            mEventExceptionsCatcher.SetDeactivatedEvent(this, Window_Deactivated);
            mEventExceptionsCatcher.SetKeyDownEvent(this, Window_KeyDown);

            KeyBindings.Add(new KeyBinding { Gesture = GetPlasticShortcut.ForZoomReset, Command = ZoomHandler.ZoomResetCommand });
            KeyBindings.Add(new KeyBinding { Gesture = GetPlasticShortcut.ForZoomIn, Command = ZoomHandler.ZoomInCommand });
            // The zoom in key with Shift added also zooms in, alongside the plain zoom in gesture.
            KeyBindings.Add(new KeyBinding
            {
                Gesture = new KeyGesture(
                    GetPlasticShortcut.ForZoomIn.Key, GetPlasticShortcut.ForZoomIn.KeyModifiers | KeyModifiers.Shift),
                Command = ZoomHandler.ZoomInCommand
            });
            KeyBindings.Add(new KeyBinding { Gesture = GetPlasticShortcut.ForZoomOut, Command = ZoomHandler.ZoomOutCommand });
        }

        /// <summary>
        /// Layout: banner and top bar as header, the overlay progress control wrapping mContent
        /// filling the middle, and the status bar docked at the bottom. The dialog host wraps
        /// everything so dialogs cover the whole window; clicking outside a dialog closes it.
        /// </summary>
        private void BuildComponents(
            PlasticAvalonia.WorkspaceWindow.Topbar.OptionsContextMenuButton.IWindowHandler optionsContextMenuWindowHandler)
        {
            mTopbar = new Topbar(
                PlasticGui.PlasticFlavor.Gluon,
                optionsContextMenuWindowHandler,
                this);

            mBanner = new Banner();

            mStatusBar = WindowStatusBar.CreateForGluonWorkspaceWindow();

            mContent = new DockPanel();
            OverlayProgressControl overlayProgressControl = new OverlayProgressControl(mContent);

            DockPanel dockPanel = new DockPanel();
            dockPanel.AddChildren(
                CreateHeader(),
                contentToFill: overlayProgressControl,
                bottomDocked: mStatusBar);

            mDialogHost = new DialogHost();
            mDialogHost.CloseOnClickAway = true;
            mDialogHost.Content = dockPanel;
            Content = mDialogHost;

            // Progress for views is drawn by the overlay control that wraps the content area.
            mProgressControls = new ProgressControlsForViews(overlayProgressControl);

            mDragDropContentPanel = new DragDropContentPanel(
                this,
                this,
                mProgressControls,
                isViews: true);
            // Drag and drop on the window goes through CanDrop, OnDragEnter and OnDrop below.
            mDragDropWindowDecorator = new DragDropWindowDecorator(
                this,
                mDragDropContentPanel,
                CanDrop, OnDragEnter, OnDrop);
        }

        /// <summary>
        /// Banner docked on top of the top bar; its ZIndex is one higher, so the banner is drawn
        /// over the top bar.
        /// </summary>
        private Control CreateHeader()
        {
            DockPanel dockPanel = new DockPanel();

            mBanner.ZIndex = mTopbar.ZIndex + 1; // Banner over Topbar

            dockPanel.AddChildren(
                topDocked: mBanner,
                contentToFill: mTopbar);

            return dockPanel;
        }

        /// <summary>
        /// Keeps the notification layer sized to the whole window each time the bounds change;
        /// changes before the template is applied are ignored.
        /// </summary>
        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == BoundsProperty)
            {
                if (mWindowNotificationControl == null)
                    return;

                var bounds = (Rect)change.NewValue;
                mWindowNotificationControl.Width = bounds.Width;
                mWindowNotificationControl.Height = bounds.Height;
            }
        }

        /// <summary>
        /// A drop is accepted only when exactly one folder is dragged.
        /// </summary>
        private bool CanDrop(DragEventArgs e)
        {
            return e.IsSingleFolderSelection();
        }

        /// <summary>
        /// The dragged folder's full file system path is passed on; a drag without a folder is
        /// ignored.
        /// </summary>
        private void OnDragEnter(DragEventArgs e)
        {
            IStorageFolder folder = e.GetFirstFolder();
            if (folder == null)
                return;

            mDragDropContentPanel.OnDragEnter(
                FileSystemOperation.GetFullPath(folder.Path));
        }

        /// <summary>
        /// The Shift state at drop time is passed along with the folder path.
        /// </summary>
        private void OnDrop(DragEventArgs e)
        {
            IStorageFolder folder = e.GetFirstFolder();
            if (folder == null)
                return;

            mDragDropContentPanel.OnDrop(
                FileSystemOperation.GetFullPath(folder.Path),
                KeyboardEvents.IsShiftPressed(e),
                mRestApi);
        }

        /// <summary>
        /// Init brackets batch the clear and add into one update; a null control leaves the area
        /// empty.
        /// </summary>
        private static void ReplaceView(Panel contentPanel, Control controlToAdd)
        {
            contentPanel.BeginInit();

            contentPanel.Children.Clear();
            if (controlToAdd != null)
                contentPanel.Children.Add(controlToAdd);

            contentPanel.EndInit();
        }

        /// <summary>
        /// True only when the panel exists and is the current child of the content area.
        /// </summary>
        private static bool IsPanelVisible(Control childPanel, Panel contentPanel)
        {
            return childPanel != null &&
                contentPanel.Children.Contains(childPanel);
        }

        Banner mBanner;
        Topbar mTopbar;
        /// <summary>
        /// The single-child area that ReplaceView swaps between the home and workspace panels.
        /// </summary>
        DockPanel mContent;
        WindowStatusBar mStatusBar;
        WindowNotificationControl mWindowNotificationControl;
        HomePanel mHomePanel;
        WorkspacePanel mWorkspacePanel;
        /// <summary>
        /// The workspace shown in this window; null before the first open and after it or its
        /// repository is deleted.
        /// </summary>
        WorkspaceInfo mCurrentWkInfo;
        DialogHost mDialogHost;
        DragDropWindowDecorator mDragDropWindowDecorator;
        DragDropContentPanel mDragDropContentPanel;
        IProgressControls mProgressControls;

        /// <summary>
        /// Diff windows registered through IRegisterDiffWindows; every access is under a lock on
        /// this list.
        /// </summary>
        readonly List<IDiffWindow> mDiffWindows = new List<IDiffWindow>();
        readonly IPlasticWebRestApi mRestApi;
        readonly PlasticAvalonia.LaunchWindow.IWindowHandler mLaunchWindowHandler;
        readonly PlasticAvalonia.WorkspaceWindow.Views.Merge.XMergeLauncher.IWindowHandler mMergeWindowLauncher;
        readonly PlasticAvalonia.Preferences.PreferencesWindow.IWindowHandler mPreferencesWindowHandler;
        readonly ICalculateIncomingChanges mCalculateIncomingChanges;
        readonly GuiHelpEvents mGuiHelpEvents;
        readonly PingEventLoop mPingEventLoop;

        readonly PlasticGui.NewVersion.NewVersionUpdater.INewVersionUpdater mNewVersionUpdater;
        readonly NewVersionNotificationLogic mNewVersionNotificationLogic;

        /// <summary>
        /// Sets and unsets the window event handlers in InitializeWindow and Dispose.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// Default window size used when no saved configuration exists.
        /// </summary>
        const int DEFAULT_WIDTH = 1300;
        const int DEFAULT_HEIGHT = 800;

        /// <summary>
        /// Configuration section under which window size and position are loaded and saved.
        /// </summary>
        const string GLUON_WINDOW_SECTION = "gluonwindow";
    }
}
