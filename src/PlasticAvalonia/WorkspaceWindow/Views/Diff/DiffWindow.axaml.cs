/*
 * Hosts a diff view in its own top-level window with a status bar beneath it. The static entry
 * points gather the changeset or branch data needed, build DiffWindowParameters and end in Diff,
 * which constructs the window, attaches the view, shows it and focuses the tree. The window adds
 * itself to the diff-window registry on construction. On closing it runs the close callback, saves
 * its window configuration, unregisters and disposes the view, unless unsaved diff edits cancel
 * the close.
 */
using System.Threading.Tasks;

using Avalonia.Controls;

using AppUiFramework;
using AppUiFramework.Exceptions;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Diff;

using PlasticAvalonia.Diff;
using PlasticAvalonia.WorkspaceWindow.FindInFiles;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;

namespace PlasticAvalonia.WorkspaceWindow.Views.Diff
{
    /// <summary>
    /// Status messages from the embedded view reach this window through INotify.
    /// </summary>
    internal class DiffWindow :
        PlasticWindowBase,
        IDiffWindow,
        PlasticAvalonia.Ui.NotifyStatusBar.INotify
    {
        /// <summary>
        /// These accessors read through mDiffView, which is null until SetDiffView runs inside
        /// Diff, so they must not be used before then.
        /// </summary>
        internal PlasticAvalonia.Ui.NotificationPanel NotificationPanel
        {
            get { return mDiffView.NotificationPanel; }
        }

        internal TreeDataGrid DiffViewTree
        {
            get { return mDiffView.DiffTreeViewPanel.DiffViewTreeDataGrid; }
        }

        internal DiffToolbarArea DiffToolbarArea
        {
            get { return mDiffView.DiffToolbarArea; }
        }

        internal Control DiffChangesetListPanel
        {
            get { return mDiffView.DiffTreeViewPanel.ReviewChangesetByChangesetPanel; }
        }

        internal DiffTreeViewPanel DiffTreeViewPanel
        { 
            get { return mDiffView.DiffTreeViewPanel; }
        }

        internal FindInFilesResultsPanel FindInFilesResultsPanel
        { 
            get { return mDiffView.FindInFilesResultsPanel; }
        }

        internal DiffView DiffView 
        { 
            get { return mDiffView; }
        }

        /// <summary>
        /// Caches the title set through SetTitle, which IDiffWindow.Update can change later.
        /// </summary>
        internal string WindowTitle
        {
            get { return mTitle; }
        }

        /// <summary>
        /// Order matters: the view takes the window as its notification target, so the window is
        /// created first, then the view is attached before Show, and the tree is focused only once
        /// it exists. dataProvider is passed through to the view and is null by default.
        /// </summary>
        public static DiffWindow Diff(
            DiffWindowParameters parameters,
            IRefreshView refreshView,
            Codice.Client.BaseCommands.Differences.IDiffViewDataProvider dataProvider = null)
        {
            var diffWindow = new DiffWindow(parameters);

            DiffView diffView = PlasticAvalonia.WorkspaceWindow.Views.Diff.DiffView.
                CreateForDiffWindow(
                    parameters, 
                    refreshView,
                    new PlasticAvalonia.Ui.NotifyStatusBar(
                        PlasticGui.ViewType.DiffWindow, diffWindow),
                    diffWindow, 
                    dataProvider);

            diffWindow.SetDiffView(diffView);

            diffWindow.Show();

            diffWindow.DiffViewTree.FocusAsync();

            return diffWindow;
        }

        /// <summary>
        /// Loads both branches' head changesets through the waiter and opens the diff between them;
        /// progress is shown meanwhile and hidden on completion whether or not loading failed.
        /// </summary>
        internal static void DiffBranches(
            Codice.CM.Common.WorkspaceInfo wkInfo,
            Codice.CM.Common.RepositorySpec repSpec,
            IRegisterDiffWindows registerDiffWindows,
            IRefreshView refreshView,
            PlasticGui.WorkspaceWindow.IPendingChangesUpdater pendingChangesUpdater,
            PlasticGui.WorkspaceWindow.IIncomingChangesUpdater incomingChangesUpdater,
            PlasticGui.WorkspaceWindow.IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            IProgressControls progress,
            Codice.CM.Common.BranchInfo selectedBranch,
            Codice.CM.Common.BranchInfo targetBranch)
        {
            Codice.CM.Common.ChangesetInfo selectedBranchHead = null;
            Codice.CM.Common.ChangesetInfo targetBranchHead = null;

            progress.ShowProgress(PlasticGui.PlasticLocalization.GetString(
                PlasticGui.PlasticLocalization.Name.
                    LoadingChangesetInformationMessage));

            Codice.Client.Common.Threading.IThreadWaiter waiter =
                Codice.Client.Common.Threading.ThreadWaiter.GetWaiter();

            // The first delegate fills the two captured locals; the second runs afterwards and
            // reads them, or reads waiter.Exception if the load threw.
            waiter.Execute(
                delegate ()
                {
                    selectedBranchHead = PlasticGui.Plastic.API.GetChangesetInfoFromId(
                        repSpec, selectedBranch.Changeset);

                    targetBranchHead = PlasticGui.Plastic.API.GetChangesetInfoFromId(
                        repSpec, targetBranch.Changeset);
                },
                delegate ()
                {
                    progress.HideProgress();

                    // On failure the error is displayed and no window opens.
                    if (waiter.Exception != null)
                    {
                        Codice.Client.Common.Threading.ExceptionsHandler.DisplayException(
                            waiter.Exception);
                        return;
                    }

                    DiffWindowParameters parameters = DiffWindowParametersBuilder.Build(
                        wkInfo, repSpec,
                        registerDiffWindows,
                        pendingChangesUpdater,
                        incomingChangesUpdater,
                        shelvedChangesUpdater,
                        workspaceWindow,
                        selectedBranchHead,
                        targetBranchHead);

                    Diff(parameters, refreshView);
                });
        }

        /// <summary>
        /// Resolves the changeset id to its ChangesetInfo through the waiter, then opens a diff
        /// window for that changeset; unlike DiffBranches it shows no progress.
        /// </summary>
        internal static void LaunchChangesetDiffs(Codice.CM.Common.WorkspaceInfo wkInfo,
            Codice.CM.Common.RepositorySpec repSpec,
            IRegisterDiffWindows registerDiffWindows,
            IRefreshView refreshView,
            PlasticGui.WorkspaceWindow.IPendingChangesUpdater pendingChangesUpdater,
            PlasticGui.WorkspaceWindow.IIncomingChangesUpdater incomingChangesUpdater,
            PlasticGui.WorkspaceWindow.IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            long changesetId)
        {
            Codice.CM.Common.ChangesetInfo csetInfo = null;

            Codice.Client.Common.Threading.IThreadWaiter waiter =
                Codice.Client.Common.Threading.ThreadWaiter.GetWaiter(10);

            waiter.Execute(
                delegate ()
                {
                    csetInfo = PlasticGui.Plastic.API.GetChangesetInfoFromId(
                        repSpec, changesetId);
                },
                delegate ()
                {
                    if (waiter.Exception != null)
                    {
                        Codice.Client.Common.Threading.ExceptionsHandler.DisplayException(
                            waiter.Exception);
                        return;
                    }

                    DiffWindowParameters parameters = DiffWindowParametersBuilder.Build(
                        wkInfo, repSpec,
                        registerDiffWindows,
                        pendingChangesUpdater,
                        incomingChangesUpdater,
                        shelvedChangesUpdater,
                        workspaceWindow, csetInfo);

                    Diff(parameters, refreshView);
                });
        }

        /// <summary>
        /// Needs no server lookup, so it builds the parameters and opens the window directly.
        /// </summary>
        internal static void LaunchBranchDiffs(Codice.CM.Common.WorkspaceInfo wkInfo,
            Codice.CM.Common.RepositorySpec repSpec,
            IRegisterDiffWindows registerDiffWindows,
            IRefreshView refreshView,
            PlasticGui.WorkspaceWindow.IPendingChangesUpdater pendingChangesUpdater,
            PlasticGui.WorkspaceWindow.IIncomingChangesUpdater incomingChangesUpdater,
            PlasticGui.WorkspaceWindow.IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            Codice.CM.Common.BranchInfo branchInfo)
        {
            var parameters = DiffWindowParametersBuilder.Build(
                wkInfo, repSpec,
                registerDiffWindows,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceWindow, branchInfo);

            Diff(parameters, refreshView);
        }

        /// <summary>
        /// mRegisterDiffWindows must be assigned before SetActiveDiffWindow reads it, and
        /// BuildComponents must create mDiffViewContainer before SetDiffView can add to it.
        /// </summary>
        DiffWindow(DiffWindowParameters parameters)
            : base(PlasticWindowBase.ZoomResizeBehaviour.ResizeWindow)
        {
            mRegisterDiffWindows = parameters.RegisterDiffWindows;

            InitializeWindow(parameters.Title);
            BuildComponents();
            SetActiveDiffWindow();
        }

        void InitializeWindow(string title)
        {
            this.Icon = PlasticImages.GetApplicationWindowIcon();

            SetTitle(title);

            // Restores saved settings from the GUI config file under the diffwindow section,
            // passing 1200x600 as the default size; the same section is written when the window
            // closes.
            WindowConfiguration.LoadWindowConfig(
                this,
                DEFAULT_WIDTH, DEFAULT_HEIGHT,
                PlasticGuiConfig.GetConfigFile(),
                DIFF_WINDOW_SECTION);

            // Set after loading, so these minimums apply whatever size was restored.
            this.MinWidth = MIN_WINDOW_WIDTH;
            this.MinHeight = MIN_WINDOW_HEIGHT;

            mEventExceptionsCatcher.SetClosingEvent(this, DiffWindow_Closing);
        }

        void SetDiffView(DiffView diffView)
        {
            mDiffView = diffView;

            mDiffViewContainer.Children.Add(diffView);
        }

        /// <summary>
        /// Only one close callback is held; registering again replaces it.
        /// </summary>
        void IDiffWindow.RegisterCloseEvent(DiffWindowCloseEvent windowClosed)
        {
            mWindowCloseAction = windowClosed;
        }

        void IDiffWindow.UnregisterCloseEvent()
        {
            mWindowCloseAction = null;
        }

        void IDiffWindow.Update(DiffWindowParameters parameters)
        {
            SetTitle(parameters.Title);
            mDiffView.UpdateData(parameters);
        }

        /// <summary>
        /// Uses the async unsaved-changes handler, unlike the closing handler, which calls a
        /// synchronous overload on the viewer.
        /// </summary>
        async Task<bool> IDiffWindow.HasUnsavedChanges()
        {
            return await DiffUnsavedChangesHandler.HandleUnsavedChanges(this);
        }

        /// <summary>
        /// viewType is ignored: every message lands in this window's single status bar.
        /// </summary>
        void PlasticAvalonia.Ui.NotifyStatusBar.INotify.ShowMessage(
            PlasticGui.ViewType viewType,
            PlasticAvalonia.Ui.NotifyStatusBar.Message message)
        {
            mStatusBar.SetStatusBarMessage(message);
        }

        /// <summary>
        /// Unsaved diff edits cancel the close before anything else runs, so nothing is saved,
        /// unregistered or disposed in that case. Otherwise the steps run in order: close callback,
        /// pending comment, window configuration, registry removal and disposal.
        /// </summary>
        void DiffWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            DiffUnsavedChangesHandler.HandleUnsavedChanges(
                mDiffView.DiffViewer, out bool hasUnsavedChanges);

            if (hasUnsavedChanges)
            {
                e.Cancel = true;
                return;
            }

            if (mWindowCloseAction != null)
                mWindowCloseAction(
                    mRegisterDiffWindows,
                    this);

            mDiffView.CommentsPanel.HandleUnsavedComment();

            WindowConfiguration.SaveWindowConfig(
                this,
                PlasticGuiConfig.GetConfigFile(),
                DIFF_WINDOW_SECTION);

            if (mRegisterDiffWindows != null)
                mRegisterDiffWindows.RemoveDiffWindow(this);

            // Disposal comes last because the earlier steps still use the view.
            Dispose();
        }

