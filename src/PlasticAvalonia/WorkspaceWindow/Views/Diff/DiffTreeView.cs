/*
 * Shows a set of client diffs as a categorized tree grid inside a dock panel and runs the
 * context-menu operations on the selected diffs. New data arrives through UpdateData, which builds
 * the categories, refills the grid and clears the set of diffs marked as viewed. Each selection
 * change goes through a delayed action runner. The runner marks a single selected diff as viewed,
 * redraws the font weight of the visible rows, and then notifies the listener.
 * DisableSelectionEvent and EnableSelectionEvent turn that path off and on. The handlers and the
 * theme listener registered in the constructor and BuildComponents stay in place until Dispose
 * removes them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

using PlasticAvalonia.Ui;
using static PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.DiffPanel;

using Avalonia;
using Avalonia.Collections;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Selection;

using AppUiFramework;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.Tree;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Config;
using Codice.Client.Commands;
using Codice.Client.Common;
using static Codice.Client.Common.GuiMessage;
using Codice.Client.Common.Threading;
using Codice.LogWrapper;

using PlasticGui;
using PlasticGui.Diff;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.ExternalTools;
using PlasticGui.WorkspaceWindow.Open;

using AppUi = PlasticAvalonia.Ui;

namespace PlasticAvalonia.WorkspaceWindow.Views.Diff
{
    /// <summary>
    /// The view implements the open, external-tool, diff-menu and restore-path interfaces itself.
    /// BuildComponents passes this instance to the menu for three of its callbacks, and the
    /// undelete operations call back into it for the restore-path dialog.
    /// </summary>
    internal class DiffTreeView : DockPanel,
        IOpenMenuOperations,
        IExternalToolsMenuOperations,
        IDiffTreeViewMenuOperations,
        UndeleteClientDiffsOperation.IGetRestorePathDialog,
        AppTheme.IChangeListener
    {
        internal PlasticTree<ClientDiffInfo> DiffTree { get { return mDiffViewTree; } }
        internal DiffTreeViewMenu DiffTreeViewMenu { get { return mDiffTreeViewMenu; } }

        /// <summary>
        /// wkInfo may be null: History and CopyFilePath then do nothing, and the menu group info
        /// records whether a workspace exists. A null embeddedDiffViewerContainer sends diffs to
        /// the external launchers instead. Single-column mode shows only the path column and hides
        /// the headers.
        /// </summary>
        internal DiffTreeView(
            WorkspaceInfo wkInfo,
            OverlappedView overlappedView,
            Window window,
            AppUi.NotifyStatusBar notifyStatusBar,
            AppUi.IDelayedSelectionDidChangeListener listener,
            IBeforeSelectionChangeListener beforeSelectionChangeListener,
            IProgressControls progressControls,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            IDiffViewerContainer embeddedDiffViewerContainer = null,
            bool bIsSingleColumnMode = false)
        {
            mWkInfo = wkInfo;
            mWindow = window;
            mOverlappedView = overlappedView;
            // This message helper is bound to the window and is later passed to both undelete
            // operations.
            mGuiMessage = new PlasticGuiMessage(window);
            mNotifyStatusBar = notifyStatusBar;
            mDelayedSelectionDidChangeListener = listener;
            mBeforeSelectionChangeListener = beforeSelectionChangeListener;
            mProgressControls = progressControls;
            mRefreshView = refreshView;
            mRegisterDiffWindows = registerDiffWindows;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mShelvedChangesUpdater = shelvedChangesUpdater;
            mWorkspaceWindow = workspaceWindow;
            mEmbeddedDiffViewerContainer = embeddedDiffViewerContainer;

            // Runs before the runner and the RowSelection hook below, because it assigns the
            // readonly tree and menu fields through out parameters and those hooks need the tree.
            BuildComponents(
                mViewedDiffs,
                bIsSingleColumnMode, embeddedDiffViewerContainer != null,
                out mDiffViewTree,
                out mDiffTreeViewMenu);

            // Selection changes trigger this runner rather than calling DelayedSelectionDidChange
            // directly; 50 is the runner's delay argument.
            mRunner = new DelayedActionRunner(50, DelayedSelectionDidChange);

            // Hooked on the grid's RowSelection model, not on the grid itself, so Dispose has to
            // unhook it through that same RowSelection object.
            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mDiffViewTree.Tree.RowSelection, Selection_SelectionChanged);

            // AppTheme keeps this view registered until Dispose removes it.
            AppTheme.AddChangeListener(this);
        }

        /// <summary>
        /// Returns the selection typed as the general node interface, whereas GetSelectedDiffs
        /// returns ClientDiffInfo items.
        /// </summary>
        internal List<IPlasticTreeNode> GetSelection()
        {
            return mDiffViewTree.GetAllSelection();
        }

        internal List<ClientDiffInfo> GetSelectedDiffs()
        {
            return mDiffViewTree.GetSelectedNodes();
        }

        /// <summary>
        /// Collects diffs from the grid's current rows and skips any row whose model is not a
        /// ClientDiffInfo, such as a category row. Only diffs that currently have a row are
        /// returned.
        /// </summary>
        internal List<ClientDiffInfo> GetDiffs()
        {
            List<ClientDiffInfo> diffs = new List<ClientDiffInfo>();

            foreach (IRow row in mDiffViewTree.Tree.Rows)
            {
                ClientDiffInfo diff = row.Model as ClientDiffInfo;

                if (diff == null)
                    continue;

                diffs.Add(diff);
            }

            return diffs;
        }

        /// <summary>
        /// Builds a fresh category tree from the differences and the branch resolver, then refills
        /// the grid under the given filter with null as the second argument. Viewed marks are
        /// cleared afterward, so the new data starts unmarked.
        /// </summary>
        internal void UpdateData(
            DiffViewDifferencesSet differencesSet,
            BranchResolver brResolver,
            PlasticGui.Filter currentFilter)
        {
            DiffTree diffsTree = new DiffTree();

            diffsTree.BuildCategories(differencesSet, brResolver);

            mDiffViewTree.FillItemsAndSelectRows(diffsTree, null, currentFilter);
            mViewedDiffs.Clean();
        }

        /// <summary>
        /// Every handler added in BuildComponents and the constructor is removed here with the same
        /// target and delegate. The tree and menu are disposed last, after nothing points at their
        /// grid anymore.
        /// </summary>
        internal void Dispose()
        {
            AppTheme.RemoveChangeListener(this);
            mViewedDiffs.Clean();

            mEventExceptionsCatcher.RemoveHandler(
                mDiffViewTree.Tree, Control.ContextRequestedEvent,
                DiffTree_ContextRequested);
            mEventExceptionsCatcher.UnsetSelectionChangingEvent(
                mDiffViewTree.Tree, DiffTree_SelectionChanging);
            mEventExceptionsCatcher.UnsetKeyDownEvent(
                mDiffViewTree.Tree, DiffTree_KeyDown);
            mEventExceptionsCatcher.UnsetDoubleTappedEvent(
                mDiffViewTree.Tree, DiffTree_DoubleClick);
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mDiffViewTree.Tree.RowSelection, Selection_SelectionChanged);

            mDiffTreeViewMenu.Dispose();
            mDiffViewTree.Dispose();
        }

        /// <summary>
        /// When more than one diff is selected, nothing is marked. Otherwise the selected node is
        /// added, and only the realized rows are redrawn. Rows that appear later are drawn by the
        /// cell render function, which holds the same ViewedDiffs.
        /// </summary>
        internal void MarkDiffSelectionAsViewed()
        {
            if (mDiffViewTree.GetSelectedNodes().Count > 1)
                return;

            mViewedDiffs.Add(mDiffViewTree.GetSelectedNode());
            RedrawDiffColumnInRealizedRows(mDiffViewTree.Tree, mViewedDiffs);
        }

        /// <summary>
        /// While this flag is set, Selection_SelectionChanged returns before running the runner.
        /// Selection changes then neither mark diffs as viewed nor reach the delayed listener,
        /// until EnableSelectionEvent clears the flag.
        /// </summary>
        internal void DisableSelectionEvent()
        {
            mbIsSelectionEventDisabled = true;
        }

        internal void EnableSelectionEvent()
        {
            mbIsSelectionEventDisabled = false;
        }

        /// <summary>
        /// Refreshes the path text of the visible rows for the new theme. mViewedDiffs is passed so
        /// the viewed styling is kept.
        /// </summary>
        void AppTheme.IChangeListener.OnAppThemeChanged(AppTheme.Name theme)
        {
            DiffTreeDefinition.UpdatePathInlinesInRealizedRows(mDiffViewTree.Tree, mViewedDiffs);
        }

        /// <summary>
        /// GetSelectedRepositorySpecs returns one repository spec per selected diff, in the same
        /// order as the diffs passed alongside.
        /// </summary>
        void IOpenMenuOperations.Open()
        {
            List<ClientDiffInfo> selectedNodes = GetSelectedDiffs();
            OpenRevisionOperation.Open(GetSelectedRepositorySpecs(selectedNodes), selectedNodes);
        }

        /// <summary>
        /// This is async void, so no caller can observe a failure; exceptions from the picker or
        /// from the open call are handed to ExceptionsHandler here. When GetExePath returns null,
        /// nothing is opened.
        /// </summary>
        async void IOpenMenuOperations.OpenWith()
        {
            try
            {
                List<ClientDiffInfo> selectedNodes = GetSelectedDiffs();

                string path = await FileSystemOperation.GetExePath(mWindow);
                if (path == null)
                    return;

                OpenRevisionOperation.OpenWith(
                    GetSelectedRepositorySpecs(selectedNodes), path, selectedNodes);
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Same as OpenWith, but the executable and arguments come from the caller, so no dialog is
        /// shown.
        /// </summary>
        void IOpenMenuOperations.OpenWithCustom(string exePath, string args)
        {
            try
            {
                List<ClientDiffInfo> selectedNodes = GetSelectedDiffs();

                OpenRevisionOperation.OpenWith(
                    GetSelectedRepositorySpecs(selectedNodes), exePath, selectedNodes, args);
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        void IOpenMenuOperations.OpenInExplorer()
        {
            // Not supported
        }

        /// <summary>
        /// Without a workspace, an empty string is passed as the client path.
        /// </summary>
        void IExternalToolsMenuOperations.LaunchExternalTool(ExternalTool tool)
        {
            List<ClientDiffInfo> selectedNodes = GetSelectedDiffs();

            OpenRevisionOperation.LaunchExternalToolOnRevisions(
                GetSelectedRepositorySpecs(selectedNodes),
                mWkInfo?.ClientPath ?? string.Empty,
                selectedNodes, tool);
        }

        WorkspaceInfo IExternalToolsMenuOperations.GetWorkspaceInfo()
        {
            return mWkInfo;
        }

        /// <summary>
        /// This view always reports the Diff target to the external-tools menu.
        /// </summary>
        ExternalTool.ExternalToolTarget IExternalToolsMenuOperations.GetExternalToolTarget()
        {
            return ExternalTool.ExternalToolTarget.Diff;
        }

        /// <summary>
        /// Built from the selected diffs together with a flag that says whether a workspace exists.
        /// </summary>
        SelectedDiffsGroupInfo IDiffTreeViewMenuOperations.GetSelectedDiffsGroupInfo()
        {
            return SelectedDiffsGroupInfo.BuildFromSelectedNodes(
                GetSelectedDiffs(), mWkInfo != null);
        }

        void IDiffTreeViewMenuOperations.SaveRevisionAs()
        {
            // Not supported
        }

        /// <summary>
        /// Acts only with an embedded container and exactly one selected diff. It shows the viewer
        /// first, then has it compute the diff for that node.
        /// </summary>
        void IDiffTreeViewMenuOperations.Diff()
        {
            if (mEmbeddedDiffViewerContainer == null)
                return;

            IList<ClientDiffInfo> selectedNodes = GetSelectedDiffs();

            if (selectedNodes.Count != 1)
                return;

            mEmbeddedDiffViewerContainer.SetDiffViewerVisible(true);
            mEmbeddedDiffViewerContainer.CalculateDiff(selectedNodes[0]);
        }

        /// <summary>
        /// Opens only the first selected diff, using the mount and difference from its
        /// DiffWithMount; the selection count is not checked here.
        /// </summary>
        void IDiffTreeViewMenuOperations.DiffInNewWindow()
        {
            List<ClientDiffInfo> selectedNodes = GetSelectedDiffs();

            // Diff uses the physical path, not the diff.Path. The diff speaks to the DDD which doesn't
            // know anything about the wkPath.
            DiffOperation.DiffClientDiff(
                mWkInfo,
                selectedNodes[0].DiffWithMount.Mount.Mount,
                selectedNodes[0].DiffWithMount.Difference,
                new PlasticAvalonia.Diff.XDiffLauncher(),
                new ImagesAvalonia.ImageDiff.ImageDiffLauncher());
        }

        /// <summary>
        /// Without a workspace this does nothing. Otherwise it opens history for the single
        /// selected node, passing its file name and full path along with its revision info and the
        /// repository spec from its mount.
        /// </summary>
        void IDiffTreeViewMenuOperations.History()
        {
            if (mWkInfo == null)
                return;

            ClientDiffInfo diff = mDiffViewTree.GetSelectedNode();

            DynamicViewHandler.ShowHistoryDynamicView(
                mWkInfo,
                diff.DiffWithMount.Mount.RepSpec,
                mWindow,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mRefreshView,
                mRegisterDiffWindows,
                mWorkspaceWindow,
                mOverlappedView,
                diff.DiffWithMount.Difference.RevInfo,
                Path.GetFileName(diff.PathString),
                diff.PathString,
                mNotifyStatusBar);
        }

        /// <summary>
        /// First checks, using the global config, the workspace, an empty string, the file name,
        /// the extension and the revision, whether the selected diff can be annotated. If it
        /// cannot, an alert is shown and no view opens.
        /// </summary>
        void IDiffTreeViewMenuOperations.Annotate()
        {
            ClientDiffInfo diff = mDiffViewTree.GetSelectedNode();

            bool bIsApplicable = AnnotateItemCheck.CanBeAnnotated(
                GlobalConfig.Instance,
                mWkInfo,
                string.Empty,
                Path.GetFileName(diff.PathString),
                Path.GetExtension(diff.PathString),
                diff.DiffWithMount.Difference.RevInfo);

            if (!bIsApplicable)
            {
                AnnotateItemCheck.ShowCantAnnotateAlert();
                return;
            }

            DynamicViewHandler.ShowAnnotateDynamicView(
                mWkInfo,
                diff.DiffWithMount.Mount.RepSpec,
                mWindow,
                mOverlappedView,
                string.Empty,
                diff.DiffWithMount.Difference.RevInfo,
                diff.PathString,
                mNotifyStatusBar,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                mShelvedChangesUpdater,
                mWorkspaceWindow,
                mRefreshView,
                mRegisterDiffWindows);
        }

        /// <summary>
        /// Needs a workspace because relative paths are built against its client path. If the
        /// window has no clipboard, nothing is copied; the returned task is not awaited.
        /// </summary>
        void IDiffTreeViewMenuOperations.CopyFilePath(bool relativePath)
        {
            if (mWkInfo == null)
                return;

            mWindow.Clipboard?.SetTextAsync(
                GetFilePathList.FromClientDiffInfos(
                    mDiffViewTree.GetSelectedNodes(),
                    relativePath,
                    mWkInfo.ClientPath));
        }

        void IDiffTreeViewMenuOperations.RevertChanges()
        {
            // Not supported
        }

        /// <summary>
        /// Passes this view as the restore-path dialog provider and null as the last argument.
        /// </summary>
        void IDiffTreeViewMenuOperations.Undelete()
        {
            UndeleteClientDiffsOperation.Undelete(
                mWkInfo,
                GetSelectedDiffs(),
                mRefreshView,
                mProgressControls,
                this,
                mGuiMessage,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                null);
        }

        /// <summary>
        /// Same arguments as Undelete. This operation may ask for target paths through
        /// GetRestorePath below.
        /// </summary>
        void IDiffTreeViewMenuOperations.UndeleteToSpecifiedPaths()
        {
            UndeleteClientDiffsOperation.UndeleteToSpecifiedPaths(
                mWkInfo,
                GetSelectedDiffs(),
                mRefreshView,
                mProgressControls,
                this,
                mGuiMessage,
                mPendingChangesUpdater,
                mIncomingChangesUpdater,
                null);
        }

        /// <summary>
        /// Opens the restore-path dialog with mWindow as its owner and returns the dialog's result.
        /// </summary>
        GetRestorePathData UndeleteClientDiffsOperation.IGetRestorePathDialog.GetRestorePath(
            string wkPath,
            string restorePath,
            string explanation,
            bool isDirectory,
            bool showSkipButton)
        {
            return GetRestorePathDialog.GetRestorePath(
                wkPath,
                restorePath,
                explanation,
                showSkipButton, mWindow);
        }

        /// <summary>
        /// ProcessDataGridEvent decides from the event whether the tap calls
        /// OnDiffViewTreeDoubleTapped.
        /// </summary>
        void DiffTree_DoubleClick(object sender, RoutedEventArgs args)
        {
            ProcessDataGridEvent.DoubleTapped(
                mDiffViewTree.Tree,
                OnDiffViewTreeDoubleTapped,
                args);
        }

        /// <summary>
        /// Opens the diff menu for the grid, positioned relative to the control that raised the
        /// request.
        /// </summary>
        void DiffTree_ContextRequested(object sender, ContextRequestedEventArgs e)
        {
            ProcessDataGridEvent.ContextRequested(
                mDiffViewTree.Tree, mDiffTreeViewMenu, (Control)sender, e);
        }

        /// <summary>
        /// Lets the listener veto a selection change. When it reports cancel, e.Cancel keeps the
        /// current selection.
        /// </summary>
        void DiffTree_SelectionChanging(object sender, CancelEventArgs e)
        {
            mBeforeSelectionChangeListener.OnBeforeSelectionChange(out bool cancel);
            e.Cancel = cancel;
        }

        /// <summary>
        /// The event is marked handled only when the menu consumed the key, so other keys keep
        /// routing.
        /// </summary>
        void DiffTree_KeyDown(object sender, KeyEventArgs keyEvent)
        {
            keyEvent.Handled = mDiffTreeViewMenu.ProcessKeyEvent(keyEvent);
        }

        /// <summary>
        /// Every call is logged, even while the selection event is disabled.
        /// </summary>
        void Selection_SelectionChanged(
            object sender, TreeSelectionModelSelectionChangedEventArgs e)
        {
            mLog.Debug("DiffTreeView.Selection_SelectionChanged invoked");

            if (mbIsSelectionEventDisabled)
                return;

            mRunner.Run();
        }

        /// <summary>
        /// Runs when the runner fires. Marking comes before notification, so the listener sees the
        /// updated viewed state. An exception from either step goes to ExceptionsHandler.
        /// </summary>
        void DelayedSelectionDidChange()
        {
            try
            {
                MarkDiffSelectionAsViewed();

                mDelayedSelectionDidChangeListener.OnDelayedSelectionDidChange();
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Checks happen in order: the menu's Diff operation must be enabled, exactly one diff must
        /// be selected, and the difference must support a client diff. Only then is the diff
        /// opened, in the embedded container if there is one, otherwise externally.
        /// </summary>
        void OnDiffViewTreeDoubleTapped()
        {
            if (!mDiffTreeViewMenu.IsOperationEnabled(
                DiffTreeViewMenuOperations.Diff))
                return;

            IList<ClientDiffInfo> selectedNodes = GetSelectedDiffs();

            if (selectedNodes.Count != 1)
                return;

            if (!DiffOperation.IsApplicableDiffClientDiff(
                selectedNodes[0].DiffWithMount.Difference))
                return;

            if (mEmbeddedDiffViewerContainer != null)
            {
                mEmbeddedDiffViewerContainer.SetDiffViewerVisible(true);
                mEmbeddedDiffViewerContainer.CalculateDiff(selectedNodes[0]);
                return;
            }

            // Diff uses the physical path, not the diff.Path. The diff speaks to the DDD which doesn't
            // know anything about the wkPath.
            DiffOperation.DiffClientDiff(
                mWkInfo,
                selectedNodes[0].DiffWithMount.Mount.Mount,
                selectedNodes[0].DiffWithMount.Difference,
                new PlasticAvalonia.Diff.XDiffLauncher(),
                new ImagesAvalonia.ImageDiff.ImageDiffLauncher());
        }

        /// <summary>
        /// Maps each node to its mount's repository spec, keeping order and duplicates. For
        /// example, three diffs from one repository give three equal entries.
        /// </summary>
        static List<RepositorySpec> GetSelectedRepositorySpecs(List<ClientDiffInfo> selectedNodes)
        {
            return selectedNodes.Select(
                node => node.DiffWithMount.Mount.RepSpec).ToList();
        }

        /// <summary>
        /// Returns early when the rows presenter does not exist yet. Each realized element is
        /// skipped if it is not a row, has no cell in column 0, or holds a node that is not a
        /// ClientDiffInfo; the rest get their font weight set from viewedDiffs.
        /// </summary>
        static void RedrawDiffColumnInRealizedRows(TreeDataGrid tree, ViewedDiffs viewedDiffs)
        {
            if (tree.RowsPresenter == null)
                return;

            foreach (Control element in tree.RowsPresenter.GetRealizedElements())
            {
                if (!(element is TreeDataGridRow row))
                    continue;

                Control control = tree.TryGetCell(0, row.RowIndex);

                if (control == null)
                    continue;

                if (!(DataGridOperations.GetNodeAtRow<IPlasticTreeNode>(
                    tree, row.RowIndex) is ClientDiffInfo diff))
                    continue;

                DiffTreeDefinition.SetColumnTextFontWeight(
                    control, viewedDiffs, diff);
            }
        }

        /// <summary>
        /// The choice of columns and the name string depend on single-column mode. The cell render
        /// function captures viewedDiffs, so rows realized later also show the viewed styling.
        /// </summary>
        void BuildComponents(
            ViewedDiffs viewedDiffs,
            bool bIsSingleColumnMode,
            bool bIsForEmbeddedView,
            out PlasticTree<ClientDiffInfo> diffViewTree,
            out DiffTreeViewMenu diffTreeViewMenu)
        {
            diffViewTree = new PlasticTree<ClientDiffInfo>(
                bIsSingleColumnMode ?
                DiffTreeDefinition.BuildSinglePathColumn() :
                DiffTreeDefinition.BuildColumns(),
                DiffTreeDefinition.BuildCellRenderFunction(viewedDiffs),
                DiffTreeDefinition.BuildSearchValueFunction(),
                DiffTreeDefinition.BuildExpandFunction(),
                DiffTreeDefinition.BuildDefaultSelectionFunction(),
                null,
                new DiffTreeDefinition.EqualityComparer(),
                DiffTreeDefinition.BuildColumnComparers(),
                SelectionType.Multiple,
                PlasticLocalization.GetString(PlasticLocalization.Name.DiffTreeEmptyMessage),
                true,
                bIsSingleColumnMode ? "DiffTreeSingleColumn" : "DiffTree",
                new Thickness(0, 1, 0, 0));

            // Headers are shown only in multi-column mode.
            diffViewTree.Tree.ShowColumnHeaders = !bIsSingleColumnMode;

            // Each handler is registered through mEventExceptionsCatcher, and Dispose removes each
            // one through the same catcher.
            mEventExceptionsCatcher.AddHandler(
                diffViewTree.Tree,
                Control.ContextRequestedEvent,
                DiffTree_ContextRequested);

            mEventExceptionsCatcher.SetSelectionChangingEvent(
                diffViewTree.Tree, DiffTree_SelectionChanging);
            mEventExceptionsCatcher.SetKeyDownEvent(
                diffViewTree.Tree, DiffTree_KeyDown);
            mEventExceptionsCatcher.SetDoubleTappedEvent(
                diffViewTree.Tree, DiffTree_DoubleClick);

            // The grid is the panel's only child added here, so it fills the DockPanel.
            Children.Add(diffViewTree.Tree);

            // The menu is created after the grid exists and receives this instance for three
            // interfaces, plus whether the view is embedded.
            diffTreeViewMenu = new DiffTreeViewMenu(
                this, this, this, bIsForEmbeddedView);
        }

        /// <summary>
        /// Shared by the cell render function, RedrawDiffColumnInRealizedRows and the theme update;
        /// UpdateData and Dispose clear it.
        /// </summary>
        readonly ViewedDiffs mViewedDiffs = new ViewedDiffs();
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// Set and cleared only by DisableSelectionEvent and EnableSelectionEvent, and read only in
        /// Selection_SelectionChanged.
        /// </summary>
        bool mbIsSelectionEventDisabled;
        readonly PlasticTree<ClientDiffInfo> mDiffViewTree;
        readonly DiffTreeViewMenu mDiffTreeViewMenu;

        readonly IProgressControls mProgressControls;
        readonly DelayedActionRunner mRunner;
        readonly IRefreshView mRefreshView;
        readonly IRegisterDiffWindows mRegisterDiffWindows;
        readonly IWorkspaceWindow mWorkspaceWindow;

        readonly WorkspaceInfo mWkInfo;
        readonly Window mWindow;
        readonly OverlappedView mOverlappedView;
        readonly IGuiMessage mGuiMessage;

        readonly AppUi.IDelayedSelectionDidChangeListener mDelayedSelectionDidChangeListener;
        readonly IBeforeSelectionChangeListener mBeforeSelectionChangeListener;
        readonly IPendingChangesUpdater mPendingChangesUpdater;
        readonly IIncomingChangesUpdater mIncomingChangesUpdater;
        readonly IShelvedChangesUpdater mShelvedChangesUpdater;
        readonly NotifyStatusBar mNotifyStatusBar;
        readonly IDiffViewerContainer mEmbeddedDiffViewerContainer;

        /// <summary>
        /// A single logger shared by all instances, used for selection-change debug messages.
        /// </summary>
        static readonly ILog mLog = LogManager.GetLogger("DiffTreeView");
    }
}
