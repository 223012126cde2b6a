/*
 * Shows the revision history of one repository item as a side view laid over another view: a
 * header with a close action, a revision list on the left and a details panel on the right, split
 * by a draggable column. The constructor stores its collaborators, builds the controls, creates
 * HistoryViewLogic and the context menu, then asks for a refresh. The logic answers through
 * UpdateData, which sorts the list, fills the list panel and sets the initial selection. Menu and
 * keyboard operations read the list's current selection and pass it to open, save, diff, revert
 * and external tool operations. Closing through the header or Escape disposes the view,
 * unregisters it and shows the overlapped view's main view again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Input;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using AppUiFramework.ListBox;
using AppUiFramework.Theme;

using Codice.CM.Common;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.Client.Common.Threading;
using Codice.Utils;

using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.History;
using PlasticGui.WorkspaceWindow.Configuration;
using PlasticGui.WorkspaceWindow.ExternalTools;
using PlasticGui.WorkspaceWindow.Open;

using PlasticAvalonia.Diff;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.Details;
using PlasticAvalonia.WorkspaceWindow.Views.History.List;
using PlasticAvalonia.WorkspaceWindow.Views.History.Details;
using PlasticAvalonia.WorkspaceWindow.Views.Properties.Header;
using ImagesAvalonia.ImageDiff;

namespace PlasticAvalonia.WorkspaceWindow.Views.History
{
    /// <summary>
    /// The one instance is handed out as the menu operations, the open operations, the external
    /// tools operations, the diff launcher and the revision lookup, so the child panels and the
    /// menu all call back into this class.
    /// </summary>
    internal class HistoryView :
        OverlappedView,
        HistoryViewLogic.IHistoryView,
        IHistoryViewMenuOperations,
        IExternalToolsMenuOperations,
        IOpenMenuOperations,
        IRefreshableView,
        IFocusableView,
        PropertiesHeaderTitlePanel.ILaunchDiffs,
        HistoryDetailsPanel.IGetHistoryRevision,
        IDisposable
    {
        /// <summary>
        /// These accessors reach into controls built by BuildComponents; Menu dereferences
        /// mHistoryViewMenu, which stays null until the end of the constructor.
        /// </summary>
        internal ListBox List { get { return mHistoryListPanel.HistoryList.ListBox; } }
        internal ContextMenu Menu { get { return mHistoryViewMenu.Menu; } }
        internal DetailsViewHeader Header { get { return mHeader; } }
        internal HistoryDetailsPanel DetailsPanel { get { return mDetailsPanel; } }

        /// <summary>
        /// selectedRevisionId defaults to -1 and is passed unchanged to InitialSelection.Get on
        /// every data update.
        /// </summary>
        internal HistoryView(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            Window window,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows,
            IWorkspaceWindow workspaceWindow,
            RevisionInfo revInfo,
            string name,
            string cmPath,
            NotifyStatusBar notifyStatusBar,
            OverlappedView overlappedView,
            long selectedRevisionId = -1)
        {
            mWkInfo = wkInfo;
            mOverlappedView = overlappedView;
            mRepSpec = repSpec;
            mWindow = window;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mShelvedChangesUpdater = shelvedChangesUpdater;
            mRefreshView = refreshView;
            mRegisterDiffWindows = registerDiffWindows;
            mWorkspaceWindow = workspaceWindow;
            mRevInfo = revInfo;
            mName = name;
            mCmPath = cmPath;
            mSelectedRevisionId = selectedRevisionId;

            TrackFeatureUseEvent.For(repSpec, "history");

            // BuildComponents must run before HistoryViewLogic is created, because the logic
            // receives mProgressControls, which is built from the list panel's overlay progress
            // control.
            BuildComponents(
                wkInfo, repSpec, window, cmPath, revInfo.ItemId, notifyStatusBar,
                workspaceWindow, pendingChangesUpdater, incomingChangesUpdater,
                shelvedChangesUpdater, refreshView, registerDiffWindows);

            // Displays the dock panel that BuildComponents assigned to MainView.
            ShowMainView();

            // The logic receives this view as IHistoryView, so loaded data comes back through
            // UpdateData.
            mHistoryViewLogic = new HistoryViewLogic(
                wkInfo, this, mProgressControls);

            // The context menu and key handlers attached in BuildComponents dereference
            // mHistoryViewMenu, so they depend on no list event arriving before this assignment.
            mHistoryViewMenu = new HistoryViewMenu(this, this, this);

            ((IRefreshableView)this).Refresh();
        }

        /// <summary>
        /// Called by HistoryViewLogic with loaded history; loadedRevisionId is kept so
        /// GetSelectedHistoryGroupInfo can compare the selection against it later.
        /// </summary>
        void HistoryViewLogic.IHistoryView.UpdateData(
            List<ResolvedUser> resolvedUsers,
            ResolvedUser currentUser,
            Dictionary<BranchInfo, ChangesetInfo> branchesAndChangesets,
            BranchInfo workingBranch,
            HistoryRevisionList list,
            long loadedRevisionId,
            WorkspaceUIConfiguration config)
        {
            mLoadedRevisionId = loadedRevisionId;

            // The list is sorted in place before both the panel and InitialSelection receive it,
            // so both work with the same ordering.
            list.Sort(PlasticLocalization.GetString(
                PlasticLocalization.Name.SortDirectionsHistory), false);

            mHistoryListPanel.UpdateData(
                resolvedUsers,
                currentUser,
                branchesAndChangesets,
                workingBranch,
                list,
                loadedRevisionId,
                config);

            // The selection is set only after the panel holds the new data, so the chosen
            // revisions are entries of the list being shown.
            List<RepObjectInfo> selectedRevisions = InitialSelection.Get(
                list, mSelectedRevisionId, loadedRevisionId);

            mHistoryListPanel.HistoryList.SetSelectedRevisions(selectedRevisions);
        }

        /// <summary>
        /// Also the close path for the header button and Escape. The view is unregisters first, the
        /// overlapped view's main view is shown again, then the child controls are disposed and the
        /// handlers attached in BuildComponents are removed through the same catcher instance.
        /// </summary>
        void IDisposable.Dispose()
        {
            mWorkspaceWindow?.UnregisterView(ViewType.HistoryView, this, this, null);
            mOverlappedView.ShowMainView();

            mHeader.Dispose();
            mHistoryListPanel.Dispose();
            mDetailsPanel.Dispose();

            mEventExceptionsCatcher.RemoveHandler(
                mHistoryListPanel.HistoryList.ListBox, ContextRequestedEvent,
                RevisionsList_ContextRequested);

            mEventExceptionsCatcher.UnsetKeyDownEvent(
                mHistoryListPanel, RevisionsList_KeyDown);

            mHistoryViewMenu.Dispose();
        }

        /// <summary>
        /// Reloads history for the item of the revision given at construction, with a new
        /// CancelToken on each call.
        /// </summary>
        void IRefreshableView.Refresh()
        {
            mHistoryViewLogic.RefreshForItem(mRepSpec,
                mRevInfo.ItemId, new CancelToken());
        }

        void IFocusableView.Focus()
        {
            mHistoryListPanel.HistoryList.ListBox.FocusAsync();
        }

        /// <summary>
        /// Combines the raw selection, its HistoryRevision subset and the loaded revision id; the
        /// last argument is true only when the item's revision type is enTextFile.
        /// </summary>
        SelectedHistoryGroupInfo IHistoryViewMenuOperations.
            GetSelectedHistoryGroupInfo()
        {
            return SelectedHistoryGroupInfo.BuildFromSelection(
                GetSelectedRevisions(),
                GetSelectedHistoryRevisions(),
                mLoadedRevisionId,
                mRevInfo.Type == EnumRevisionType.enTextFile);
        }

        /// <summary>
        /// Only HistoryRevision entries of the selection are opened; other entry kinds are filtered
        /// out by GetSelectedHistoryRevisions.
        /// </summary>
        void IOpenMenuOperations.Open()
        {
            OpenRevisionOperation.Open(
                mRepSpec,
                mName,
                GetSelectedHistoryRevisions());
        }

        /// <summary>
        /// As an async void method, its exceptions cannot reach the caller, so they are handled
        /// here; a null executable path from the dialog ends the operation without opening
        /// anything.
        /// </summary>
        async void IOpenMenuOperations.OpenWith()
        {
            try
            {
                var exePath = await FileSystemOperation.GetExePath(
                    mWindow, null, string.Empty, false);

                if (exePath == null)
                    return;

                OpenRevisionOperation.OpenWith(
                    mRepSpec,
                    exePath,
                    mName,
                    GetSelectedHistoryRevisions());
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        void IOpenMenuOperations.OpenWithCustom(
            string exePath, string args)
        {
            OpenRevisionOperation.OpenWith(
                mRepSpec,
                exePath,
                mName,
                GetSelectedHistoryRevisions(),
                args);
        }

        void IOpenMenuOperations.OpenInExplorer()
        {
        }

        /// <summary>
        /// Uses the first selected HistoryRevision; an empty selection throws at index 0 and ends
        /// in the catch block. The default file name is built from the item name and that
        /// revision's changeset.
        /// </summary>
        async void IHistoryViewMenuOperations.SaveRevisionAs()
        {
            try
            {
                string saveDialogTitle = PlasticLocalization.GetString(
                    PlasticLocalization.Name.SaveItemCaption);

                HistoryRevision revision =
                    GetSelectedHistoryRevisions()[0];

                string defaultFileName = DefaultRevisionName.Get(
                    mName, revision.ChangeSet);

                SaveRevisionOperation.SaveRevision(
                    mRepSpec,
                    await FileSystemOperation.GetSaveDestinationPath(
                        mWindow,
                        saveDialogTitle,
                        defaultFileName),
                    revision,
                    mProgressControls);
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Diffs the first selected HistoryRevision against its predecessor, identified by revision
        /// id, item id and changeset.
        /// </summary>
        void IHistoryViewMenuOperations.DiffWithPrevious()
        {
            HistoryRevision revFile = GetSelectedHistoryRevisions()[0];

            DiffOperation.DiffWithPrevious(
                mWkInfo,
                mRepSpec,
                mName,
                string.Empty,
                revFile.Id,
                mRevInfo.ItemId,
                revFile.ChangeSet,
                mProgressControls,
                new XDiffLauncher(),
                new ImageDiffLauncher());
        }

        /// <summary>
        /// Reads the first two selected revisions and passes the lower id first. Example: ids 42
        /// and 17 give revisionsInNewerOrder true, so 17 is the older side and 42 the newer side.
        /// </summary>
        void IHistoryViewMenuOperations.DiffSelectedRevisions()
        {
            List<HistoryRevision> revisions = GetSelectedHistoryRevisions();

            bool revisionsInNewerOrder = revisions[0].Id > revisions[1].Id;

            DiffOperation.DiffRevisions(
                mWkInfo,
                mRepSpec,
                mName,
                string.Empty,
                mRevInfo.ItemId,
                revisionsInNewerOrder ? revisions[1] : revisions[0],
                revisionsInNewerOrder ? revisions[0] : revisions[1],
                mProgressControls,
                new XDiffLauncher(),
                new ImageDiffLauncher());
        }

        void IHistoryViewMenuOperations.DiffChangeset()
        {
            // A negative id means nothing usable is selected, and no diff window is opened.
            long changesetId = GetSingleSelectedChangeset();

            if (changesetId < 0)
                return;

            DiffWindow.LaunchChangesetDiffs(
                mWkInfo,
                mRepSpec,
                mRegisterDiffWindows,
                mRefreshView,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mWorkspaceWindow,
                changesetId);
        }

        /// <summary>
        /// Reverts to the first selected revision; the workspace path is built from the workspace
        /// client path and the item's cm path using the platform's directory separator.
        /// </summary>
        void IHistoryViewMenuOperations.RevertToThisRevision()
        {
            RevertOperation.RevertToThisRevision(
                mWkInfo,
                mProgressControls,
                mWorkspaceWindow,
                mRepSpec,
                GetSelectedHistoryRevisions()[0],
                WorkspacePath.GetWorkspacePathFromCmPath(
                    mWkInfo.ClientPath, mCmPath, Path.DirectorySeparatorChar),
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                null);
        }

        /// <summary>
        /// Runs the tool on all selected HistoryRevision entries; GetExternalToolTarget tells
        /// callers these are repository files rather than workspace files.
        /// </summary>
        void IExternalToolsMenuOperations.LaunchExternalTool(
            ExternalTool tool)
        {
            OpenRevisionOperation.LaunchExternalToolOnRevisions(
                mRepSpec,
                mWkInfo.ClientPath,
                mName,
                GetSelectedHistoryRevisions(),
                tool);
        }

        WorkspaceInfo IExternalToolsMenuOperations.GetWorkspaceInfo()
        {
            return mWkInfo;
        }

        ExternalTool.ExternalToolTarget
            IExternalToolsMenuOperations.GetExternalToolTarget()
        {
            return ExternalTool.ExternalToolTarget.RepositoryFile;
        }

        /// <summary>
        /// Both ILaunchDiffs methods forward the same collaborators to DiffWindow and differ only
        /// in whether a branch or a changeset is diffed.
        /// </summary>
        void PropertiesHeaderTitlePanel.ILaunchDiffs.LaunchBranchDiffs(
            BranchInfo branchInfo)
        {
            DiffWindow.LaunchBranchDiffs(
                mWkInfo,
                mRepSpec,
                mRegisterDiffWindows,
                mRefreshView,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mWorkspaceWindow,
                branchInfo);
        }

        void PropertiesHeaderTitlePanel.ILaunchDiffs.LaunchChangesetDiffs(
            long changesetId)
        {
            DiffWindow.LaunchChangesetDiffs(
                mWkInfo,
                mRepSpec,
                mRegisterDiffWindows,
                mRefreshView,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mWorkspaceWindow,
                changesetId);
        }

        /// <summary>
        /// Looks up a revision among all list entries; returns null when no entry has the id or the
        /// entry is not a HistoryRevision, and SingleOrDefault throws if two entries share the id.
        /// </summary>
        HistoryRevision HistoryDetailsPanel.IGetHistoryRevision.FromId(
            long revisionId)
        {
            return
                mHistoryListPanel.HistoryList.GetRevisions().
                SingleOrDefault(r => r.Id == revisionId) as HistoryRevision;
        }

        /// <summary>
        /// The base handler runs first; Escape then closes the view and marks the event handled so
        /// it stops routing.
        /// </summary>
        protected override void OnKeyDown(
            KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (e.Key != Key.Escape)
                return;

            CloseSubview();
            e.Handled = true;
        }

        /// <summary>
        /// Also given to the header as its close callback, so both close paths go through Dispose.
        /// </summary>
        void CloseSubview()
        {
            ((IDisposable)this).Dispose();
        }

        List<RepObjectInfo> GetSelectedRevisions()
        {
            return mHistoryListPanel.HistoryList.GetSelectedRevisions();
        }

        /// <summary>
        /// Entry kinds such as move or removed realizations are dropped, so the result can be
        /// shorter than the selection.
        /// </summary>
        List<HistoryRevision> GetSelectedHistoryRevisions()
        {
            return GetSelectedRevisions().OfType<HistoryRevision>().ToList();
        }

        /// <summary>
        /// Takes the changeset from the first selected entry by its kind: a move entry uses its
        /// source directory revision, a removed entry its directory revision. Returns -1 for an
        /// empty selection or any other kind.
        /// </summary>
        long GetSingleSelectedChangeset()
        {
            List<RepObjectInfo> revisions = GetSelectedRevisions();

            if (revisions.Count == 0)
                return -1;

            RepObjectInfo revision = revisions[0];

            if (revision is MoveRealizationInfo)
                return ((MoveRealizationInfo)revision).SrcDirRev.Changeset;

            if (revision is HistoryRevision)
                return ((HistoryRevision)revision).ChangeSet;

            if (revision is RemovedRealizationInfo)
                return ((RemovedRealizationInfo)revision).DirRev.Changeset;

            return -1;
        }

        /// <summary>
        /// Forwards the context request to the shared helper with the menu and the list box.
        /// </summary>
        void RevisionsList_ContextRequested(
            object sender, ContextRequestedEventArgs e)
        {
            ProcessListBoxEvent.ContextRequested(
                mHistoryViewMenu,
                mHistoryListPanel.HistoryList.ListBox,
                e);
        }

        /// <summary>
        /// Handled reflects whether the menu processed the key, so unprocessed keys stay unhandled
        /// and keep routing.
        /// </summary>
        void RevisionsList_KeyDown(
            object sender, KeyEventArgs keyEvent)
        {
            keyEvent.Handled = mHistoryViewMenu.ProcessKeyEvent(keyEvent);
        }

        /// <summary>
        /// The content panel must be built before mProgressControls and the event handlers, because
        /// both use mHistoryListPanel, which BuildContentPanel creates.
        /// </summary>
        void BuildComponents(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            Window parentWindow,
            string cmPath,
            long itemId,
            NotifyStatusBar notifyStatusBar,
            IWorkspaceWindow workspaceWindow,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows)
        {
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.Background);

            // The header caption includes the cm path, and its close action is CloseSubview.
            mHeader = DetailsViewHeader.CreateForSideView(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.HistoryCaption, cmPath),
                CloseSubview,
                null, null, false);

            var panel = new DockPanel();

            DockPanelExtensions.AddChildren(
                panel,
                mHeader,
                null,
                BuildContentPanel(
                    wkInfo,
                    repSpec,
                    parentWindow,
                    cmPath,
                    itemId,
                    notifyStatusBar,
                    pendingChangesUpdater,
                    incomingChangesUpdater,
                    shelvedChangesUpdater,
                    workspaceWindow,
                    refreshView,
                    registerDiffWindows));

            MainView = panel;

            mProgressControls = new ProgressControlsForViews(
                notifyStatusBar,
                mHistoryListPanel.HistoryList.OverlayProgressControl);

            // Handlers go through mEventExceptionsCatcher, and Dispose removes them through the
            // same instance.
            mEventExceptionsCatcher.AddHandler(
                mHistoryListPanel.HistoryList.ListBox,
                ContextRequestedEvent,
                RevisionsList_ContextRequested);

            mEventExceptionsCatcher.SetKeyDownEvent(
                mHistoryListPanel.HistoryList.ListBox,
                RevisionsList_KeyDown);
        }

        /// <summary>
        /// Three columns: list at 0.24 star, splitter at auto width, details at 0.76 star with a
        /// 250 px floor. Example: with 1000 px of star space the list gets about 240 px and the
        /// details about 760 px.
        /// </summary>
        Control BuildContentPanel(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            Window parentWindow,
            string cmPath,
            long itemId,
            NotifyStatusBar notifyStatusBar,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows)
        {
            var grid = new Grid();

            ColumnDefinition mainColLeftDef = new ColumnDefinition(
                 new GridLength(0.24, GridUnitType.Star));

            ColumnDefinition mainColRightDef = new ColumnDefinition(
                 new GridLength(0.76, GridUnitType.Star))
            {
                MinWidth = 250
            };

            grid.ColumnDefinitions.Add(mainColLeftDef);
            grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            grid.ColumnDefinitions.Add(mainColRightDef);

            // The details panel is created first because the list panel receives it; this view is
            // passed as three of its callback interfaces.
            mDetailsPanel = new HistoryDetailsPanel(
                wkInfo,
                repSpec,
                parentWindow,
                cmPath,
                itemId,
                notifyStatusBar,
                this,
                this,
                this,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceWindow,
                refreshView,
                registerDiffWindows);

            mHistoryListPanel = new HistoryListPanel(
                wkInfo, repSpec, this, mDetailsPanel);

            GridSplitter horizontalSplitter =
                ControlBuilder.Splitters.CreateVerticalSplitter();

            Grid.SetColumn(mHistoryListPanel, 0);
            Grid.SetColumn(horizontalSplitter, 1);
            Grid.SetColumn(mDetailsPanel, 2);

            grid.Children.Add(mHistoryListPanel);
            grid.Children.Add(horizontalSplitter);
            grid.Children.Add(mDetailsPanel);

            return grid;
        }

        /// <summary>
        /// One catcher instance must be used both to attach and to remove handlers, so it is
        /// created with the view and never replaced.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();

        HistoryListPanel mHistoryListPanel;
        HistoryDetailsPanel mDetailsPanel;
        DetailsViewHeader mHeader;
        ProgressControlsForViews mProgressControls;

        HistoryViewLogic mHistoryViewLogic;
        /// <summary>
        /// Set by UpdateData; stays 0 until the first update arrives.
        /// </summary>
        long mLoadedRevisionId;

        readonly WorkspaceInfo mWkInfo;
        readonly OverlappedView mOverlappedView;
        readonly IPendingChangesUpdater mPendingChangesUpdater;
        readonly IIncomingChangesUpdater mIncomingChangesUpdater;
        readonly IShelvedChangesUpdater mShelvedChangesUpdater;
        readonly IRegisterDiffWindows mRegisterDiffWindows;
        readonly IRefreshView mRefreshView;
        readonly IWorkspaceWindow mWorkspaceWindow;
        readonly RepositorySpec mRepSpec;
        readonly string mName;
        readonly string mCmPath;
        readonly Window mWindow;
        readonly RevisionInfo mRevInfo;
        /// <summary>
        /// The revision requested at construction, reused as the selection hint on every refresh.
        /// </summary>
        readonly long mSelectedRevisionId;

        readonly HistoryViewMenu mHistoryViewMenu;
    }
}