        /// <summary>
        /// Removes the closing handler before disposing the view, so this handler does not run
        /// again against the disposed view.
        /// </summary>
        void Dispose()
        {
            mEventExceptionsCatcher.UnsetClosingEvent(this, DiffWindow_Closing);

            mDiffView.Dispose();
        }

        void SetTitle(string title)
        {
            this.Title = title;
            mTitle = title;
        }

        /// <summary>
        /// A null registry is allowed; the window is then simply not tracked, matching the null
        /// check on close.
        /// </summary>
        void SetActiveDiffWindow()
        {
            if (mRegisterDiffWindows == null)
                return;

            mRegisterDiffWindows.AddDiffWindow(this);
        }

        /// <summary>
        /// The container starts empty and receives the diff view later in SetDiffView. Only the
        /// container and the status bar are given to AddChildren; the other slots are null.
        /// </summary>
        void BuildComponents()
        {
            var panel = new DockPanel();

            mDiffViewContainer = new Panel();
            mStatusBar = PlasticAvalonia.Ui.WindowStatusBar.CreateForRegularWindow();

            panel.AddChildren(
                null,
                null,
                mDiffViewContainer,
                null,
                mStatusBar);

            this.Content = panel;
        }

        /// <summary>
        /// Assigned in BuildComponents rather than the constructor, so it cannot be readonly.
        /// </summary>
        Panel mDiffViewContainer;
        DiffView mDiffView;
        PlasticAvalonia.Ui.WindowStatusBar mStatusBar;
        string mTitle;

        DiffWindowCloseEvent mWindowCloseAction;

        /// <summary>
        /// May be null; both direct calls on it check for that.
        /// </summary>
        readonly IRegisterDiffWindows mRegisterDiffWindows;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        const int DEFAULT_WIDTH = 1200;
        const int DEFAULT_HEIGHT = 600;
        const int MIN_WINDOW_WIDTH = 950;
        const int MIN_WINDOW_HEIGHT = 500;

        const string DIFF_WINDOW_SECTION = "diffwindow"; // do not i18n!
    }
}
