/*
 * Keeps track of Gluon windows through a static application lifetime and acts as the one handler
 * behind many window interfaces: diff, merge, launch, app menu, main menu, new-version closing and
 * preferences. Launch requests get a GluonWindow from LaunchGluonWindow, which builds and then
 * shows it in two timed steps, or they reuse the first open window and close the others. They then
 * open home or a workspace in that window. Menu, preferences and about requests go to whichever
 * GluonWindow is active, and they do nothing when none is active. Every lookup reads
 * mApplicationLifetime.Windows, so the constructor or InitApplicationLifetimeForTesting must set
 * that field before any static member runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;

using AppUiFramework;

using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.Client.Common.WebApi;
using Codice.CM.Client.Differences.Merge;
using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Common.Threading;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.NewVersion;
using PlasticGui.WorkspaceWindow;
using GluonGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Views.Diff;
using GluonAvalonia.WorkspaceWindow;

using PlasticAvalonia;
using PlasticAvalonia.Home;
using PlasticAvalonia.Preferences;
using static PlasticAvalonia.Preferences.PreferencesToolbarArea;
using PlasticAvalonia.WorkspaceWindow;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.Merge;

using TabItem = PlasticAvalonia.Preferences.PreferencesToolbarArea.TabItem;

namespace GluonAvalonia
{
    internal class WindowHandler
        : DiffWindowLauncher.IWindowHandler,
        PlasticAvalonia.WorkspaceWindow.Topbar.OptionsContextMenuButton.IWindowHandler,
        XMergeLauncher.IWindowHandler,
        LaunchWindow.IWindowHandler,
        AppMenu.IWindowHandler,
        MainMenu.IMainMenuOperations,
        NewVersionNotificationLogic.IApplicationCloser,
        PreferencesWindow.IWindowHandler
    {
        /// <summary>
        /// When true, UnregisterGluonWindow skips its shutdown check, so tests can close windows
        /// without ending the lifetime.
        /// </summary>
        public static bool IsUnitTesting { get; set; }

        /// <summary>
        /// Lets tests set the shared static lifetime without building a WindowHandler; it replaces
        /// whatever a constructor stored.
        /// </summary>
        internal static void InitApplicationLifetimeForTesting(
            ClassicDesktopStyleApplicationLifetime applicationLifetime)
        {
            mApplicationLifetime = applicationLifetime;
        }

        /// <summary>
        /// Returns the first open window assignable to T, in Windows order, or default when none
        /// matches.
        /// </summary>
        internal static T GetWindowOfType<T>()
        {
            return mApplicationLifetime.Windows.OfType<T>().FirstOrDefault();
        }

        internal WindowHandler(
            PingEventLoop pingEventLoop,
            GuiHelpEvents guiHelpEvents,
            IPlasticWebRestApi restApi,
            IClassicDesktopStyleApplicationLifetime applicationLifetime)
        {
            mPingEventLoop = pingEventLoop;
            mGuiHelpEvents = guiHelpEvents;
            mRestApi = restApi;
            // This assigns a static field, so the lifetime passed to the most recently built
            // handler is the one that every static helper and every instance reads.
            mApplicationLifetime = applicationLifetime;
            // A single menu is built here and attached to each new GluonWindow in
            // LaunchGluonWindow, so all windows share it.
            mMainMenu = new PlasticAvalonia.MainMenu(
                this, PlasticFlavor.Teams);
        }

        void DiffWindowLauncher.IWindowHandler.SetMainWindowIfNotSet(
            Window window)
        {
            // The first window set as main window stays; later calls never replace it.
            if (mApplicationLifetime.MainWindow != null)
                return;

            mApplicationLifetime.MainWindow = window;
        }

        IPendingChangesUpdater DiffWindowLauncher.IWindowHandler.GetPendingChangesUpdater()
        {
            GluonWindow gluonWindow = GetActiveGluonWindow();

            // The null-conditional chain yields null when no Gluon window is active or its
            // workspace panel is null; the incoming and shelved getters below follow the same
            // pattern.
            return gluonWindow?.WorkspacePanel?.PendingChangesUpdater;
        }

        IIncomingChangesUpdater DiffWindowLauncher.IWindowHandler.GetIncomingChangesUpdater()
        {
            GluonWindow gluonWindow = GetActiveGluonWindow();

            return gluonWindow?.WorkspacePanel?.IncomingChangesUpdater;
        }

        IShelvedChangesUpdater DiffWindowLauncher.IWindowHandler.GetShelvedChangesUpdater()
        {
            GluonWindow gluonWindow = GetActiveGluonWindow();

            return gluonWindow?.WorkspacePanel?.ShelvedChangesUpdater;
        }

        IWorkspaceWindow DiffWindowLauncher.IWindowHandler.GetWorkspaceWindow()
        {
            return null;
        }

        /// <summary>
        /// Shuts down with exit code 0 once no GluonWindow is left in Windows; open windows of
        /// other types are not counted.
        /// </summary>
        internal static void UnregisterGluonWindow()
        {
            if (IsUnitTesting)
                return;

            if (GetOpenedGluonWindowsCount() == 0)
                mApplicationLifetime.Shutdown(0);
        }

        internal static void LaunchPreferencesWindow()
        {
            // Opens on the DiffAndMerge tab, and does nothing when no Gluon window is active.
            GetActiveGluonWindow()?.LaunchPreferencesWindow(
                TabItem.DiffAndMerge);
        }

        internal static void LaunchAboutWindow()
        {
            GetActiveGluonWindow()?.LaunchAboutWindow();
        }

        internal static void CloseApplication()
        {
            // ToList takes a snapshot first, because a closed window leaves the Windows collection
            // while the loop is still going.
            foreach (var window in mApplicationLifetime.Windows.ToList())
                window.Close();
        }

        internal static GluonWindow GetActiveGluonWindow()
        {
            // Only a focused GluonWindow counts, so when the app is in the background this returns
            // null and the forwarding members below do nothing.
            return mApplicationLifetime.Windows
                .OfType<GluonWindow>()
                .Where(w => w.IsActive)
                .FirstOrDefault();
        }

        internal static int GetOpenedGluonWindowsCount()
        {
            return mApplicationLifetime.Windows.OfType<GluonWindow>().Count();
        }

        /// <summary>
        /// These explicit interface members pass the call on to the static helpers above, so all
        /// menu sources behave the same way.
        /// </summary>
        void AppMenu.IWindowHandler.LaunchAboutWindow()
        {
            LaunchAboutWindow();
        }

        void AppMenu.IWindowHandler.LaunchPreferencesWindow()
        {
            LaunchPreferencesWindow();
        }

        void PlasticAvalonia.WorkspaceWindow.Topbar.OptionsContextMenuButton
            .IWindowHandler.LaunchPreferencesWindow()
        {
            LaunchPreferencesWindow();
        }

        bool AppMenu.IWindowHandler.HasActiveWorkspaceWindow()
        {
            return GetActiveGluonWindow() != null;
        }

        void PlasticAvalonia.WorkspaceWindow.Topbar.OptionsContextMenuButton
            .IWindowHandler.CloseApplication()
        {
            CloseApplication();
        }

        void PlasticAvalonia.WorkspaceWindow.Topbar.OptionsContextMenuButton
            .IWindowHandler.LaunchAboutWindow()
        {
            LaunchAboutWindow();
        }

        void PlasticAvalonia.WorkspaceWindow.Topbar.OptionsContextMenuButton
            .IWindowHandler.LaunchNewVersionWindow()
        {
            GetActiveGluonWindow()?.ShowNewVersionDialog();
        }

        void PreferencesWindow.IWindowHandler.LaunchPreferencesWindowInFirstActiveWindow(
            TabItem tabToSelect)
        {
            // Unlike the other preference paths, this one opens the window directly with the Gluon
            // flavor. Its owner is the active window of any type, or null when none is active, and
            // this handler is passed for callbacks such as RestartApp.
            PreferencesWindow.ShowAsync(
                mRestApi, PlasticFlavor.Gluon,
                tabToSelect, GetActiveWindow(), this);
        }

        void PreferencesWindow.IWindowHandler.RestartApp()
        {
            // All windows are closed before the new Gluon process starts. If starting it throws,
            // the exception goes to ExceptionsHandler, with the windows already closed.
            CloseApplication();

            try
            {
                ProcessExecutor.Execute(
                    GetProcessName.ForGluonX(), string.Empty, false);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(
                    nameof(WindowHandler),
                    ex);
            }
        }

        /// <summary>
        /// Close and preferences are always enabled. Other actions ask the current view of the
        /// active window's tab bar, or, when there is no such view or it lacks IMainMenuActions,
        /// are enabled exactly when an active Gluon window exists.
        /// </summary>
        bool MainMenu.IMainMenuOperations.IsEnabled(MainMenuAction action)
        {
            if (action == MainMenuAction.ApplicationClose)
                return true;

            if (action == MainMenuAction.OptionsPreferences)
                return true;

            MainMenu.IMainMenuActions actions =
                GetActiveGluonWindow()?.
                    WorkspacePanel?.
                    Tabbar.
                    CurrentView as MainMenu.IMainMenuActions;

            // Example: an active window whose current view does not implement IMainMenuActions
            // gives null, so the result is true; with no active window the result is false.
            return actions?.CanPerformAction(action) ??
                   GetActiveGluonWindow() != null;
        }

        void MainMenu.IMainMenuOperations.PerformAction(MainMenuAction action)
        {
            if (action == MainMenuAction.ApplicationClose)
            {
                // Close acts on the app's foreground window as reported by GetForegroundWindow,
                // which is not looked up through GetActiveGluonWindow.
                AppUiFramework.GetForegroundWindow.
                    ForApp(mApplicationLifetime)?.Close();
                return;
            }

            MainMenu.IMainMenuActions actions =
                GetActiveGluonWindow()?.
                    WorkspacePanel?.
                    Tabbar.
                    CurrentView as MainMenu.IMainMenuActions;

            // Other actions go only to the current view, and nothing happens when it does not
            // implement IMainMenuActions.
            actions?.PerformAction(action);
        }

        void MainMenu.IMainMenuOperations.ShowView(ViewType viewType)
        {
            GetActiveGluonWindow()?.ShowView(viewType);
        }

        /// <summary>
        /// While the home panel is showing, only the home and create-workspace views are enabled.
        /// With a workspace open, every view is enabled, and with no active Gluon window none is.
        /// </summary>
        bool MainMenu.IMainMenuOperations.IsEnabled(ViewType viewType)
        {
            GluonWindow gluonWindow = GetActiveGluonWindow();
            if (gluonWindow == null)
                return false;

            if (gluonWindow.IsHomePanelVisible())
            {
                return viewType == ViewType.HomeView ||
                       viewType == ViewType.CreateWorkspaceView;
            }

            return true;
        }

        Task XMergeLauncher.IWindowHandler.LaunchXMergeWindow(
            MergeToolInfo toolInfo,
            MergeInfo mergeInfo)
        {
            return XMergeAvalonia.XMergeWindowLauncher.LaunchDialogAsync(
                toolInfo,
                mergeInfo);
        }

        Task XMergeLauncher.IWindowHandler.LaunchBinMergeWindow(
            MergeToolInfo toolInfo)
        {
            return BinaryMergeAvalonia.BinaryMergeWindowLauncher.LaunchDialogAsync(
                toolInfo);
        }

        /// <summary>
        /// Passes the app's foreground window as the owner of the semantic merge launcher; the bool
        /// result comes from that launcher.
        /// </summary>
        public Task<bool> LaunchSemanticMergeWindow(
            MergeToolInfo toolInfo)
        {
            return SemanticMergeAvalonia.SemanticMergeLauncher.LaunchFromMergeToolInfo(
                GetForegroundWindow.ForApp(mApplicationLifetime), toolInfo);
        }

        /// <summary>
        /// Each launch request of this kind builds and shows a new GluonWindow instead of reusing
        /// one.
        /// </summary>
        Window LaunchWindow.IWindowHandler.OpenHome(
            AppUiFramework.Theme.TraceTimer.Span launchTimer)
        {
            GluonWindow gluonWindow = LaunchGluonWindow(
                launchTimer);

            gluonWindow.OpenHome();
            return gluonWindow;
        }

        void LaunchWindow.IWindowHandler.OpenCreateWorkspaceDialog(
            AppUiFramework.Theme.TraceTimer.Span launchTimer)
        {
            GluonWindow gluonWindow = LaunchGluonWindow(
                launchTimer);

            HomePanel homePanel = gluonWindow.OpenHome();
            // When the home panel has no sidebar, the dialog is simply not opened.
            homePanel.Sidebar?.OpenCreateWorkspaceDialog();
        }

        void LaunchWindow.IWindowHandler.CreateAndOpenWorkspace(
            RepositorySpec repSpec, AppUiFramework.Theme.TraceTimer.Span launchTimer)
        {
            GluonWindow gluonWindow = LaunchGluonWindow(
                launchTimer);

            HomePanel homePanel = gluonWindow.OpenHome();
            homePanel.Sidebar?.CreateAndOpenWorkspace(repSpec);
        }

        Window LaunchWindow.IWindowHandler.OpenWorkspace(
            string wkPath, ViewType viewToShow, bool shouldCloseOtherWorkspaceWindows,
            AppUiFramework.Theme.TraceTimer.Span launchTimer)
        {
            return OpenWorkspace(
                wkPath, viewToShow, shouldCloseOtherWorkspaceWindows, launchTimer);
        }

        Window LaunchWindow.IWindowHandler.OpenWorkspace(
            string wkPath, bool shouldCloseOtherWorkspaceWindows,
            AppUiFramework.Theme.TraceTimer.Span launchWorkspaceTimer)
        {
            // This overload defaults the view to WorkspaceView.
            return OpenWorkspace(
                wkPath, ViewType.WorkspaceView, shouldCloseOtherWorkspaceWindows,
                launchWorkspaceTimer);
        }

        Window LaunchWindow.IWindowHandler.OpenWorkspaceInNewWindow(
            WorkspaceInfo wkInfo, AppUiFramework.Theme.TraceTimer.Span launchTimer)
        {
            GluonWindow gluonWindow = LaunchGluonWindow(
                launchTimer);

            gluonWindow.OpenWorkspace(wkInfo, ViewType.WorkspaceView);

            return gluonWindow;
        }

        IEnumerable<Window> LaunchWindow.IWindowHandler.GetExistingWindows(
            AppUiFramework.Theme.TraceTimer.Span launchTimer)
        {
            return mApplicationLifetime.Windows.OfType<GluonWindow>();
        }

        Window LaunchWindow.IWindowHandler.OpenItemsView(
            string wkPath, bool shouldCloseOtherWorkspaceWindows,
            List<string> pathsToSelect,
            AppUiFramework.Theme.TraceTimer.Span launchTimer)
        {
            return OpenItemsView(
                wkPath, shouldCloseOtherWorkspaceWindows,
                pathsToSelect, launchTimer);
        }

        void LaunchWindow.IWindowHandler.Merge(
            string srcBranch, string dstBranch, string wkPath,
            AppUiFramework.Theme.TraceTimer.Span launchWorkspaceTimer)
        {
        }

        Window LaunchWindow.IWindowHandler.OpenAnnotate(
            string wkPath, string revisionSpec, string cmPath,
            AppUiFramework.Theme.TraceTimer.Span launchWorkspaceTimer)
        {
            return null;
        }

        /// <summary>
        /// Compares by reference against each window the lifetime currently lists.
        /// </summary>
        bool LaunchWindow.IWindowHandler.IsWindowOpened(Window window)
        {
            foreach (var openedWindow in mApplicationLifetime.Windows.OfType<Window>())
            {
                if (window == openedWindow)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Closes every Gluon window from a snapshot, then reports success only if none remain. A
        /// window whose close is cancelled, for example by a Closing handler, stays listed and
        /// makes the result false.
        /// </summary>
        bool NewVersionNotificationLogic.IApplicationCloser.Close()
        {
            var windows = new List<GluonWindow>(
                mApplicationLifetime.Windows.OfType<GluonWindow>());

            foreach (var window in windows)
                window.Close();

            return mApplicationLifetime.Windows.OfType<GluonWindow>().Count() == 0;
        }

        /// <summary>
        /// Gets the window first, then the workspace that contains wkPath. When there is none, it
        /// shows an error and returns null. Otherwise it records the workspace's client path as
        /// last opened before opening it in the window.
        /// </summary>
        GluonWindow OpenWorkspace(
            string wkPath, ViewType viewToShow,
            bool shouldCloseOtherWorkspaceWindows,
            AppUiFramework.Theme.TraceTimer.Span launchWorkspaceTimer)
        {
            GluonWindow gluonWindow = GetGluonWindow(
                shouldCloseOtherWorkspaceWindows,
                launchWorkspaceTimer);

            WorkspaceInfo wkInfo = PlasticGui.Plastic.API.GetWorkspaceFromPath(wkPath);
            if (wkInfo == null)
            {
                GuiMessage.ShowError(string.Format(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.CannotLoadWorkspaceExplorerViewNoWorkspace),
                    wkPath));
                return null;
            }

            PlasticGui.Plastic.ConfigAPI.SaveLastOpenedWorkspace(
                wkInfo.ClientPath);

            gluonWindow.OpenWorkspace(wkInfo, viewToShow);
            return gluonWindow;
        }

        GluonWindow OpenItemsView(
            string wkPath, bool shouldCloseOtherWorkspaceWindows,
            List<string> pathsToSelect,
            AppUiFramework.Theme.TraceTimer.Span launchWorkspaceTimer)
        {
            // ViewType.None opens the workspace without choosing a view, so the explorer view with
            // the given paths selected can be shown right after.
            GluonWindow gluonWindow = OpenWorkspace(
                wkPath,
                ViewType.None,
                shouldCloseOtherWorkspaceWindows,
                launchWorkspaceTimer);

            if (gluonWindow == null)
                return null;

            gluonWindow.WorkspacePanel.Tabbar.
                ShowWorkspaceExplorerView(pathsToSelect);
            return gluonWindow;
        }

        /// <summary>
        /// Without the close flag, a new window is always created. With it, the first existing
        /// GluonWindow is reused and the rest are closed, or a new one is created when none exists.
        /// Example: three windows open and the flag set means the first is kept, two are closed and
        /// none is created.
        /// </summary>
        GluonWindow GetGluonWindow(
            bool shouldCloseOtherWorkspaceWindows,
            AppUiFramework.Theme.TraceTimer.Span launchTimer)
        {
            if (!shouldCloseOtherWorkspaceWindows)
                return LaunchGluonWindow(
                    launchTimer);

            GluonWindow gluonWindow = GetExistingGluonWindow();
            if (gluonWindow == null)
                return LaunchGluonWindow(
                    launchTimer);

            CloseAllOtherGluonWindows(gluonWindow);
            return gluonWindow;
        }

        static GluonWindow GetExistingGluonWindow()
        {
            return mApplicationLifetime.Windows.OfType<GluonWindow>().FirstOrDefault();
        }

        static Window GetActiveWindow()
        {
            // Looks at windows of any type and returns the first active one in Windows order, or
            // null.
            return mApplicationLifetime.Windows.FirstOrDefault(w => w.IsActive);
        }

        /// <summary>
        /// The local gluonWindow is set in the first timed step and read in the second, so the
        /// construct step has to run before the show step.
        /// </summary>
        GluonWindow LaunchGluonWindow(
            AppUiFramework.Theme.TraceTimer.Span launchWorkspaceTimer)
        {
            GluonWindow gluonWindow = null;

            launchWorkspaceTimer.Add(
                "Construct gluon window",
                () =>
                {
                    // The handler itself is passed for five separate constructor parameters.
                    gluonWindow = new GluonWindow(
                        mRestApi,
                        this, this, this,
                        this, this,
                        PlasticGui.Plastic.API.GetCheckIncomingChangesCalculateIncomingChanges(),
                        mPingEventLoop,
                        mGuiHelpEvents);

                    // Attaches the shared main menu built in the constructor to this window.
                    NativeMenu.SetMenu(gluonWindow, mMainMenu.Menu);
                });

            launchWorkspaceTimer.Add(
                "Show gluon window",
                () => gluonWindow.Show());

            return gluonWindow;
        }

        void CloseAllOtherGluonWindows(GluonWindow windowNotToClose)
        {
            var windows = new List<GluonWindow>(
                mApplicationLifetime.Windows.OfType<GluonWindow>());

            foreach (var window in windows)
            {
                // Equals picks out the kept window; every other Gluon window in the snapshot is
                // closed.
                if (window.Equals(windowNotToClose))
                    continue;

                window.Close();
            }
        }

        /// <summary>
        /// Static, so it is shared by all instances and static helpers; it is null until a
        /// constructor or InitApplicationLifetimeForTesting sets it.
        /// </summary>
        static IClassicDesktopStyleApplicationLifetime mApplicationLifetime;

        readonly MainMenu mMainMenu;
        readonly IPlasticWebRestApi mRestApi;
        readonly GuiHelpEvents mGuiHelpEvents;
        readonly PingEventLoop mPingEventLoop;
    }
}
