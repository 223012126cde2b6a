/*
 * Hosts the Gluon workspace explorer: a button bar over a tree of workspace items, with a details
 * panel and an optional locks panel beside it, and a help panel. The view switches between an
 * explorer tree and a configuration tree. Each switch disposes the current tree, builds the other
 * kind into the shared content container and refreshes. Handlers are attached through one
 * exceptions catcher so that Dispose can detach them. Details panel visibility, width and inner
 * settings are loaded at construction and saved on Dispose under the "WorkspaceExplorerView" key.
 * Search, help actions, main-menu Cut and Paste, and the locks panel all act on whichever tree is
 * current.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using GluonGui;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Configuration;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Search;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer;
using GluonGui.WorkspaceWindow.Views.Details;
using GluonAvalonia.WorkspaceWindow.Views.Details;
using GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Configuration;
using GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Search;
using static PlasticAvalonia.MainMenu;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow;
using PlasticAvalonia.WorkspaceWindow.Views;
using PlasticAvalonia.WorkspaceWindow.Views.Locks;
using PlasticAvalonia.WorkspaceWindow.Views.Items;
using PlasticAvalonia.WorkspaceWindow.Views.Merge;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Controls.Notifications;
using AppUiFramework.ControlBuilder;
using AppUiFramework.DataGrid;
using AppUiFramework.Exceptions;
using AppUiFramework.Help;
using AppUiFramework.Theme;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.Help.Actions;
using static PlasticGui.Help.ShowHelp;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.PendingChanges;

namespace GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer
{
    /// <summary>
    /// A Grid whose single child is the docked layout built by BuildComponents. It is refreshable,
    /// focusable, answers main-menu Cut and Paste, and shows either the tree or an empty-state
    /// panel when the explorer tree asks for it.
    /// </summary>
    internal class WorkspaceExplorerView : Grid,
        IRefreshableView,
        IFocusableView,
        IWorkspaceExplorerView,
        ExplorerViewTree.IShowContentView,
        IMainMenuActions,
        IDisposable
    {
        internal TreeDataGrid Tree { get { return mTree.Tree; } }
        /// <summary>
        /// Null while in configuration mode, because the current tree is then a
        /// ConfigurationViewTree.
        /// </summary>
        internal ExplorerViewTree ExplorerViewTree { get { return mTree as ExplorerViewTree; } }
        internal Button UpdateButton { get { return mUpdateButton; } }
        internal Button ConfigureButton { get { return mConfigureButton; } }
        /// <summary>
        /// Character count of the workspace client path.
        /// </summary>
        internal int WorkspacePathLength { get { return mWkInfo.ClientPath.Length; } }
        internal Button RefreshButton { get { return mRefreshButton; } }
        internal Button ApplyButton { get { return mApplyButton; } }
        internal Button CancelButton { get { return mCancelButton; } }
        internal TextBlock DownloadInfoLabel { get { return mDownloadInfoLabel; } }
        internal GuiHelp GuiHelp { get { return mGuiHelp; } }
        internal IProgressControls ProgressControls { get { return mProgressControls; } }
        internal NotifyStatusBar NotifyStatusBar { get { return mNotifyStatusBar; } }
        internal ToggleButton DetailsButton { get { return mDetailsToggleButton; } }
        internal ToggleButton LocksButton {  get { return mLocksToggleButton; } }
        internal DetailsPanel DetailsPanel {  get { return mDetailsPanel; } }
        internal Panel EmptyStatePanel { get { return mEmptyStatePanel; } }
        internal PlasticSplitView SplitView { get { return mDynamicSplitView; } }
        internal Control TreeViewPanel { get { return mTreeViewPanel; } }
        /// <summary>
        /// The container that holds the current tree or the empty-state panel, plus any
        /// NotificationControl kept on top of it.
        /// </summary>
        internal Panel ContentPanel { get { return mExplorerOrConfigurationContainer; } }
        internal IIncomingChangesUpdater IncomingChangesUpdater { get { return mIncomingChangesUpdater; } }

        /// <summary>
        /// Only stores the dependencies here; the controls are built from the saved details panel
        /// settings before the paths to focus are handed to the tree and the first Refresh runs.
        /// The order matters: mTree exists only after BuildComponents.
        /// </summary>
        internal WorkspaceExplorerView(
            WorkspaceInfo wkInfo,
            GluonWindow window,
            XMergeLauncher.IWindowHandler mergeWindowHandler,
            ViewHost viewHost,
            ICheckinViewSwitcher checkinViewSwitcher,
            IUpdateProgress updateProgress,
            GuiHelpEvents guiHelpEvents,
            IWorkspaceModeNotificationUpdater workspaceModeNotificationUpdater,
            NotifyStatusBar notifyStatusBar,
            PendingChangesViewCheckedStateManager checkedStateManager,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            List<string> itemsToSelect)
        {
            mWkInfo = wkInfo;
            mWindow = window;
            mMergeWindowHandler = mergeWindowHandler;
            mViewHost = viewHost;
            mCheckinViewSwitcher = checkinViewSwitcher;
            mUpdateProgress = updateProgress;
            mGuiHelpEvents = guiHelpEvents;
            mWorkspaceModeNotificationUpdater = workspaceModeNotificationUpdater;
            mNotifyStatusBar = notifyStatusBar;
            mCheckedStateManager = checkedStateManager;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;

            mGuiHelp = GuiHelp.ForGluon();

            // Read with the same config file and key that SaveSettings writes, so the panel
            // reopens as it was left.
            DetailsPanelSettings.Data configData =
                DetailsPanelSettings.GetDetailsPanelSettings(
                    PlasticGuiConfig.GetConfigFile(),
                    "WorkspaceExplorerView");

            BuildComponents(configData);

            // Must follow BuildComponents, which creates the explorer tree that receives the
            // paths.
            mTree.SetPathsToFocus(itemsToSelect);

            Refresh();
        }

        /// <summary>
        /// Saves the settings first, while the split view and details panel are still alive to
        /// report their state. It then detaches every handler registered in BuildComponents and
        /// CreateButtonsArea and disposes the owned panels.
        /// </summary>
        internal void Dispose()
        {
            SaveSettings();

            mViewHost.RemoveRefreshableView(ViewType.WorkspaceExplorerView, this);

            mEventExceptionsCatcher.UnsetClickEvent(mHelpButton, HelpButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mRefreshButton, RefreshButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mApplyButton, ApplyButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mUpdateButton, UpdateButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mConfigureButton, ConfigureButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDetailsToggleButton, DetailsButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mLocksToggleButton, ShowLocksButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mSearchButton, SearchButton_Click);
            mEventExceptionsCatcher.UnsetKeyDownEvent(this, View_KeyDown);
            mEventExceptionsCatcher.RemoveHandler(
                mExplorerOrConfigurationContainer,
                ContextRequestedEvent,
                EmptyStatePanel_ContextRequested);

            mTree.Dispose();
            mHelpPanel.Dispose();
            mDetailsPanel.Dispose();

            // The locks view and the smart-locks panel may be null; the locks view is only created
            // the first time the locks panel is shown.
            mLocksView?.Dispose();
            mDiscoverNewSmartLocksPanel?.Dispose();
        }

        void IDisposable.Dispose()
        {
            Dispose();
        }

        /// <summary>
        /// async void, so any exception that escapes the await would not reach a caller. Every
        /// error is therefore routed to ExceptionsHandler here. The dialog result picks the
        /// follow-up: Locate and Checkin open the checkin view with the chosen paths; ExpandSubtree
        /// and Select select the first chosen path in the current tree; None and any other action
        /// do nothing.
        /// </summary>
        public async void ShowSearchFilesDialog()
        {
            try
            {
                mGuiHelpEvents.AddGuiEvent("explorer-search", DateTime.Now);

                SearchFilesResult result = await SearchFilesDialog.Show(
                    mWindow, mNotifyStatusBar, BuildSearchFileDialogParameters());

                if (result.ResultAction == SearchFilesResult.Action.None)
                    return;

                if (result.ResultAction == SearchFilesResult.Action.Locate
                    || result.ResultAction == SearchFilesResult.Action.Checkin)
                {
                    mCheckinViewSwitcher.ShowCheckinView(result.SelectedPaths);
                    return;
                }

                if (result.ResultAction != SearchFilesResult.Action.ExpandSubtree
                    && result.ResultAction != SearchFilesResult.Action.Select)
                    return;

                // Guards against an empty selection or an empty first path before it is handed to
                // the tree. For example, a Select result with paths ["", "a/b"] is ignored.
                if (result.SelectedPaths.Count == 0
                    || string.IsNullOrEmpty(result.SelectedPaths[0]))
                    return;

                // The second argument is true here and false in the testing helper below; that is
                // the only difference between the two calls.
                mTree.FindAndSelectPath(result.SelectedPaths[0], true);
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        internal bool FindAndSelectPathForTesting(string pathToFind)
        {
            return mTree.FindAndSelectPath(pathToFind, false);
        }

        /// <summary>
        /// Buttons are switched first, then the explorer tree is disposed and replaced.
        /// SwitchConfigurationMode refreshes the new tree at the end.
        /// </summary>
        internal void EnterConfigurationMode()
        {
            EnableConfigurationControls();

            mTree.Dispose();

            SwitchConfigurationMode(BuildConfigurationViewTreeAndProgressControls());
        }

        /// <summary>
        /// Replaces the tree's focus paths and refreshes at once, so the tree can apply them on
        /// reload.
        /// </summary>
        internal void SetPathsToFocus(List<string> paths)
        {
            mTree.SetPathsToFocus(paths);
            Refresh();
        }

        internal void SetChangesetToFocus(string changeset)
        {
            mDetailsPanel.SetChangesetToFocus(changeset);
        }

        void IRefreshableView.Refresh()
        {
            Refresh();
        }

        void IFocusableView.Focus()
        {
            // Focuses the grid inside whichever tree is current.
            mTree.Tree.FocusAsync();
        }

        /// <summary>
        /// Returns the model of the current tree. The two builder methods are the only places mTree
        /// is assigned, so it is always one of these two types.
        /// </summary>
        internal UpdateExplorerOperation.IModelOperations GetModelOperations()
        {
            if (mTree is ExplorerViewTree)
                return ((ExplorerViewTree)mTree).Model;

            return ((ConfigurationViewTree)mTree).Model;
        }

        /// <summary>
        /// The same cache instance is handed to every tree built, explorer or configuration.
        /// </summary>
        readonly ExpandedPathsCache mExpandedPathsCache = new ExpandedPathsCache();
        /// <summary>
        /// Every click, key and routed handler goes through this catcher. Dispose calls the
        /// matching Unset/Remove for each one.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// Reacts only to Bounds changes. The split view's maximum subview size is recomputed for
        /// the new size. The details panel is then shown if its toggle is checked but the subview
        /// is hidden. This covers a toggle restored as checked from saved settings before the view
        /// had a size.
        /// </summary>
        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);

            if (change.Property != BoundsProperty)
                return;

            mContainerSplitView.SetSubViewMaxSize();

            if (mDetailsToggleButton.IsChecked.Value
                && !mContainerSplitView.IsSubViewVisible())
                ShowDetails();
        }

        void IWorkspaceExplorerView.ExitConfigurationMode()
        {
            ExitConfigurationMode();
        }

        /// <summary>
        /// Always throws; this view supports only its single view mode.
        /// </summary>
        void IWorkspaceExplorerView.SwitchViewMode()
        {
            throw new NotSupportedException(
                "Gluon for macOS doesn't support switching the Workspace Explorer view mode at this point!");
        }

        /// <summary>
        /// The empty-state panel is created lazily on first use and reused afterwards.
        /// </summary>
        void ExplorerViewTree.IShowContentView.ShowEmptyStatePanel()
        {
            if (mEmptyStatePanel == null)
                mEmptyStatePanel = CreateEmptyStatePanel();

            ReplaceContent(mEmptyStatePanel);

            // Selects the first row of the grid after the empty-state panel replaces it.
            mTree.Tree.RowSelection.Select(0);
        }

        /// <summary>
        /// Restores whichever tree control was last installed by SwitchConfigurationMode or
        /// BuildComponents.
        /// </summary>
        void ExplorerViewTree.IShowContentView.ShowContentPanel()
        {
            ReplaceContent(mTreeViewPanel);
        }

        /// <summary>
        /// Answers false in configuration mode, for actions other than Cut and Paste, and when
        /// querying the selection throws. The exception is logged rather than shown, so an
        /// enabled-state query never interrupts the user.
        /// </summary>
        bool IMainMenuActions.CanPerformAction(MainMenuAction action)
        {
            ExplorerViewTree tree = ExplorerViewTree;

            if (tree == null)
                return false;

            try
            {
                // Availability is computed from the group info of the current selection, then
                // tested flag by flag.
                ExplorerViewMenuOperations operations = ExplorerViewMenuUpdater.GetAvailableMenuOperations(
                    tree.Operations.GetSelectedPathsGroupInfo());

                switch (action)
                {
                    case MainMenuAction.Cut:
                        return operations.HasFlag(ExplorerViewMenuOperations.Cut);
                    case MainMenuAction.Paste:
                        return operations.HasFlag(ExplorerViewMenuOperations.Paste);
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Does nothing in configuration mode or for actions other than Cut and Paste.
        /// </summary>
        void IMainMenuActions.PerformAction(MainMenuAction action)
        {
            ExplorerViewTree tree = ExplorerViewTree;

            if (tree == null)
                return;

            switch (action)
            {
                case MainMenuAction.Cut:
                    tree.Operations.Cut();
                    break;
                case MainMenuAction.Paste:
                    tree.Operations.Paste();
                    break;
            }
        }

        /// <summary>
        /// Refreshes the locks view if it exists, clears any status-bar notification, then reloads
        /// the current tree with the help objects it needs.
        /// </summary>
        void Refresh()
        {
            mLocksView?.Refresh();

            mNotifyStatusBar.ClearNotification();

            mTree.Refresh(mGuiHelpEvents, mGuiHelp, mHelpPanel);
        }

        void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            Refresh();
        }

        void UpdateButton_Click(object sender, EventArgs e)
        {
            LaunchUpdate();
        }

        void ConfigureButton_Click(object sender, EventArgs e)
        {
            EnterConfigurationMode();
        }

        /// <summary>
        /// The cast holds only in configuration mode, the only mode in which the Apply button is
        /// visible.
        /// </summary>
        void ApplyButton_Click(object sender, EventArgs e)
        {
            ApplyConfigurationUIOperation.ApplyConfiguration(
                mWkInfo,
                mViewHost,
                ((ConfigurationViewTree)mTree).Model,
                this,
                mProgressControls,
                new PlasticGuiMessage(mWindow),
                mUpdateProgress,
                mWindow.WorkspacePanel,
                mGuiHelp,
                mHelpPanel,
                mIncomingChangesUpdater);
        }

        void CancelButton_Click(object sender, EventArgs e)
        {
            ExitConfigurationMode();
        }

        void HelpButton_Click(object sender, EventArgs e)
        {
            mTree.ShowHelp(mGuiHelpEvents, mGuiHelp, mHelpPanel);
        }

        /// <summary>
        /// Reads the toggle state after the click has already flipped it: checked shows the
        /// details, unchecked hides them.
        /// </summary>
        void DetailsButton_Click(object sender, EventArgs e)
        {
            if (mDetailsToggleButton.IsChecked.Value)
            {
                ShowDetails();
                return;
            }

            HideDetails();
        }

        void ShowLocksButton_Click(object sender, EventArgs args)
        {
            ToggleLocksPanel();
        }

        /// <summary>
        /// Handed to LocksView as a callback. When the toggle is already checked nothing happens.
        /// Otherwise it checks the toggle and reuses the toggle logic, which then calls ShowLocks.
        /// </summary>
        void EnsureLockPanelIsOpen()
        {
            if (LocksButton.IsChecked == true)
                return;

            LocksButton.IsChecked = true;
            ToggleLocksPanel();
        }

        void ToggleLocksPanel()
        {
            if (mLocksToggleButton.IsChecked.Value)
            {
                ShowLocks();
                return;
            }

            HideLocks();
        }

        void SearchButton_Click(object sender, EventArgs e)
        {
            ShowSearchFilesDialog();
        }

        /// <summary>
        /// Only the search shortcut is handled; any other key is left unhandled so it keeps
        /// routing.
        /// </summary>
        void View_KeyDown(
            object sender,
            KeyEventArgs args)
        {
            if (!GetPlasticShortcut.ForSearch().Matches(args))
                return;

            ShowSearchFilesDialog();
            args.Handled = true;
        }

        /// <summary>
        /// Registered on the content container, so context requests raised in the tree or the
        /// empty-state panel reach it. In configuration mode no menu is shown.
        /// </summary>
        void EmptyStatePanel_ContextRequested(
            object sender,
            ContextRequestedEventArgs e)
        {
            ExplorerViewTree tree = mTree as ExplorerViewTree;

            if (tree == null)
                return;

            ProcessDataGridEvent.ContextRequested(
                tree.ExplorerTree,
                tree.PlasticContextMenu,
                (Control)sender,
                e);
        }

        /// <summary>
        /// Runs the explorer update against the explorer tree's model. The cast holds only in
        /// explorer mode; the Update button is hidden in configuration mode. The last callback
        /// shows the update-completed notification in the window.
        /// </summary>
        void LaunchUpdate()
        {
            UpdateExplorerOperation.UpdateExplorerTree(
                mWkInfo,
                mViewHost,
                ((ExplorerViewTree)mTree).Model,
                mProgressControls,
                new PlasticGuiMessage(mWindow),
                mUpdateProgress,
                mWindow.WorkspacePanel,
                mGuiHelpEvents,
                mWorkspaceModeNotificationUpdater,
                mGuiHelp,
                mHelpPanel,
                mIncomingChangesUpdater,
                () => ShowWindowNotification.ForWorkspaceUpdateCompleted(
                        mWindow.WindowNotificationControl));
        }

        /// <summary>
        /// The mirror of EnterConfigurationMode: restores the explorer buttons, disposes the
        /// configuration tree and installs a fresh explorer tree.
        /// </summary>
        void ExitConfigurationMode()
        {
            EnableExplorerControls();

            mTree.Dispose();

            SwitchConfigurationMode(BuildExplorerViewTreeAndProgressControls());
        }

        /// <summary>
        /// Makes the buttons area re-measure after the set of visible buttons changes.
        /// </summary>
        void EnableExplorerControls()
        {
            mConfigureButton.IsVisible = true;
            mUpdateButton.IsVisible = true;
            mApplyButton.IsVisible = false;
            mCancelButton.IsVisible = false;
            mDownloadInfoLabel.IsVisible = false;
            mButtonsArea.InvalidateMeasure();
        }

        void EnableConfigurationControls()
        {
            mConfigureButton.IsVisible = false;
            mUpdateButton.IsVisible = false;
            mApplyButton.IsVisible = true;
            mCancelButton.IsVisible = true;
            mDownloadInfoLabel.IsVisible = true;
        }

        /// <summary>
        /// Clears the container and keeps only the new panel plus the first NotificationControl
        /// found, if any. The notification is re-added after the panel so it stays last among the
        /// children. mTreeViewPanel is updated so ShowContentPanel later restores this new tree.
        /// </summary>
        void SwitchConfigurationMode(Control newPanel)
        {
            NotificationControl notificationControl = mExplorerOrConfigurationContainer
                .Children
                .OfType<NotificationControl>()
                .FirstOrDefault();

            mExplorerOrConfigurationContainer.Children.Clear();
            mExplorerOrConfigurationContainer.Children.Add(newPanel);

            if (notificationControl != null)
                mExplorerOrConfigurationContainer.Children.Add(notificationControl);

            mTreeViewPanel = newPanel;

            Refresh();
        }

        /// <summary>
        /// Stores whether the details subview is visible, its size and the details panel's own
        /// data, read back by the constructor.
        /// </summary>
        void SaveSettings()
        {
            DetailsPanelSettings.SaveDetailsPanelSettings(
                PlasticGuiConfig.GetConfigFile(),
                "WorkspaceExplorerView",
                new DetailsPanelSettings.Data(
                    mContainerSplitView.IsSubViewVisible(),
                    mContainerSplitView.GetSubviewSize(),
                    mDetailsPanel.GetConfigData()));
        }

        /// <summary>
        /// The current tree supplies the search provider. Exactly one of the two casts below is
        /// non-null, depending on the mode.
        /// </summary>
        SearchFilesDialog.Parameters BuildSearchFileDialogParameters()
        {
            SearchProviderFactory factory = new SearchProviderFactory(mWkInfo);

            factory.SetSearchProvider(mTree.SearchProvider);

            return new SearchFilesDialog.Parameters(
                mWkInfo,
                mWindow,
                mViewHost,
                factory,
                mUpdateProgress,
                mWindow.WorkspacePanel,
                new XMergeLauncher(mMergeWindowHandler),
                mTree as ExplorerViewTree,
                mTree as ConfigurationViewTree,
                mPendingChangesUpdater,
                mIncomingChangesUpdater);
        }

        /// <summary>
        /// Notifies the details panel before revealing it in the outer split view.
        /// </summary>
        void ShowDetails()
        {
            mDetailsPanel.OnViewOpened();
            mContainerSplitView.ShowSubview();
        }

        void HideDetails()
        {
            mContainerSplitView.HideSubview();
        }

        /// <summary>
        /// The first call creates the locks view. It is registered with the view host under the
        /// PendingChangesView type, and its removal callback unregisters it. Later calls refresh
        /// the existing view. In both cases it then becomes the dynamic split view's subview.
        /// </summary>
        void ShowLocks()
        {
            RepositorySpec repSpec = PlasticGui.Plastic.API.GetRepositorySpec(mWkInfo);

            if (mLocksView == null)
            {
                mLocksView = new LocksView(
                    repSpec,
                    mNotifyStatusBar,
                    mViewHost,
                    () => EnsureLockPanelIsOpen(),
                    () => HideLocks(),
                    (LocksView locksView) => {
                        mViewHost.RemoveRefreshableView(
                            ViewType.PendingChangesView,
                            locksView);
                    },
                    mHelpPanel,
                    false);

                mViewHost.AddRefreshableView(
                    ViewType.PendingChangesView,
                    mLocksView);
            }
            else
            {
                mLocksView.Refresh();
            }

            ReplaceCurrentDynamicView(mLocksView, LOCKS_SPLIT_VIEW_INIT_PROPORTION, LOCKS_SPLIT_VIEW_MIN_WIDTH);
        }

        /// <summary>
        /// Unchecks the toggle as well, so callers such as the locks view's close callback keep the
        /// button in step with the panel.
        /// </summary>
        void HideLocks()
        {
            mLocksToggleButton.IsChecked = false;
            mDynamicSplitView.HideSubview();
        }

        /// <summary>
        /// Hides before swapping so the old subview is not shown while being replaced. Here -1 is
        /// passed where the details setup passes its saved width.
        /// </summary>
        void ReplaceCurrentDynamicView(Panel dynamicView, double initProportion, int minWidth)
        {
            mDynamicSplitView.HideSubview();

            mDynamicSplitView.SetSubview(dynamicView, initProportion, minWidth, -1);

            mDynamicSplitView.ShowSubview();
        }

        /// <summary>
        /// Returns early when the panel is already shown, which avoids clearing and re-adding it on
        /// repeated calls. Otherwise it works like SwitchConfigurationMode, keeping the
        /// NotificationControl on top, but leaves mTreeViewPanel unchanged.
        /// </summary>
        void ReplaceContent(Control panel)
        {
            if (mExplorerOrConfigurationContainer
                .Children.Contains(panel))
                return;

            NotificationControl notificationControl = mExplorerOrConfigurationContainer
                .Children
                .OfType<NotificationControl>()
                .FirstOrDefault();

            mExplorerOrConfigurationContainer.Children.Clear();
            mExplorerOrConfigurationContainer.Children.Add(panel);

            if (notificationControl != null)
                mExplorerOrConfigurationContainer.Children.Add(notificationControl);
        }

        /// <summary>
        /// Construction order matters. The container must exist before the overlay progress control
        /// wraps it. The buttons must exist before their fields are passed to the progress
        /// controls. The outer split view must exist before the details panel that receives it. The
        /// details panel must exist before the explorer tree that receives it.
        /// </summary>
        void BuildComponents(DetailsPanelSettings.Data configData)
        {
            mExplorerOrConfigurationContainer = new Panel();
            mExplorerOrConfigurationContainer.Background = Brushes.Transparent;

            // Catches context requests anywhere inside the container, including on the empty-state
            // panel, which has no handler of its own.
            mEventExceptionsCatcher.AddHandler(
                mExplorerOrConfigurationContainer,
                ContextRequestedEvent,
                EmptyStatePanel_ContextRequested);

            OverlayProgressControl progressControl = new OverlayProgressControl(
                mExplorerOrConfigurationContainer);

            // The details toggle starts checked when the saved settings say the panel was open.
            mButtonsArea = CreateButtonsArea(configData.IsOpened);

            // Hands the overlay and these buttons to the progress controls shared by both tree
            // kinds. The Search, Locks and Cancel buttons are not in this list.
            mProgressControls = new ProgressControlsForViews(
                mNotifyStatusBar,
                progressControl,
                new Control[]
                {
                    mApplyButton,
                    mConfigureButton,
                    mUpdateButton,
                    mHelpButton,
                    mDetailsToggleButton,
                    mRefreshButton,
                });

            // Nesting: the outer split view holds the dynamic split view as its main content and
            // the details panel as its subview. The dynamic split view holds the overlay-wrapped
            // content and the locks view as its subview.
            mDynamicSplitView = new PlasticSplitView(
                progressControl);

            mContainerSplitView = new PlasticSplitView(mDynamicSplitView);

            mDetailsPanel = new DetailsPanel(
                mWkInfo,
                mWindow,
                mViewHost,
                mContainerSplitView,
                new WorkspaceExplorerPreviewDescriptorBuilder(mWkInfo),
                mNotifyStatusBar,
                mUpdateProgress,
                mGuiHelpEvents,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                configData.PanelsHeight);

            mTreeViewPanel = BuildExplorerViewTreeAndProgressControls();
            mExplorerOrConfigurationContainer.Children.Add(mTreeViewPanel);

            mDiscoverNewSmartLocksPanel = NewSmartLocksNotification.Build(
                mExplorerOrConfigurationContainer,
                mWkInfo);

            // Starts at 0.3 of the space with a 300 minimum; the saved width is passed as the last
            // argument.
            mContainerSplitView.SetSubview(
                mDetailsPanel,
                DETAILS_SPLIT_VIEW_INIT_PROPORTION,
                DETAILS_SPLIT_VIEW_MIN_WIDTH,
                configData.Width);

            mHelpPanel = AppUiFramework.Help.HelpPanel.BuildForGluon(
                ViewType.WorkspaceExplorerView,
                BuildHelpActionsForExplore(),
                PlasticLocalization.GetString(PlasticLocalization.Name.HelpLabel));

            // The configuration actions are registered under a separate view type, so the help
            // panel can offer them in configuration mode.
            mHelpPanel.AddHelpActions(
                ViewType.WorkspaceExplorerConfigurationView,
                BuildHelpActionsForConfigure());

            DockPanel workspaceView = new DockPanel();
            // Docks the buttons area, the bordered split view and the help panel.
            workspaceView.AddChildren(
                mButtonsArea,
                null,
                new Border()
                {
                    BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.BorderColor),
                    BorderThickness = new Thickness(1),
                    Child = mContainerSplitView,
                },
                null,
                mHelpPanel,
                DockPanelChildrenOrder.VerticalFillHorizontalStack);

            Children.Add(workspaceView);

            // Registered on the whole view, so the search shortcut works wherever focus is inside
            // it.
            mEventExceptionsCatcher.SetKeyDownEvent(this, View_KeyDown);
        }

        /// <summary>
        /// Besides building the tree, this replaces mTree and attaches the shared progress
        /// controls. It returns the grid control the caller must place in the container.
        /// </summary>
        Control BuildExplorerViewTreeAndProgressControls()
        {
            mTree = new ExplorerViewTree(
                mWkInfo,
                mWindow,
                mViewHost,
                this,
                mCheckinViewSwitcher,
                mUpdateProgress,
                mWindow.WorkspacePanel,
                new XMergeLauncher(mMergeWindowHandler),
                mDetailsPanel,
                mGuiHelpEvents,
                mExpandedPathsCache,
                mGuiHelp,
                mHelpPanel,
                mCheckedStateManager,
                this,
                mPendingChangesUpdater,
                mIncomingChangesUpdater);

            ((ExplorerViewTree)mTree).SetProgressControls(mProgressControls);

            return mTree.Tree;
        }

        /// <summary>
        /// Passes the download-info label, which the configuration tree receives to show its
        /// download information.
        /// </summary>
        Control BuildConfigurationViewTreeAndProgressControls()
        {
            mTree = new ConfigurationViewTree(
                mWkInfo,
                mDetailsPanel,
                mDownloadInfoLabel,
                mExpandedPathsCache);

            ((ConfigurationViewTree)mTree).SetProgressControls(mProgressControls);

            return mTree.Tree;
        }

        /// <summary>
        /// Fills the button fields that BuildComponents later passes to the progress controls.
        /// Apply, Cancel and the download label start hidden because the view opens in explorer
        /// mode. Workspace actions form the first group and the panel toggles the second. Every
        /// button except Help gets the margin of 0 left and 5 top, right and bottom.
        /// </summary>
        Panel CreateButtonsArea(bool detailsPanelIsOpened)
        {
            DockPanel result = new DockPanel();
            Thickness buttonMargin = new Thickness(0, 5, 5, 5);

            mConfigureButton = Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ConfigureWorkspaceButton));
            mConfigureButton.Margin = buttonMargin;
            mEventExceptionsCatcher.SetClickEvent(
                mConfigureButton, ConfigureButton_Click);

            mUpdateButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.UpdateButton));
            mUpdateButton.Margin = buttonMargin;
            mEventExceptionsCatcher.SetClickEvent(
                mUpdateButton, UpdateButton_Click);

            // The label appends the refresh shortcut's display text in parentheses.
            mRefreshButton = Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.ButtonRefreshBlack),
                PlasticLocalization.GetString(PlasticLocalization.Name.RefreshButton)
                    + " (" + GetPlasticShortcut.ForRefresh().ToDisplayString() + ")",
                18);
            mRefreshButton.Margin = buttonMargin;
            mEventExceptionsCatcher.SetClickEvent(
                mRefreshButton, RefreshButton_Click);

            mApplyButton = Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ApplyButton));
            mApplyButton.Margin = buttonMargin;
            mApplyButton.IsVisible = false;
            mEventExceptionsCatcher.SetClickEvent(
                mApplyButton, ApplyButton_Click);

            mCancelButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mCancelButton.Margin = buttonMargin;
            mCancelButton.IsVisible = false;
            mEventExceptionsCatcher.SetClickEvent(
                mCancelButton, CancelButton_Click);

            mDownloadInfoLabel = TextBlocks.CreateLabelTextBlock(string.Empty);
            mDownloadInfoLabel.VerticalAlignment = VerticalAlignment.Center;
            mDownloadInfoLabel.Margin = new Thickness(5);
            mDownloadInfoLabel.IsVisible = false;

            mDetailsToggleButton = Buttons.CreateToggleButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.DetailsTitle));
            mDetailsToggleButton.Margin = buttonMargin;
            mDetailsToggleButton.IsChecked = detailsPanelIsOpened;
            mEventExceptionsCatcher.SetClickEvent(
                mDetailsToggleButton, DetailsButton_Click);

            mHelpButton = Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.HelpLink),
                PlasticLocalization.GetString(PlasticLocalization.Name.HelpPaneTitle),
                18);
            mEventExceptionsCatcher.SetClickEvent(
                mHelpButton, HelpButton_Click);

            mSearchButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.SearchFilesButton));
            mSearchButton.Margin = buttonMargin;
            mEventExceptionsCatcher.SetClickEvent(
                mSearchButton, SearchButton_Click);

            mLocksToggleButton = Buttons.CreateToggleButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.LocksButton));

            mEventExceptionsCatcher.SetClickEvent(mLocksToggleButton, ShowLocksButton_Click);
            mLocksToggleButton.Margin = buttonMargin;

            result.AddChildren(
                null,
                new Control[]
                {
                    mRefreshButton,
                    mConfigureButton,
                    mUpdateButton,
                    mApplyButton,
                    mCancelButton,
                    mDownloadInfoLabel,
                },
                null,
                new Control[]
                {
                    mLocksToggleButton,
                    mSearchButton,
                    mDetailsToggleButton,
                    mHelpButton,
                },
                null,
                DockPanelChildrenOrder.VerticalFillHorizontalStack);

            return result;
        }

        /// <summary>
        /// Static because it depends on no view state; it is built once and cached by
        /// ShowEmptyStatePanel.
        /// </summary>
        static Panel CreateEmptyStatePanel()
        {
            var result = new EmptyStatePanel(PlasticImages.GetImage(PlasticImages.Name.WorkspaceExplorerBig));
            result.SetExplanationText(PlasticLocalization.GetString(PlasticLocalization.Name.WorkspaceNothingAvailable));
            return result;
        }

        /// <summary>
        /// Maps help-panel actions to the view's own methods, so a help link performs the same
        /// operation as its button.
        /// </summary>
        Dictionary<HelpAction, Action> BuildHelpActionsForExplore()
        {
            return new Dictionary<HelpAction, Action>
            {
                { HelpAction.MergeButton, () => LaunchUpdate() },
                { HelpAction.ConfigureWorkspaceButton, () => EnterConfigurationMode() },
                { HelpAction.ConfigureLocksButton, () => OpenConfigureLockRulesPage.Run(mWkInfo, PlasticGui.Plastic.API) },
                { HelpAction.LocksButton, () => ShowLocks() },
            };
        }

        Dictionary<HelpAction, Action> BuildHelpActionsForConfigure()
        {
            return new Dictionary<HelpAction, Action>
            {
                { HelpAction.SearchFilesButton, () => ShowSearchFilesDialog() },
            };
        }

        /// <summary>
        /// Either an ExplorerViewTree or a ConfigurationViewTree; it is replaced, and the old one
        /// disposed, on every mode switch.
        /// </summary>
        IWorkspaceExplorerTree mTree;
        DetailsPanel mDetailsPanel;
        Panel mExplorerOrConfigurationContainer;
        HelpPanel mHelpPanel;
        PlasticSplitView mContainerSplitView;
        PlasticSplitView mDynamicSplitView;
        IProgressControls mProgressControls;
        LocksView mLocksView;
        Panel mEmptyStatePanel;
        DiscoverNewSmartLocksPanel mDiscoverNewSmartLocksPanel;
        Button mHelpButton;
        /// <summary>
        /// The tree control currently installed in the content container.
        /// </summary>
        Control mTreeViewPanel;
        Button mRefreshButton;
        Button mConfigureButton;
        Button mUpdateButton;
        Button mApplyButton;
        Button mCancelButton;
        Button mSearchButton;
        ToggleButton mDetailsToggleButton;
        ToggleButton mLocksToggleButton;
        TextBlock mDownloadInfoLabel;
        Panel mButtonsArea;

        readonly WorkspaceInfo mWkInfo;
        readonly GluonWindow mWindow;
        readonly XMergeLauncher.IWindowHandler mMergeWindowHandler;
        readonly ViewHost mViewHost;
        readonly ICheckinViewSwitcher mCheckinViewSwitcher;
        readonly IUpdateProgress mUpdateProgress;
        readonly NotifyStatusBar mNotifyStatusBar;
        readonly GuiHelpEvents mGuiHelpEvents;
        readonly IPendingChangesUpdater mPendingChangesUpdater;
        readonly IIncomingChangesUpdater mIncomingChangesUpdater;
        readonly IWorkspaceModeNotificationUpdater mWorkspaceModeNotificationUpdater;
        readonly GuiHelp mGuiHelp;
        readonly PendingChangesViewCheckedStateManager mCheckedStateManager;

        /// <summary>
        /// Initial subview proportions and minimum widths for the details and locks panels.
        /// </summary>
        const double DETAILS_SPLIT_VIEW_INIT_PROPORTION = 0.3;
        const int DETAILS_SPLIT_VIEW_MIN_WIDTH = 300;
        const double LOCKS_SPLIT_VIEW_INIT_PROPORTION = 0.4;
        const int LOCKS_SPLIT_VIEW_MIN_WIDTH = 375;
    }
}
