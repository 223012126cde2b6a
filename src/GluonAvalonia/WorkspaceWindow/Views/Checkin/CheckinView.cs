/*
 * Hosts the Gluon check-in screen: a comment box, the tree of pending changes held by CheckinArea
 * inside an overlay progress control, a bar of buttons, and an optional errors panel. These sit
 * inside two nested split views. The inner one shows either the undelete view or the shelves view
 * as its subview, and the outer one shows the details panel. The class implements many menu and
 * child-view interfaces, so context menus, the shelves view and CheckinArea all call back into it.
 * Most of those calls collect the selected or checked changes from CheckinArea and pass them to UI
 * operation classes, together with mProgressControls and the updaters. The shelves view can also
 * ask it to replace the check-in grid with a diff view; the pending-changes buttons stay disabled
 * until CloseDiffView puts the grid back. The constructor builds the controls before it attaches
 * the menu and tree handlers, and it fills the tree last; Dispose saves the settings and the
 * comment text before it tears down the children.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Selection;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;

using GluonGui;
using GluonGui.WorkspaceWindow.Views.Checkin;
using GluonGui.WorkspaceWindow.Views.Checkin.Operations;
using GluonGui.WorkspaceWindow.Views.Details;
using GluonAvalonia.WorkspaceWindow.Views.Checkin.Dialogs;
using GluonAvalonia.WorkspaceWindow.Views.Checkin.Dialogs.Options;
using GluonGui.WorkspaceWindow.Views.Checkin.Operations;
using static GluonGui.WorkspaceWindow.Views.Shelves.ShelveOperations;
using GluonAvalonia.WorkspaceWindow.Views.UpdateErrors;
using GluonAvalonia.WorkspaceWindow.Views.Details;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Operations;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.Tree;
using AppUiFramework.Exceptions;
using AppUiFramework.Help;
using AppUiFramework.Theme;

using Codice.Client.BaseCommands;
using Codice.Client.Common.FsNodeReaders;
using static Codice.Client.Common.GuiMessage;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.Help.Actions;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.CheckPendingChanges;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.ExternalTools;
using PlasticGui.WorkspaceWindow.Items;
using PlasticGui.WorkspaceWindow.Open;
using PlasticGui.WorkspaceWindow.PendingChanges;
using PlasticGui.WorkspaceWindow.PendingChanges.Changelists;
using PlasticAvalonia.Ui;
using PlasticAvalonia.Preferences;
using PlasticAvalonia.WorkspaceWindow;
using PlasticAvalonia.WorkspaceWindow.Views.Merge;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges;
using static PlasticAvalonia.WorkspaceWindow.Views.RecentCommentsMenu;
using CommentsPanel = PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.CommentsPanel;
using PlasticAvalonia.Diff;
using PlasticAvalonia.WorkspaceWindow.Views;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Changelists;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Shelves;
using ImagesAvalonia.ImageDiff;
using Codice.Client.Commands;
using PlasticAvalonia.Diff;

namespace GluonAvalonia.WorkspaceWindow.Views.Checkin
{
    /// <summary>
    /// Each interface lets a different caller drive this view: the changes-tree menu, the
    /// changelist menu, the filter, external-tool and open menus, the check-in operation, the
    /// recent-comments menu, the shelves view and CheckinArea.
    /// </summary>
    internal class CheckinView :
        DockPanel,
        IRefreshableView,
        IFocusableView,
        ICheckinViewMenuOperations,
        IChangelistMenuOperations,
        IFilesFilterPatternsMenuOperations,
        IExternalToolsMenuOperations,
        IOpenMenuOperations,
        CheckinUIOperation.ICheckinView,
        ICheckinView,
        IRecentComments,
        CheckinViewMenu.IGetSelectedNodes,
        ShelvesView.IDiffViewContainer,
        CheckinArea.IShowContentView,
        IDisposable
    {
        /// <summary>
        /// These accessors return fields assigned in BuildComponents, so they only hold controls
        /// once the constructor has run.
        /// </summary>
        internal Button CheckinButton { get { return mCheckinButton; } }
        internal Button UndoButton { get { return mUndoButton; } }
        internal Button OptionsButton { get { return mOptionsButton; } }

        internal Button RecentCommentsButton
        {
            // The recent-comments button belongs to the comments panel's own sub-panel, not to the
            // button bar built here.
            get { return mCommentsPanel.RecentCommentsPanel.RecentCommentsButton; }
        }

        internal PlasticSplitView SplitView { get { return mDynamicSplitView; } }
        internal TreeDataGrid Tree { get { return mCheckinArea.Tree; } }

        internal ContextMenu Menu { get { return mCheckinViewMenu.Menu; } }

        internal TextBox CommentsText { get { return mCommentsPanel.TextBox; } }
        internal PlasticAvalonia.Diff.DiffViewer DiffViewer { get { return mCheckinArea.DiffViewer; } }
        /// <summary>
        /// Returns this typed as the menu interface, so callers reach the explicit interface
        /// implementations below.
        /// </summary>
        internal ICheckinViewMenuOperations Operations { get { return this; } }
        internal IProgressControls ProgressControls { get { return mProgressControls; } }
        internal ToggleButton ShowShelvesToggleButton { get { return mShowShelvesToggleButton; } }
        internal ToggleButton UndeletedToggleButton { get { return mUndeletedToggleButton; } }
        internal ToggleButton DetailsToggleButton { get { return mDetailsToggleButton; } }
        internal Undelete.UndeleteView UndeleteView { get { return mUndeleteView; } }
        internal DetailsPanel DetailsPanel { get { return mDetailsPanel; } }
        internal GuiHelp GuiHelp { get { return mGuiHelp; } }
        public NotifyStatusBar NotifyStatusBar { get { return mNotifyStatusBar; } }
        /// <summary>
        /// Stays null until CheckinArea first asks for the empty state through ShowEmptyStatePanel.
        /// </summary>
        public Panel EmptyStatePanel { get { return mEmptyStatePanel; } }
        public Panel CheckinViewPanel { get { return mCheckinView; } }
        public CheckinArea CheckinArea { get { return mCheckinArea; } }
        public OverlayProgressControl OverlayProgressControl { get { return mOverlayProgressControl; } }
        
        /// <summary>
        /// Stores the collaborators, builds the control tree, then attaches the menu and the tree
        /// handlers, and finally fills the view. The new-changes detector and the incoming and
        /// shelved updaters are checked for null where they are used, so callers may pass null for
        /// them.
        /// </summary>
        internal CheckinView(
            WorkspaceInfo wkInfo,
            GluonWindow window,
            XMergeLauncher.IWindowHandler mergeWindowHandler,
            ViewHost viewHost,
            IUpdateProgress updateProgress,
            ICheckinProgress checkinProgress,
            IProgressOperationHandler progressOperationHandler,
            GuiHelpEvents guiHelpEvents,
            NotifyStatusBar notifyStatusBar,
            PendingChangesViewCheckedStateManager checkedStateManager,
            PreferencesWindow.IWindowHandler preferencesWindowHandler,
            INewChangesInWk newChangesInWk,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IUpdatePendingChanges updatePendingChanges)
        {
            mWkInfo = wkInfo;
            mWindow = window;

            mViewHost = viewHost;
            mUpdateProgress = updateProgress;
            mProgressOperationHandler = progressOperationHandler;
            mCheckinProgress = checkinProgress;
            mNewChangesInWk = newChangesInWk;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mShelvedChangesUpdater = shelvedChangesUpdater;
            mGuiHelpEvents = guiHelpEvents;
            mNotifyStatusBar = notifyStatusBar;
            mCheckedStateManager = checkedStateManager;
            mPreferencesWindowHandler = preferencesWindowHandler;

            mGuiHelp = GuiHelp.ForGluon();

            // A single merge launcher is shared by the shelves view and by every check-in
            // operation that this view starts.
            mXMergeToolLauncher = new XMergeLauncher(mergeWindowHandler);

            // Reads the details-panel state stored under the "CheckinView" key, the same key that
            // SaveSettings writes, so the open state, width and panel heights carry over between
            // sessions.
            DetailsPanelSettings.Data detailsPanelSettings =
                DetailsPanelSettings
                    .GetDetailsPanelSettings(
                        PlasticGuiConfig.GetConfigFile(), "CheckinView");

            // Must run before any of the lines below, because they use mCheckinArea,
            // mCommentsPanel and mErrorsPanel, which it creates.
            BuildComponents(updatePendingChanges, detailsPanelSettings);

            // The errors panel starts hidden; only OnShelvesetApplied shows it, and only when
            // error messages come back.
            HideErrorsPanel();
            // The same instance serves every callback role the menu needs, so the menu's actions
            // all land on the explicit interface methods of this class.
            mCheckinViewMenu = new CheckinViewMenu(
                wkInfo, this, this, this, this, this, this);
            // Guid.Parse throws FormatException when the workspace id is not a GUID, so
            // construction fails for such an id.
            InitializeCheckinComments(Guid.Parse(wkInfo.Id), mCommentsPanel);

            // The tree handlers go through mEventExceptionsCatcher so that Dispose can remove the
            // same delegates through the matching Unset and Remove calls.
            mEventExceptionsCatcher.AddHandler(
                mCheckinArea.Tree, Control.ContextRequestedEvent, ChangesTree_ContextRequested);
            mEventExceptionsCatcher.SetKeyDownEvent(
                mCheckinArea.Tree, ChangesTree_KeyDown);
            mEventExceptionsCatcher.SetDoubleTappedEvent(
                mCheckinArea.Tree, ChangesTree_DoubleTapped);
            mEventExceptionsCatcher.SetPropertyChangedEvent(
                this, CheckinView_PropertyChanged);

            // First fill of the tree. Refresh returns early while an operation is running or when
            // the user cancels over unsaved diff edits.
            Refresh();
        }

        void IRefreshableView.Refresh()
        {
            Refresh();
        }

        void IFocusableView.Focus()
        {
            // Focus goes to the changes tree rather than to the comment box.
            mCheckinArea.Tree.FocusAsync();
        }

        /// <summary>
        /// Settings are saved first because SaveSettings reads the toggles and the split views,
        /// which the dispose calls further down tear down.
        /// </summary>
        internal void Dispose()
        {
            SaveSettings();
            // Unregistering stops the view host from sending further refreshes to a disposed view.
            mViewHost.RemoveRefreshableView(ViewType.CheckinView, this);

            // Persists whatever the comment box last held, so InitializeCheckinComments can
            // restore it for this workspace next time.
            PendingChangesCommentsStorage.SaveComment(
                mWkInfo.Id, mLastCheckinComments);

            mEventExceptionsCatcher.UnsetClickEvent(
                mCheckinButton, CheckinButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mUndoButton, UndoButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mShelveButton, ShelveButton_Click);
            mEventExceptionsCatcher.RemoveHandler(
                mCheckinArea.Tree, Control.ContextRequestedEvent, ChangesTree_ContextRequested);
            mEventExceptionsCatcher.UnsetKeyDownEvent(
                mCheckinArea.Tree, ChangesTree_KeyDown);
            mEventExceptionsCatcher.UnsetDoubleTappedEvent(
                mCheckinArea.Tree, ChangesTree_DoubleTapped);
            mEventExceptionsCatcher.UnsetPropertyChangedEvent(
                this, CheckinView_PropertyChanged);
            mEventExceptionsCatcher.UnsetClickEvent(
                mOptionsButton, OptionsButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mUndeletedToggleButton, UndeleteToggleButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mDetailsToggleButton, DetailsToggleButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mShowShelvesToggleButton, ShowShelvesToggleButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mHelpButton, HelpButton_Click);
            mEventExceptionsCatcher.UnsetObservableTextProperty(
                mCommentsPanel.TextBox, CommentsText_TextDidChange);

            // The undelete and shelves views are built only when first shown, so they may still be
            // null here.
            mCommentsPanel.Dispose();
            mCheckinViewMenu.Dispose();
            mCheckinArea.Dispose();
            mHelpPanel.Dispose();
            mUndeleteView?.Dispose();
            mShelvesView?.Dispose();
            mDetailsPanel.Dispose();
            mErrorsPanel.Dispose();
        }

        /// <summary>
        /// Refreshes only when three gates all pass: the CommitAutoRefresh setting is on, the diff
        /// viewer has no unsaved edits, and the new-changes detector (when one was supplied)
        /// reports a change. With the setting on, no detector and no unsaved edits, every call
        /// refreshes.
        /// </summary>
        internal void AutoRefresh()
        {
            if (!PlasticGuiConfig.Get().Configuration.CommitAutoRefresh)
                return;

            if (mCheckinArea.DiffViewer.HasUnsavedChanges())
                return;

            if (mNewChangesInWk != null && !mNewChangesInWk.Detected())
                return;

            Refresh();
        }

        /// <summary>
        /// Refreshes the whole view. It skips while a progress operation is running, and it aborts
        /// if the user cancels the unsaved-diff prompt. It then stamps the incoming and shelved
        /// updaters with the current time, refreshes the shelves view if it exists, and refills the
        /// tree. A null status is passed straight through to FillTable.
        /// </summary>
        internal void Refresh(PendingChangesStatus pendingChangesStatus = null)
        {
            if (((ProgressControlsForViews)mProgressControls).IsOperationRunning())
                return;

            DiffUnsavedChangesHandler.HandleUnsavedChanges(
                mCheckinArea.DiffViewer,
                out bool cancel);

            if (cancel)
                return;

            if (mIncomingChangesUpdater != null)
                mIncomingChangesUpdater.Update(DateTime.Now);

            if (mShelvedChangesUpdater != null)
                mShelvedChangesUpdater.Update(DateTime.Now);

            if (mShelvesView != null)
                mShelvesView.Refresh();

            FillView(pendingChangesStatus);
        }

        /// <summary>
        /// The stored shelve is consumed by the next ShowShelvesView call, which clears it.
        /// </summary>
        internal void SetShelveToSelect(ChangesetInfo shelveToSelect)
        {
            mShelveToSelect = shelveToSelect;
        }

        /// <summary>
        /// The undelete and shelves views share the inner split view's single subview, so opening
        /// shelves unchecks the undelete toggle first. The first call builds the shelves view and
        /// registers it with the view host. HideShelvesView is handed over as its close callback,
        /// and the lambda unregisters it when it is disposed. Later calls refresh the existing view
        /// and select the pending shelve.
        /// </summary>
        internal void ShowShelvesView()
        {
            mUndeletedToggleButton.IsChecked = false;

            if (mShelvesView == null)
            {
                mShelvesView = ShelvesView.BuildForGluon(
                    mWkInfo, mWindow, mShelveToSelect, mXMergeToolLauncher,
                    this, mViewHost, mWindow, this, this, mProgressOperationHandler,
                    mUpdateProgress, mPendingChangesUpdater, mIncomingChangesUpdater,
                    mShelvedChangesUpdater, mNotifyStatusBar, mDynamicSplitView,
                    mPreferencesWindowHandler, HideShelvesView,
                    (shelvesView) =>
                    {
                        mViewHost.RemoveRefreshableView(
                            ViewType.ShelvedChangesView, shelvesView);
                    });

                mViewHost.AddRefreshableView(ViewType.ShelvedChangesView, mShelvesView);
            }
            else
            {
                mShelvesView.RefreshAndSelect(mShelveToSelect);
            }

            // Cleared so that a later reopen does not select the same shelve again.
            mShelveToSelect = null;

            ReplaceCurrentDynamicView(
                mShelvesView, SHELVES_SPLIT_VIEW_INIT_PROPORTION, SHELVES_SPLIT_VIEW_MIN_WIDTH);
        }

        /// <summary>
        /// Builds the group info from the selected nodes relative to the workspace root, then adds
        /// whether a workspace-content diff applies to the current selection.
        /// </summary>
        public SelectedChangesGroupInfo GetSelectedChangesGroupInfo()
        {
            SelectedChangesGroupInfo info =
                PendingChangesTreeSelection.GetSelectedChangesGroupInfo(
                    mWkInfo.ClientPath,
                    mCheckinArea.PlasticTree.GetSelectedNodes());

            info.IsApplicableDiffWorkspaceContent =
                PendingChangesTreeSelection.IsApplicableDiffWorkspaceContent(
                    mCheckinArea.PlasticTree);

            return info;
        }

        /// <summary>
        /// Applies the filter or ignore rule to the selected paths; the dialog lets the user
        /// confirm rules that affect ignored items.
        /// </summary>
        void IFilesFilterPatternsMenuOperations.AddFilesFilterPatterns(
            FilterTypes type,
            FilterActions action,
            FilterOperationType operation)
        {
            List<string> selectedPaths = PendingChangesTreeSelection.GetSelectedPaths(
                mCheckinArea.PlasticTree);

            AddFilesFilterPatternsOperation.Run(
                mViewHost,
                selectedPaths,
                type,
                action,
                operation,
                mWkInfo,
                new LaunchConfirmIgnoredRulesDialog(mWindow),
                mPendingChangesUpdater);
        }

        void IOpenMenuOperations.Open()
        {
            OpenOperation.Open(
                PendingChangesTreeSelection.GetSelectedPaths(
                    mCheckinArea.PlasticTree));
        }

        /// <summary>
        /// An async void method cannot pass exceptions to a caller, so all failures are caught and
        /// reported here. A null path from the executable picker ends the call without opening
        /// anything.
        /// </summary>
        async void IOpenMenuOperations.OpenWith()
        {
            try
            {
                string exePath =
                    await FileSystemOperation.GetExePath(mWindow);

                if (exePath == null)
                    return;

                OpenOperation.OpenWith(exePath,
                    PendingChangesTreeSelection.GetSelectedPaths(
                        mCheckinArea.PlasticTree));
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        void IOpenMenuOperations.OpenWithCustom(string exePath, string args)
        {
            OpenOperation.OpenWith(exePath,
                PendingChangesTreeSelection.GetSelectedPaths(
                    mCheckinArea.PlasticTree), args);
        }

        /// <summary>
        /// Unlike the other open actions, which use every selected path, this one opens a single
        /// selected path.
        /// </summary>
        void IOpenMenuOperations.OpenInExplorer()
        {
            FileSystemOperation.OpenInExplorer(
                PendingChangesTreeSelection.GetSelectedPath(
                    mCheckinArea.PlasticTree));
        }

        /// <summary>
        /// Works on the selected tree nodes, unlike the toolbar Undo, which works on the checked
        /// changes through GetCheckedChanges.
        /// </summary>
        void ICheckinViewMenuOperations.UndoChanges()
        {
            List<ChangeInfo> changesToUndo =
                PendingChangesTreeSelection.GetSelectedChanges(
                    mCheckinArea.PlasticTree.GetSelectedNodes(), true);

            UndoChanges(changesToUndo,
                mCheckinArea.GetDependenciesCandidates(changesToUndo, true));
        }

        /// <summary>
        /// The dependencies dialog lets the user add related changes. When the checkout succeeds,
        /// CheckoutSuccesfullyFinished resets the checked state of the changes that were checked
        /// out.
        /// </summary>
        void ICheckinViewMenuOperations.Checkout()
        {
            List<ChangeInfo> changes =
                PendingChangesTreeSelection.GetSelectedChanges(
                    mCheckinArea.PlasticTree.GetSelectedNodes());

            var operation = new CheckoutUIOperation(mWkInfo, mViewHost,
                new LaunchDependenciesDialog(mWindow,
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.CheckoutWithDependenciesMessage)),
                mProgressControls, new PlasticGuiMessage(mWindow), mPendingChangesUpdater);

            operation.Checkout(
                changes,
                mCheckinArea.GetDependenciesCandidates(changes, true),
                CheckoutSuccesfullyFinished);
        }

        void ICheckinViewMenuOperations.Delete()
        {
            CheckinViewDeleteOperation.DeletePrivate(
                PendingChangesTreeSelection.GetSelectedChanges(
                    mCheckinArea.PlasticTree.GetSelectedNodes()),
                mProgressControls,
                mViewHost,
                null,
                new PlasticGuiMessage(mWindow),
                mPendingChangesUpdater);
        }

        /// <summary>
        /// If the window has no clipboard, the null-conditional skips the copy. Otherwise the
        /// selected paths are formatted as absolute paths, or relative to the workspace root when
        /// relativePath is true.
        /// </summary>
        void ICheckinViewMenuOperations.CopyFilePath(bool relativePath)
        {
            mWindow.Clipboard?.SetTextAsync(
                GetFilePathList.FromSelectedPaths(
                    PendingChangesTreeSelection.GetSelectedPaths(mCheckinArea.PlasticTree),
                    relativePath,
                    mWkInfo.ClientPath));
        }

        /// <summary>
        /// Diffs one change against the workspace content; it returns early when no single change
        /// is selected. For a moved item, GetChangedForMoved supplies the related changed entry so
        /// the diff can show its content too.
        /// </summary>
        void ICheckinViewMenuOperations.Diff()
        {
            ChangeInfo selectedChange =
                PendingChangesTreeSelection.GetSelectedChange(
                    mCheckinArea.PlasticTree);

            if (selectedChange == null)
                return;

            DiffOperation.DiffWorkspaceContent(mWkInfo,
                selectedChange,
                mCheckinArea.GetChangedForMoved(selectedChange),
                mProgressControls,
                new XDiffLauncher(),
                new ImageDiffLauncher());
        }

        void IChangelistMenuOperations.MoveToChangelist(
            List<ChangeInfo> changes,
            string targetChangelist)
        {
            ChangelistOperations.MoveToChangelist(mWkInfo, this, changes, targetChangelist);
        }

        void IChangelistMenuOperations.MoveToNewChangelist(List<ChangeInfo> changes)
        {
            AsyncChangelistOperations.MoveToNewChangelist(mWkInfo, mWindow, this, changes);
        }

        /// <summary>
        /// Passes the selected changelist nodes so that CheckinAsync gathers changes for them,
        /// whereas the toolbar button passes null.
        /// </summary>
        void IChangelistMenuOperations.Checkin()
        {
            CheckinAsync(mCheckinArea.Tree.GetSelectedNodesOfType<ChangelistNode>());
        }

        void IChangelistMenuOperations.Shelve()
        {
            Shelve(mCheckinArea.Tree.GetSelectedNodesOfType<ChangelistNode>());
        }

        void IChangelistMenuOperations.Undo()
        {
            Undo(mCheckinArea.Tree.GetSelectedNodesOfType<ChangelistNode>());
        }

        void IChangelistMenuOperations.CreateNew()
        {
            AsyncChangelistOperations.CreateNew(mWkInfo, mWindow, this);
        }

        /// <summary>
        /// Edits the changelist of the row selection's current item, which is cast directly to
        /// ChangelistNode.
        /// </summary>
        void IChangelistMenuOperations.Edit()
        {
            AsyncChangelistOperations.Edit(
                mWkInfo, mWindow, this,
                ((ChangelistNode)mCheckinArea.Tree.RowSelection.SelectedItem).ChangelistInfo);
        }

        void IChangelistMenuOperations.Delete()
        {
            ChangelistOperations.Delete(mWkInfo, this,
                mCheckinArea.Tree.GetSelectedNodesOfType<ChangelistNode>());
        }

        /// <summary>
        /// Projects each selected changelist node to its info; when no changelist row is selected,
        /// it returns an empty list.
        /// </summary>
        List<ChangeListInfo> IChangelistMenuOperations.GetSelectedChangelistInfos()
        {
            List<ChangeListInfo> result = new List<ChangeListInfo>();

            List<ChangelistNode> changelists =
                mCheckinArea.Tree.GetSelectedNodesOfType<ChangelistNode>();

            foreach (ChangelistNode changelist in changelists)
                result.Add(changelist.ChangelistInfo);

            return result;
        }

        /// <summary>
        /// Launches the tool once for each selected change, passing its path and its repository
        /// spec, or an empty string when the spec is null. The first failed launch stops the loop,
        /// so the remaining changes are not processed.
        /// </summary>
        void IExternalToolsMenuOperations.LaunchExternalTool(ExternalTool tool)
        {
            List<ChangeInfo> changes =
                PendingChangesTreeSelection.GetSelectedChanges(
                    mCheckinArea.PlasticTree.GetSelectedNodes());

            foreach (ChangeInfo change in changes)
            {
                string repositoryNameOrPathSpec =
                    change.RepositorySpec != null ?
                        change.RepositorySpec.ToString() : string.Empty;

                if (!LaunchExternalToolOperation.Run(
                        tool,
                        change.Path,
                        repositoryNameOrPathSpec,
                        mWkInfo.ClientPath))
                {
                    return;
                }
            }
        }

        WorkspaceInfo IExternalToolsMenuOperations.GetWorkspaceInfo()
        {
            return mWkInfo;
        }

        ExternalTool.ExternalToolTarget IExternalToolsMenuOperations.GetExternalToolTarget()
        {
            return ExternalTool.ExternalToolTarget.PendingChangesViewContextMenu;
        }

        /// <summary>
        /// The check-in operation's warning panel maps onto the progress controls: expanding shows
        /// a notification and collapsing hides the progress area.
        /// </summary>
        void CheckinUIOperation.ICheckinView.ExpandWarningMessagePanel(string text)
        {
            mProgressControls.ShowNotification(text);
        }

        void CheckinUIOperation.ICheckinView.CollapseWarningMessagePanel()
        {
            mProgressControls.HideProgress();
        }

        /// <summary>
        /// mLastCheckinComments follows the text box through the text observer set in
        /// CreateCheckinView, so this also clears the comment that Dispose would save.
        /// </summary>
        void CheckinUIOperation.ICheckinView.ClearComments()
        {
            mCommentsPanel.TextBox.Text = string.Empty;
        }

        /// <summary>
        /// A null comment leaves the box untouched. Otherwise the caret moves to the end of the new
        /// text and the box takes focus, so the user can keep typing.
        /// </summary>
        void IRecentComments.SetComments(string comments)
        {
            if (comments == null)
                return;

            mCommentsPanel.TextBox.Text = comments;
            mCommentsPanel.TextBox.CaretIndex = comments.Length;
            mCommentsPanel.TextBox.FocusAsync();
        }

        List<IPlasticTreeNode> CheckinViewMenu.IGetSelectedNodes.GetSelectedNodes()
        {
            return DataGridOperations.GetSelectedNodes<IPlasticTreeNode>(mCheckinArea.Tree);
        }

        /// <summary>
        /// Any open diff view is closed and the shelves selection cleared first. An empty error
        /// list hides the errors panel; otherwise the panel is shown and filled with the messages.
        /// </summary>
        void ICheckinView.OnShelvesetApplied(List<ErrorMessage> errorMessages)
        {
            CloseDiffView(true);

            if (errorMessages.Count == 0)
            {
                HideErrorsPanel();
                return;
            }

            ShowErrorsPanel();
            mErrorsPanel.Fill(errorMessages);
        }

        void IDisposable.Dispose()
        {
            Dispose();
        }

        /// <summary>
        /// The diff view is created lazily the first time and reused afterwards with new
        /// parameters. On creation, the first column of the inner split view gets a minimum width
        /// of DIFF_VIEW_MIN_WIDTH. The diff then replaces the check-in grid in the main container,
        /// so the pending-changes buttons are disabled until CloseDiffView restores the grid.
        /// </summary>
        void ShelvesView.IDiffViewContainer.ShowDiffViewForParameters(DiffWindowParameters parameters)
        {
            if (mDiffView == null)
            {
                mDiffView = DiffView.CreateForView(parameters,
                    mViewHost, mNotifyStatusBar, mWindow, this, mShelvesView);

                mDynamicSplitView.ColumnDefinitions[0].MinWidth = DIFF_VIEW_MIN_WIDTH;
            }
            else
            {
                mDiffView.UpdateData(parameters);
            }

            mMainViewContainer.Child = mDiffView;

            DisablePendingChangesButtons();
        }

        void ShelvesView.IDiffViewContainer.ShowAttributesPanel()
        {
            mShelvesView.ShowAttributesPanel();
        }

        /// <summary>
        /// Acts only when the Bounds change starts from no bounds or empty bounds, which happens
        /// when the view first gets a real size. At that point the details panel or the shelves
        /// view is reopened if its toggle, restored from config, is checked and the outer split
        /// view is not already showing a subview.
        /// </summary>
        private void CheckinView_PropertyChanged(object sender, AvaloniaPropertyChangedEventArgs e)
        {
            if (e.Property != BoundsProperty)
                return;

            Rect? bounds = e.OldValue as Rect?;

            if (bounds != null && !bounds.Value.IsEmpty())
                return;

            bool bIsSplitViewOpened = mContainerSplitView.IsSubViewVisible();

            if (mDetailsToggleButton.IsChecked.Value && !bIsSplitViewOpened)
                ShowDetails();

            if (mShowShelvesToggleButton.IsChecked.Value && !bIsSplitViewOpened)
                ShowShelvesView();
        }

        private void ChangesTree_DoubleTapped(object sender, RoutedEventArgs args)
        {
            ProcessDataGridEvent.DoubleTapped(
                mCheckinArea.Tree, OnPendingChangesTreeDoubleTapped, args);
        }

        private void ChangesTree_ContextRequested(object sender, ContextRequestedEventArgs e)
        {
            ProcessDataGridEvent.ContextRequested(
                mCheckinArea.Tree, mCheckinViewMenu, (Control)sender, e);
        }

        /// <summary>
        /// The spacebar toggles the checked state of the selected changes and always marks the key
        /// as handled. Any other key goes to the menu's shortcuts, and it is marked handled only if
        /// the menu used it.
        /// </summary>
        private void ChangesTree_KeyDown(object sender, KeyEventArgs keyEvent)
        {
            if (KeyboardEvents.IsSpacebarPressed(keyEvent))
            {
                keyEvent.Handled = true;
                mCheckinArea.ToggleSelectedChanges();
                return;
            }

            keyEvent.Handled = mCheckinViewMenu.ProcessKeyEvent(keyEvent);
        }

        /// <summary>
        /// A double tap opens a diff only when exactly one row is selected and that row can be
        /// diffed against the workspace; otherwise it does nothing.
        /// </summary>
        private void OnPendingChangesTreeDoubleTapped()
        {
            if (mCheckinArea.Tree.RowSelection.SelectedItems.Count != 1)
                return;

            if (!PendingChangesTreeSelection.IsApplicableDiffWorkspaceContent(
                    mCheckinArea.PlasticTree))
                return;

            ((ICheckinViewMenuOperations)this).Diff();
        }

        private void CheckinButton_Click(object sender, EventArgs e)
        {
            CheckinAsync();
        }

        private void ShelveButton_Click(object sender, EventArgs e)
        {
            Shelve();
        }

        /// <summary>
        /// The click is reported to GuiHelp as a possible sign of user frustration, under the
        /// pending-changes view and the "refresh" key, before the refresh runs.
        /// </summary>
        private void RefreshButton_Click(object sender, EventArgs e)
        {
            mGuiHelp.NotifyPossibleFrustration(
                ViewType.PendingChangesView,
                "refresh",
                DateTime.UtcNow);
            Refresh();
        }

        /// <summary>
        /// Null means no changelist restriction, so Undo acts on all checked changes.
        /// </summary>
        private void UndoButton_Click(object sender, EventArgs e)
        {
            Undo(null);
        }

        /// <summary>
        /// An async void handler must catch its own exceptions, because nothing awaits it.
        /// </summary>
        private async void OptionsButton_Click(object sender, EventArgs e)
        {
            try
            {
                await OpenOptionsDialogAsync();
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Unchecking hides the shared subview. Checking first unchecks the shelves toggle, because
        /// both views use the same subview slot, and then shows the undelete view.
        /// </summary>
        private void UndeleteToggleButton_Click(object sender, EventArgs e)
        {
            if (!mUndeletedToggleButton.IsChecked.Value)
            {
                mDynamicSplitView.HideSubview();
                return;
            }

            mShowShelvesToggleButton.IsChecked = false;
            ShowUndeleteView();
        }

        private void ShowShelvesToggleButton_Click(object sender, EventArgs e)
        {
            if (!mShowShelvesToggleButton.IsChecked.Value)
            {
                HideShelvesView();
                return;
            }

            ShowShelvesView();
        }

        private void DetailsToggleButton_Click(object sender, EventArgs e)
        {
            if (mDetailsToggleButton.IsChecked.Value)
            {
                ShowDetails();
                return;
            }

            HideDetails();
        }

        /// <summary>
        /// The newText argument is not used; the current text box value is read instead and kept
        /// for Dispose to persist.
        /// </summary>
        private void CommentsText_TextDidChange(string newText)
        {
            mLastCheckinComments = mCommentsPanel.TextBox.Text;
        }

        /// <summary>
        /// Also serves as the shelves view's close callback. It unchecks the toggle, closes any
        /// diff view with the shelves selection cleared, and hides the shared subview.
        /// </summary>
        private void HideShelvesView()
        {
            mShowShelvesToggleButton.IsChecked = false;
            CloseDiffView(true);
            mDynamicSplitView.HideSubview();
        }

        void ShelvesView.IDiffViewContainer.CloseDiffView(bool bClearShelvesViewSelection)
        {
            CloseDiffView(bClearShelvesViewSelection);
        }

        /// <summary>
        /// Together with DisablePendingChangesButtons, this toggles the same ten controls; any
        /// control added to one list needs adding to the other. The refresh button and the comment
        /// box are in neither list.
        /// </summary>
        private void EnablePendingChangesButtons()
        {
            mCheckinButton.IsEnabled = true;
            mUndoButton.IsEnabled = true;
            mShelveButton.IsEnabled = true;
            mKeepLockedCheckButton.IsEnabled = true;
            mShowShelvesToggleButton.IsEnabled = true;
            mUndeletedToggleButton.IsEnabled = true;
            mOptionsButton.IsEnabled = true;
            mFilterEntry.IsEnabled = true;
            mDetailsToggleButton.IsEnabled = true;
            mHelpButton.IsEnabled = true;
        }

        private void DisablePendingChangesButtons()
        {
            mCheckinButton.IsEnabled = false;
            mUndoButton.IsEnabled = false;
            mShelveButton.IsEnabled = false;
            mKeepLockedCheckButton.IsEnabled = false;
            mShowShelvesToggleButton.IsEnabled = false;
            mUndeletedToggleButton.IsEnabled = false;
            mOptionsButton.IsEnabled = false;
            mFilterEntry.IsEnabled = false;
            mDetailsToggleButton.IsEnabled = false;
            mHelpButton.IsEnabled = false;
        }

        /// <summary>
        /// Does nothing when the shelves view was never built, since only that view opens a diff
        /// here. Otherwise it puts the check-in grid back, re-enables the buttons, closes the
        /// attributes panel and drops the diff minimum width back to 0. It runs even when no diff
        /// is showing, for example from OnShelvesetApplied.
        /// </summary>
        private void CloseDiffView(bool bClearShelvesViewSelection)
        {
            if (mShelvesView == null)
                return;

            mMainViewContainer.Child = mCheckinView;

            EnablePendingChangesButtons();

            mShelvesView.CloseAttributesPanel();

            mDynamicSplitView.ColumnDefinitions[0].MinWidth = 0;

            if (bClearShelvesViewSelection)
                mShelvesView.ClearSelection();
        }

        /// <summary>
        /// Passed to the undelete view as its close callback; it only keeps the toggle's state in
        /// step.
        /// </summary>
        private void OnUndeleteClose()
        {
            mUndeletedToggleButton.IsChecked = false;
        }

        /// <summary>
        /// Built and registered with the view host on first use; later calls refresh the existing
        /// instance instead. Afterwards the view is placed in the shared subview slot and focused.
        /// </summary>
        private void ShowUndeleteView()
        {
            if (mUndeleteView == null)
            {
                mUndeleteView = new Undelete.UndeleteView(
                    mWkInfo, mViewHost, mWindow, this,
                    mDynamicSplitView, mGuiHelp, mNotifyStatusBar, OnUndeleteClose);

                mViewHost.AddRefreshableView(ViewType.UndeleteView, mUndeleteView);
            }
            else
            {
                mUndeleteView.Refresh();
            }

            ReplaceCurrentDynamicView(
                mUndeleteView, UNDELETE_SPLIT_VIEW_INIT_PROPORTION, UNDELETE_SPLIT_VIEW_MIN_WIDTH);

            mUndeleteView.Focus();
        }

        /// <summary>
        /// The current filter text is passed along with the help objects so that CheckinArea can
        /// decide which help to show.
        /// </summary>
        private void HelpButton_Click(object sender, EventArgs e)
        {
            mCheckinArea.ShowHelp(
                mGuiHelpEvents, mGuiHelp, mHelpPanel,
                mFilterEntry.GetText());
        }

        /// <summary>
        /// If the requested view is already the subview, it is only shown again, which keeps the
        /// size the user set. Otherwise the old subview is hidden and the new one is installed with
        /// its proportion and minimum width, then shown. For example, the shelves view goes in at a
        /// proportion of 0.4 with a minimum width of 375.
        /// </summary>
        private void ReplaceCurrentDynamicView(
            Panel dynamicView,
            double initProportion,
            int minWidth)
        {
            if (mDynamicSplitView.GetSubview() == dynamicView)
            {
                mDynamicSplitView.ShowSubview();
                return;
            }

            mDynamicSplitView.HideSubview();
            mDynamicSplitView.SetSubview(
                dynamicView, initProportion, minWidth, -1);
            mDynamicSplitView.ShowSubview();
        }

        /// <summary>
        /// This view is passed as the IShowContentView, so FillTable can switch between the
        /// empty-state panel and the tree. The filter entry is passed too, so the current filter
        /// applies to the new rows.
        /// </summary>
        private void FillView(PendingChangesStatus pendingChangesStatus)
        {
            mCheckinArea.FillTable(
                mProgressControls, mGuiHelpEvents, mGuiHelp, mHelpPanel,
                pendingChangesStatus, mNewChangesInWk, mFilterEntry, this);

            mCommentsPanel.UpdateCommentsHistoryVisibility();
        }

        /// <summary>
        /// A null or empty stored comment leaves both the text box and mLastCheckinComments as they
        /// are.
        /// </summary>
        private void InitializeCheckinComments(
            Guid wkGuid, CommentsPanel commentsPanel)
        {
            string deserializedComment =
                PendingChangesCommentsStorage.GetComment(wkGuid);

            if (string.IsNullOrEmpty(deserializedComment))
                return;

            commentsPanel.TextBox.Text = deserializedComment;
            mLastCheckinComments = deserializedComment;
        }

        /// <summary>
        /// A shelve runs through the same path as a check-in, with the shelve flag set.
        /// </summary>
        private void Shelve(List<ChangelistNode> selectedChangelists = null)
        {
            CheckinAsync(selectedChangelists, true);
        }

        /// <summary>
        /// The steps run in order, and each can stop the check-in. First the user may cancel over
        /// unsaved diff edits. Next the checked changes and their dependency candidates are
        /// gathered, and an empty set shows a warning. Then the empty-comment prompt may decline.
        /// The operation then receives the comment text, the keep-locked state and the shelve flag.
        /// Its preferences callback opens the shelve options, and the success delegate chooses
        /// between the shelve and check-in notifications.
        /// </summary>
        private async void CheckinAsync(
            List<ChangelistNode> selectedChangelists = null,
            bool bShelve = false)
        {
            try
            {
                DiffUnsavedChangesHandler.HandleUnsavedChanges(
                    mCheckinArea.DiffViewer,
                    out bool cancel);

                if (cancel)
                    return;

                mCheckinArea.GetCheckedChanges(
                    selectedChangelists, false,
                    out List<ChangeInfo> changesToCheckin,
                    out List<ChangeInfo> dependenciesCandidates);

                if (CheckEmptyOperation(changesToCheckin))
                {
                    mProgressControls.ShowWarning(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.CheckinNoItemsSelectedMessage));
                    return;
                }

                if (!await EmptyCommentWarning.CanProceedWithEmptyCommentAsync(
                        bShelve, mWindow, mCommentsPanel, mPreferencesWindowHandler))
                {
                    return;
                }

                CheckinUIOperation checkinOperation = new CheckinUIOperation(
                     mWkInfo, mViewHost, mProgressControls,
                     new PlasticGuiMessage(mWindow), new LaunchCheckinConflictsDialog(mWindow),
                     new LaunchDependenciesDialog(mWindow,
                         PlasticLocalization.GetString(
                             PlasticLocalization.Name.CheckinIncludedDependenciesConfirmationQuestion)),
                     this, mCheckinProgress, mXMergeToolLauncher,
                     mPendingChangesUpdater);

                checkinOperation.Checkin(
                    changesToCheckin,
                    dependenciesCandidates,
                    mCommentsPanel.TextBox.Text,
                    mKeepLockedCheckButton.IsChecked.Value, bShelve,
                    () =>
                    {
                        mPreferencesWindowHandler.LaunchPreferencesWindowInFirstActiveWindow(
                            PreferencesToolbarArea.TabItem.ShelvesOptions);
                    },
                    null, null, bShelve ?
                        new SuccessOperationDelegateForCreatedChangeset(ShelveSuccessfullyFinished) :
                        new SuccessOperationDelegateForCreatedChangeset(CheckinSuccessfullyFinished));

                // The help event is recorded once the operation has been started.
                mGuiHelpEvents.AddGuiEvent("checkin-done", DateTime.Now);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Shows an eight-second information notification for the new shelve; its close callback
        /// disposes it.
        /// </summary>
        private void ShelveSuccessfullyFinished(
            RepositorySpec repSpec,
            long createdChangesetId)
        {
            ShelveNotification shelveMessage = new ShelveNotification(
               mWkInfo, repSpec, mWindow,
               mPendingChangesUpdater,
               mIncomingChangesUpdater,
               mShelvedChangesUpdater,
               null,
               mViewHost,
               createdChangesetId);

            mWindow.WindowNotificationControl?.Show(
                shelveMessage,
                Avalonia.Controls.Notifications.NotificationType.Information,
                TimeSpan.FromSeconds(8),
                null,
                () => shelveMessage.Dispose());
        }

        /// <summary>
        /// Same pattern as the shelve notification, but for a new changeset created by a check-in.
        /// </summary>
        private void CheckinSuccessfullyFinished(
            RepositorySpec repSpec,
            long createdChangesetId)
        {
            CheckinNotification checkinMessage = new CheckinNotification(
                mWkInfo, repSpec, mWindow,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                null,
                mViewHost,
                createdChangesetId);

            mWindow.WindowNotificationControl?.Show(
                checkinMessage,
                Avalonia.Controls.Notifications.NotificationType.Information,
                TimeSpan.FromSeconds(8),
                null,
                () => checkinMessage.Dispose());
        }

        private void UndoSuccessfullyFinished()
        {
            ShowWindowNotification.ForUndoCompleted(
                mWindow.WindowNotificationControl);
        }

        /// <summary>
        /// Undoes the checked changes, optionally restricted to the given changelists. An empty
        /// result shows a warning and does not start the undo operation.
        /// </summary>
        private void Undo(List<ChangelistNode> selectedChangelists)
        {
            mCheckinArea.GetCheckedChanges(
                selectedChangelists, true,
                out List<ChangeInfo> changesToUndo,
                out List<ChangeInfo> dependenciesCandidates);

            if (CheckEmptyOperation(changesToUndo))
            {
                mProgressControls.ShowWarning(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.UndoNoItemsSelectedMessage));
                return;
            }

            UndoChanges(changesToUndo, dependenciesCandidates);
        }

        private async Task OpenOptionsDialogAsync()
        {
            await CheckinOptionsDialog.ChangeOptions(
                mWindow, this);
        }

        /// <summary>
        /// Treats both null and an empty list as nothing to operate on.
        /// </summary>
        private bool CheckEmptyOperation(List<ChangeInfo> elements)
        {
            if (elements == null || elements.Count == 0)
                return true;

            return false;
        }

        /// <summary>
        /// The panel is notified before it is shown, so it can prepare its content first.
        /// </summary>
        private void ShowDetails()
        {
            mDetailsPanel.OnViewOpened();

            mContainerSplitView.ShowSubview();
        }

        private void HideDetails()
        {
            mContainerSplitView.HideSubview();
        }

        /// <summary>
        /// Shared by the menu undo and the toolbar undo. The dependencies dialog can add related
        /// changes, and a successful undo shows the undo-completed notification.
        /// </summary>
        private void UndoChanges(
            List<ChangeInfo> changesToUndo,
            List<ChangeInfo> dependenciesCandidates)
        {
            var operation = new UndoUIOperation(mWkInfo, mViewHost,
                new LaunchDependenciesDialog(mWindow,
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.UndoWithDependenciesMessage)),
                mProgressControls, mPendingChangesUpdater, mIncomingChangesUpdater);

            operation.Undo(
                changesToUndo,
                dependenciesCandidates,
                null,
                UndoSuccessfullyFinished);
        }

        /// <summary>
        /// Clears the remembered checked state of the changes that were just checked out.
        /// </summary>
        private void CheckoutSuccesfullyFinished(List<ChangeInfo> changes)
        {
            mCheckedStateManager.ResetStateForCheckedOutChanges(changes);
        }

        /// <summary>
        /// The shelves toggle is written to the global config, and the details open state, size and
        /// panel data are written under the same "CheckinView" key that the constructor reads.
        /// </summary>
        private void SaveSettings()
        {
            PlasticGuiConfig.Get().Configuration.ShowShelvesView =
                mShowShelvesToggleButton.IsChecked.Value;
            PlasticGuiConfig.Get().Save();

            DetailsPanelSettings.SaveDetailsPanelSettings(
                PlasticGuiConfig.GetConfigFile(), "CheckinView",
                new DetailsPanelSettings.Data(
                    mContainerSplitView.IsSubViewVisible(),
                    mContainerSplitView.GetSubviewSize(),
                    mDetailsPanel.GetConfigData()));
        }

        /// <summary>
        /// The bottom row gets a minimum height of 200 while errors are shown; HideErrorsPanel sets
        /// it back to 0 so the row collapses.
        /// </summary>
        private void ShowErrorsPanel()
        {
            mErrorsSplitter.IsVisible = true;
            mErrorsPanel.IsVisible = true;

            mErrorsRow.MinHeight = BOTTOM_ROW_MIN_HEIGHT;
        }

        private void HideErrorsPanel()
        {
            mErrorsPanel.ClearErrorTextBox();

            mErrorsSplitter.IsVisible = false;
            mErrorsPanel.IsVisible = false;

            mErrorsRow.MinHeight = 0;
        }

        /// <summary>
        /// The empty-state panel is built the first time it is needed and then swapped in place of
        /// CheckinArea inside the overlay control.
        /// </summary>
        void CheckinArea.IShowContentView.ShowEmptyStatePanel()
        {
            if (mEmptyStatePanel == null)
                mEmptyStatePanel = CreateEmptyStatePanel();

            ReplacePendingChangesGridMainArea(mCheckinArea, mEmptyStatePanel);
        }

        void CheckinArea.IShowContentView.ShowContentPanel()
        {
            ReplacePendingChangesGridMainArea(mEmptyStatePanel, mCheckinArea);
        }

        /// <summary>
        /// Returns early if the incoming panel is already present, so repeated calls on each fill
        /// neither add it twice nor remove the panel that is showing.
        /// </summary>
        private void ReplacePendingChangesGridMainArea(
            Panel panelToRemove,
            Panel panelToAdd)
        {
            if (mOverlayProgressControl.Children.Contains(panelToAdd))
                return;

            mOverlayProgressControl.Children.Remove(panelToRemove);

            mOverlayProgressControl.AddTargetControl(panelToAdd);
        }

        /// <summary>
        /// The nesting runs from inside out. CheckinArea sits in the overlay progress control,
        /// which sits in the check-in grid with the comments and errors panels. That grid goes in
        /// the main container Border, which the inner split view holds next to the undelete or
        /// shelves subview. The outer split view then holds that inner one next to the details
        /// panel. The creation order matters: the details panel needs the outer split view, and the
        /// progress controls need the buttons and the comment box created earlier.
        /// </summary>
        private void BuildComponents(
            IUpdatePendingChanges updatePendingChanges,
            DetailsPanelSettings.Data configData)
        {
            mCheckinArea = new CheckinArea(mWindow, mWkInfo,
                mCheckedStateManager, this, updatePendingChanges);

            mOverlayProgressControl = new OverlayProgressControl(
                mCheckinArea);

            mCheckinView = CreateCheckinView(mOverlayProgressControl);

            mMainViewContainer = new Border()
            {
                Child = mCheckinView
            };

            mDynamicSplitView = new PlasticSplitView(mMainViewContainer);

            mContainerSplitView = new PlasticSplitView(mDynamicSplitView);

            mDetailsPanel = new DetailsPanel(
                mWkInfo, mWindow, mViewHost, mContainerSplitView,
                new CheckinViewPreviewDescriptorBuilder(),
                mNotifyStatusBar, mUpdateProgress, mGuiHelpEvents,
                mPendingChangesUpdater, mIncomingChangesUpdater,
                configData.PanelsHeight);

            mCheckinArea.SetDetailsPanel(mDetailsPanel);

            mButtonsArea = CreateButtonsArea(
                mCheckinArea.PlasticTree, configData.IsOpened);

            // The details subview gets the width stored in config, while the proportion and the
            // minimum width come from the constants.
            mContainerSplitView.SetSubview(
                mDetailsPanel, DETAILS_SPLIT_VIEW_INIT_PROPORTION,
                DETAILS_SPLIT_VIEW_MIN_WIDTH, configData.Width);

            Border detailsViewContainer = new Border()
            {
                BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.SplitterBorderBrush),
                BorderThickness = new Thickness(1, 1, 1, 1),
                Child = mContainerSplitView
            };

            // Its help actions include mFilterEntry.ClearFilter, which is captured when the
            // dictionary is built, so this must come after CreateButtonsArea.
            mHelpPanel = HelpPanel.BuildForGluon(
                ViewType.CheckinView, 
                BuildHelpActions(PlasticGui.Plastic.API),
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.HelpProTip));

            this.AddChildren(
                mButtonsArea, null, detailsViewContainer,
                null, mHelpPanel);

            // The progress controls receive the status bar, the overlay and the interactive
            // controls of the view, including the tree and its check-all checkbox.
            mProgressControls = new ProgressControlsForViews(
                mNotifyStatusBar, mOverlayProgressControl,
                mRefreshButton, mCheckinButton, mCommentsPanel.TextBox, mUndoButton,
                mShelveButton, mOptionsButton, mKeepLockedCheckButton,
                mCheckinArea.Tree, mCheckinArea.CheckAllCheckbox,
                mShowShelvesToggleButton, mUndeletedToggleButton,
                mHelpButton                
            );
        }

        /// <summary>
        /// Builds five rows. Row 0 holds the comments at a fixed 90 px with a 53 px minimum, and
        /// row 1 an auto-sized splitter. Row 2 is the star-sized changes area with a 170 px
        /// minimum. Row 3 holds the errors splitter and row 4 the errors panel, both auto-sized.
        /// </summary>
        private Grid CreateCheckinView(Panel checkinArea)
        {
            Grid result = new Grid();

            const int PROPERTIES_PANEL_ROW_HEIGHT = 90;
            const int PROPERTIES_PANEL_ROW_MIN_HEIGHT = 53;
            const int CHECKIN_AREA_ROW_MIN_HEIGHT = 170;

            RowDefinition propertiesPanelRow = new RowDefinition();
            propertiesPanelRow.Height = new GridLength(
                PROPERTIES_PANEL_ROW_HEIGHT, GridUnitType.Pixel);
            propertiesPanelRow.MinHeight = PROPERTIES_PANEL_ROW_MIN_HEIGHT;

            RowDefinition hSplitterRow = new RowDefinition();
            hSplitterRow.Height = GridLength.Auto;

            RowDefinition checkinAreaViewRow = new RowDefinition();
            checkinAreaViewRow.MinHeight = CHECKIN_AREA_ROW_MIN_HEIGHT;

            RowDefinition helpPanelRow = new RowDefinition();
            helpPanelRow.Height = GridLength.Auto;

            mErrorsRow = new RowDefinition();
            mErrorsRow.Height = GridLength.Auto;

            result.RowDefinitions.Add(propertiesPanelRow);
            result.RowDefinitions.Add(hSplitterRow);
            result.RowDefinitions.Add(checkinAreaViewRow);
            result.RowDefinitions.Add(helpPanelRow);
            result.RowDefinitions.Add(mErrorsRow);

            mCommentsPanel = new CommentsPanel(
                Guid.Parse(mWkInfo.Id), this, "CheckinView");
            mCommentsPanel.Margin = new Thickness(5.5, 5.5, 5.5, 0.5);
            // This observer keeps mLastCheckinComments in step with every edit to the comment box.
            mEventExceptionsCatcher.SetObservableTextProperty(
                mCommentsPanel.TextBox, CommentsText_TextDidChange);

            GridSplitter hSplitter = AppUiFramework.ControlBuilder.Splitters.CreateHorizontalSplitter();
            hSplitter.BorderThickness = new Thickness(0, 0, 0, 1);
            // The splitter shows only a bottom border and is made 2 px shorter than the builder's
            // default.
            hSplitter.Height -= 2.0;

            mErrorsSplitter = AppUiFramework.ControlBuilder.Splitters.CreateHorizontalSplitter();

            mErrorsPanel = ErrorsPanel.BuildForCheckinView();

            Grid.SetRow(mCommentsPanel, 0);
            Grid.SetRow(hSplitter, 1);
            // CreateEmptyStatePanel also assigns row 2 to the empty-state panel.
            Grid.SetRow(checkinArea, 2);
            Grid.SetRow(mErrorsSplitter, 3);
            Grid.SetRow(mErrorsPanel, 4);

            result.Children.Add(mCommentsPanel);
            result.Children.Add(hSplitter);
            result.Children.Add(checkinArea);
            result.Children.Add(mErrorsSplitter);
            result.Children.Add(mErrorsPanel);

            return result;
        }

        /// <summary>
        /// Lays out two groups of controls. One holds refresh, check-in, undo, shelve and keep
        /// locked; the other holds the shelves, deleted, options, filter, details and help
        /// controls. The keep-locked checkbox has no handler; CheckinAsync reads its value.
        /// </summary>
        private Panel CreateButtonsArea(IFilterableTable filterableTable, bool detailsPanelIsOpened)
        {
            var buttonsPanel = new DockPanel();
            Thickness margin = new Thickness(0, 5, 5, 5);

            const int REFRESH_BUTTON_WIDTH = 18;
            mRefreshButton = AppUiFramework.ControlBuilder.Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.ActionRefresh),
                PlasticLocalization.GetString(PlasticLocalization.Name.RefreshButton) +
                    " (" + GetPlasticShortcut.ForRefresh().ToDisplayString() + ")",
                    REFRESH_BUTTON_WIDTH);
            mRefreshButton.Margin = margin;
            mEventExceptionsCatcher.SetClickEvent(
                mRefreshButton, RefreshButton_Click);

            mCheckinButton = AppUiFramework.ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CheckinLabel));
            mCheckinButton.Margin = margin;
            mEventExceptionsCatcher.SetClickEvent(
                mCheckinButton, CheckinButton_Click);

            mUndoButton = AppUiFramework.ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.UndoLabel));
            mUndoButton.Margin = margin;
            mEventExceptionsCatcher.SetClickEvent(
                mUndoButton, UndoButton_Click);

            mShelveButton = AppUiFramework.ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.Shelve));
            mShelveButton.Margin = margin;
            mEventExceptionsCatcher.SetClickEvent(
                mShelveButton, ShelveButton_Click);

            mKeepLockedCheckButton = AppUiFramework.ControlBuilder.Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.KeepLocked));
            mKeepLockedCheckButton.Margin = margin;

            mUndeletedToggleButton = AppUiFramework.ControlBuilder.Buttons.CreateToggleButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.Deleted));
            ToolTip.SetTip(mUndeletedToggleButton,
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.DeletedChangesToolTip));
            mUndeletedToggleButton.Margin = margin;
            mEventExceptionsCatcher.SetClickEvent(
                mUndeletedToggleButton, UndeleteToggleButton_Click);

            mOptionsButton = AppUiFramework.ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.OptionsButton));
            ToolTip.SetTip(mOptionsButton,
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.OptionsButtonTooltip));
            mEventExceptionsCatcher.SetClickEvent(
                mOptionsButton, OptionsButton_Click);

            mFilterEntry = new FilterEntry(filterableTable, window: this);
            mFilterEntry.Margin = new Thickness(0, 5, 0, 5);

            mDetailsToggleButton = AppUiFramework.ControlBuilder.Buttons.CreateToggleButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.Details));
            mDetailsToggleButton.Margin = margin;
            // Only the toggle state is restored here; the details subview itself is opened by
            // CheckinView_PropertyChanged once the view gets its first non-empty size.
            mDetailsToggleButton.IsChecked = detailsPanelIsOpened;
            mEventExceptionsCatcher.SetClickEvent(
                mDetailsToggleButton, DetailsToggleButton_Click);

            mShowShelvesToggleButton = ControlBuilder.Buttons.CreateToggleButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.Shelves));
            ToolTip.SetTip(mShowShelvesToggleButton,
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ActionShowShelves));
            mShowShelvesToggleButton.Margin = margin;
            mEventExceptionsCatcher.SetClickEvent(
                mShowShelvesToggleButton, ShowShelvesToggleButton_Click);
            // Likewise, the shelves view is not built here; a checked toggle makes
            // CheckinView_PropertyChanged open it when the view is first laid out.
            mShowShelvesToggleButton.IsChecked =
                PlasticGuiConfig.Get().Configuration.ShowShelvesView;

            const int PROPERTIES_BUTTON_WIDTH = 18;
            mHelpButton = AppUiFramework.ControlBuilder.Buttons.CreateButton(
                AppUiFramework.PlasticImages.GetImage(AppUiFramework.PlasticImages.Name.HelpIcon),
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.HelpButtonTooltip),
                 PROPERTIES_BUTTON_WIDTH);
            mEventExceptionsCatcher.SetClickEvent(
                mHelpButton, HelpButton_Click);

            buttonsPanel.AddChildren(
                null,
                new Control[]{ mRefreshButton, mCheckinButton, mUndoButton,
                        mShelveButton,
                        mKeepLockedCheckButton }, 
                null,
                new Control[]{ mShowShelvesToggleButton, mUndeletedToggleButton, mOptionsButton,
                        mFilterEntry,
                        mDetailsToggleButton,
                        mHelpButton }, 
                null);

            return buttonsPanel;
        }

        private static Panel CreateEmptyStatePanel()
        {
            var result = new EmptyStatePanel(PlasticImages.GetImage(PlasticImages.Name.EmptyChanges));
            result.SetExplanationText(
                PlasticLocalization.GetString(PlasticLocalization.Name.EmptyStateExplanationPendingChanges));
            Grid.SetRow(result, 2);
            return result;
        }

        /// <summary>
        /// Maps each help-panel action to a callback. The options entry wraps the async dialog in a
        /// lambda, and the other entries act on the workspace or the filter.
        /// </summary>
        Dictionary<HelpAction, Action> BuildHelpActions(IPlasticAPI api)
        {
            return
                new Dictionary<HelpAction, Action>()
                {
                    { HelpAction.Options, async () => await OpenOptionsDialogAsync() },
                    { HelpAction.ClearFilter, mFilterEntry.ClearFilter },
                    { HelpAction.OpenConfigureLockRulesPage,
                        () => OpenConfigureLockRulesPage.Run(mWkInfo, api) },
                    { HelpAction.AddIgnoreRulesForUnity,
                        () => AddIgnoreRules.ForUnity(mWkInfo, this) },
                    { HelpAction.AddIgnoreRulesForVS,
                        () => AddIgnoreRules.ForVisualStudio(mWkInfo, this) },
                };
        }

        WorkspaceInfo mWkInfo;

        Button mRefreshButton;
        Button mCheckinButton;
        Button mShelveButton;
        Button mUndoButton;
        CheckBox mKeepLockedCheckButton;
        ToggleButton mUndeletedToggleButton;
        Button mOptionsButton;
        FilterEntry mFilterEntry;
        Button mHelpButton;
        ToggleButton mDetailsToggleButton;
        Panel mButtonsArea;
        ToggleButton mShowShelvesToggleButton;
        CommentsPanel mCommentsPanel;
        CheckinArea mCheckinArea;
        HelpPanel mHelpPanel;
        PlasticSplitView mContainerSplitView;
        OverlayProgressControl mOverlayProgressControl;
        IProgressControls mProgressControls;
        Grid mCheckinView;
        Border mMainViewContainer;
        PlasticSplitView mDynamicSplitView;
        /// <summary>
        /// Null until the deleted toggle is first checked.
        /// </summary>
        Undelete.UndeleteView mUndeleteView;
        GridSplitter mErrorsSplitter;
        ErrorsPanel mErrorsPanel;
        RowDefinition mErrorsRow;
        DetailsPanel mDetailsPanel;
        /// <summary>
        /// Null until the shelves view first asks for a diff; after that it is reused.
        /// </summary>
        PlasticAvalonia.WorkspaceWindow.Views.Diff.DiffView mDiffView;
        Panel mEmptyStatePanel;
        Control mPreviousContentPanel;
        /// <summary>
        /// Consumed and reset by ShowShelvesView.
        /// </summary>
        ChangesetInfo mShelveToSelect;

        readonly CheckinViewMenu mCheckinViewMenu;
        /// <summary>
        /// Not readonly because it is built lazily on the first ShowShelvesView call.
        /// </summary>
        ShelvesView mShelvesView;
        readonly PendingChangesViewCheckedStateManager mCheckedStateManager;
        readonly GuiHelp mGuiHelp;
        readonly ICheckinProgress mCheckinProgress;
        readonly INewChangesInWk mNewChangesInWk;
        readonly IUpdateProgress mUpdateProgress;
        readonly NotifyStatusBar mNotifyStatusBar;
        readonly IProgressOperationHandler mProgressOperationHandler;
        readonly IPendingChangesUpdater mPendingChangesUpdater;
        readonly IIncomingChangesUpdater mIncomingChangesUpdater;
        readonly IShelvedChangesUpdater mShelvedChangesUpdater;
        readonly GuiHelpEvents mGuiHelpEvents;
        readonly GluonWindow mWindow;
        readonly ViewHost mViewHost;
        readonly IToolLauncher mXMergeToolLauncher;
        readonly PreferencesWindow.IWindowHandler mPreferencesWindowHandler;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// Mirrors the comment box text; Dispose saves it for the workspace.
        /// </summary>
        string mLastCheckinComments;

        /// <summary>
        /// Proportion and minimum width used when the undelete view fills the shared subview slot.
        /// </summary>
        const double UNDELETE_SPLIT_VIEW_INIT_PROPORTION = 0.7;
        const int UNDELETE_SPLIT_VIEW_MIN_WIDTH = 424;

        const double SHELVES_SPLIT_VIEW_INIT_PROPORTION = 0.4;
        const int SHELVES_SPLIT_VIEW_MIN_WIDTH = 375;

        /// <summary>
        /// Used for the details subview, together with the width stored in config.
        /// </summary>
        const double DETAILS_SPLIT_VIEW_INIT_PROPORTION = 0.3;
        const int DETAILS_SPLIT_VIEW_MIN_WIDTH = 300;

        /// <summary>
        /// Applied to the first column of the inner split view only while a diff view is shown.
        /// </summary>
        const int DIFF_VIEW_MIN_WIDTH = 860;

        const int BOTTOM_ROW_MIN_HEIGHT = 200;
    }
}
