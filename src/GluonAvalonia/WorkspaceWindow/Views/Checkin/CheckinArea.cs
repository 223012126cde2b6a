/*
 * Shows a workspace's pending changes for checkin as a grid. A checkable tree sits on top, then a
 * splitter, then a diff viewer. FillTable loads the workspace status on a background thread,
 * builds a PendingChangesTree from the changes, and fills the tree with it on completion. Each
 * selection change goes through a DelayedActionRunner and then updates the diff viewer and the
 * details panel. Row checkboxes and the header check-all box both hand off to a shared
 * SelectionActivator, and dropping rows onto a changelist moves those changes into it. Dispose
 * detaches every handler that was attached through the exception catcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using log4net;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Threading;

using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Client.Common.FsNodeReaders;
using Codice.Client.Common.Threading;
using Codice.Client.Commands;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.Help.Actions;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.CheckPendingChanges;
using PlasticGui.WorkspaceWindow.PendingChanges;
using PlasticGui.WorkspaceWindow.PendingChanges.Changelists;
using PlasticGui.WorkspaceWindow.PendingChanges.Errors;

using AppUiFramework;
using AppUiFramework.DataGrid;
using AppUiFramework.Exceptions;
using AppUiFramework.DataGrid.Tree;
using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.Theme;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Help;

using PlasticAvalonia.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges;

using GluonAvalonia.Helpers;
using GluonAvalonia.WorkspaceWindow.Views.Details;

namespace GluonAvalonia.WorkspaceWindow.Views.Checkin
{
    class CheckinArea: Grid, AppTheme.IChangeListener
    {
        internal bool IsUpdating { get { return mbIsUpdating; } }

        /// <summary>
        /// The tree and its hierarchical source only exist after BuildComponents has run in the
        /// constructor, so these accessors are only valid once construction has finished.
        /// </summary>
        internal TreeDataGrid Tree { get { return mPlasticTree.Tree; } }
        internal PlasticTree<PendingChangeInfo> PlasticTree { get { return mPlasticTree; } }
        internal DiffViewer DiffViewer { get { return mDiffViewer; } }
        internal Button CheckAllCheckbox { get { return mCheckAllCheckbox; } }

        internal CheckinArea(
            Window parentWindow,
            WorkspaceInfo wkInfo,
            PendingChangesViewCheckedStateManager checkedStateManager,
            IChangelistMenuOperations changelistMenuOperations,
            IUpdatePendingChanges updatePendingChanges)
        {
            mParentWindow = parentWindow;
            mWkInfo = wkInfo;
            mCheckedStateManager = checkedStateManager;
            mChangelistMenuOperations = changelistMenuOperations;
            mUpdatePendingChanges = updatePendingChanges;

            // BuildComponents has to run first, because the selection hookup below reads
            // mPlasticTree.Tree.RowSelection, which BuildComponents creates.
            BuildComponents();

            // Bursts of selection changes are passed through this runner instead of refreshing the
            // diff on every event, and OnDelayedSelectionDidChange is the action it finally runs.
            mRunner = new DelayedActionRunner(
                50, 150, OnDelayedSelectionDidChange);

            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mPlasticTree.Tree.RowSelection, Selection_SelectionChanged);

            AppTheme.AddChangeListener(this);
        }

        /// <summary>
        /// Reverses each subscription made in the constructor and in CreateChangesArea, including
        /// the theme listener, so the area can be dropped without leaving handlers attached. It
        /// then disposes the tree, the diff viewer and the details panel, so SetDetailsPanel must
        /// have been called beforehand.
        /// </summary>
        internal void Dispose()
        {
            AppTheme.RemoveChangeListener(this);

            mEventExceptionsCatcher.UnsetClickEvent(
                mCheckAllCheckbox, CheckClearAll_Click);
            mEventExceptionsCatcher.UnsetSelectionChangingEvent(
                mPlasticTree.Tree, Tree_SelectionChanging);
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mPlasticTree.Tree.RowSelection, Selection_SelectionChanged);
            mEventExceptionsCatcher.UnsetRowExpandingEvent(
                mPlasticTree.Source, Tree_RowExpanding);
            mEventExceptionsCatcher.UnsetRowExpandedEvent(
                mPlasticTree.Source, Tree_RowExpanded);
            mEventExceptionsCatcher.UnsetRowCollapsingEvent(
                mPlasticTree.Source, Tree_RowCollapsing);
            mEventExceptionsCatcher.UnsetRowDragStartedEvent(
                mPlasticTree.Tree, Tree_OnRowDragStarted);
            mEventExceptionsCatcher.UnsetRowDragOverEvent(
                mPlasticTree.Tree, Tree_OnRowDragOver);
            mEventExceptionsCatcher.UnsetRowDropEvent(
                mPlasticTree.Tree, Tree_RowDrop);

            mPlasticTree.Dispose();
            mDiffViewer.Dispose();
            mDetailsPanel.Dispose();
        }

        /// <summary>
        /// A theme change only refreshes the path inlines of rows that are already realized. Rows
        /// realized later are built by the cell render function.
        /// </summary>
        void AppTheme.IChangeListener.OnAppThemeChanged(AppTheme.Name theme)
        {
            PendingChangesTreeDefinition.UpdatePathInlinesInRealizedRows(
                mPlasticTree.Tree);
        }

        /// <summary>
        /// mDetailsPanel is not created here. Selection handling and Dispose call methods on it, so
        /// it is expected to be set before either of them runs.
        /// </summary>
        internal void SetDetailsPanel(DetailsPanel detailsPanel)
        {
            mDetailsPanel = detailsPanel;
        }

        /// <summary>
        /// Delegates to the tree built by the last FillTable, so it reflects the status as of that
        /// refresh.
        /// </summary>
        internal ChangeInfo GetChangedForMoved(ChangeInfo sourceChange)
        {
            return mPendingChangesTree.GetChangedForMoved(sourceChange);
        }

        internal void GetCheckedChanges(
            List<ChangelistNode> selectedChangelists,
            bool bExcludePrivates,
            out List<ChangeInfo> changes,
            out List<ChangeInfo> dependenciesCandidates)
        {
            mPendingChangesTree.GetCheckedChanges(
                selectedChangelists, bExcludePrivates,
                out changes, out dependenciesCandidates);
        }

        /// <summary>
        /// The list is turned into a HashSet before the lookup, so duplicate entries in
        /// selectedChanges collapse into one.
        /// </summary>
        internal List<ChangeInfo> GetDependenciesCandidates(
            List<ChangeInfo> selectedChanges, bool bExcludePrivates)
        {
            return mPendingChangesTree.GetDependenciesCandidates(
                new HashSet<ChangeInfo>(selectedChanges), bExcludePrivates);
        }

        /// <summary>
        /// Only the first selected node is handed to the activator, even when several rows are
        /// selected. Nothing happens when no row is selected.
        /// </summary>
        internal void ToggleSelectedChanges()
        {
            if (!mPlasticTree.HasSelectedRows())
                return;

            mSelectionActivator.OnSelectionActivated(
                mPlasticTree.GetAllSelection()[0]);
        }

        internal void FillTable(
            IProgressControls progressControls,
            GuiHelpEvents guiHelpEvents,
            GuiHelp guiHelp,
            HelpPanel helpPanel,
            PendingChangesStatus pendingChangesStatus,
            INewChangesInWk newChangesInWk,
            FilterEntry filterEntry,
            IShowContentView showContentView)
        {
            // Re-entrancy guard: a refresh requested while another is still running is dropped
            // rather than queued. The flag is cleared in the finally block of the completion
            // delegate.
            if (mbIsUpdating)
                return;
            mbIsUpdating = true;

            progressControls.ShowProgress(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CheckingForWkPendingChanges));

            // This is computed before the background work starts, because the background delegate
            // may replace pendingChangesStatus. For example, if a caller passes null, a fresh
            // status is computed below, and the notification is still updated afterwards because
            // this flag captured the original null.
            bool bHasToUpdatePendingChangesNotification =
                pendingChangesStatus == null;

            // This placeholder is overwritten with GetStatus.DefaultOptions() on the background
            // thread. The completion delegate only reads it when no exception occurred, and by
            // then the overwrite has happened.
            WorkspaceStatusOptions options = new WorkspaceStatusOptions();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // Everything in this delegate runs off the UI thread: the filter reload, the
                    // status query and the tree build. The tree is only assigned to the control in
                    // the completion delegate.
                    FilterManager.Get().Reload(mWkInfo);

                    mDiffViewer.ClearDataProvider();

                    options = GetStatus.DefaultOptions();

                    // A caller that already holds a status skips the workspace query. Only a fresh
                    // query also signals newChangesInWk.
                    if (pendingChangesStatus == null)
                    {
                        if (newChangesInWk != null)
                            newChangesInWk.Detected();

                        pendingChangesStatus = new PendingChangesStatus(GetStatus.ForWorkspace(
                            mWkInfo, options, PendingChangesOptions.GetMovedMatchingOptions()),
                            null);
                    }

                    // The result is stored under mSyncLock because it is written here on the
                    // background thread and read on the UI thread through GetStatusResult.
                    SetStatusResult(pendingChangesStatus.WorkspaceStatusResult);

                    mPendingChangesTree = BuildPendingChangesTree.FromChanges(
                        mWkInfo,
                        pendingChangesStatus.WorkspaceStatusResult.Changes,
                        mCheckedStateManager,
                        PlasticGuiConfig.Get().Configuration.CommitUseChangeLists,
                        PlasticGuiConfig.Get().Configuration.CommitGroupInCategories,
                        PlasticGuiConfig.Get().Configuration.CommitViewAsATree);
                },
                /*afterOperationDelegate*/ delegate
                {
                    // Focus is captured before the tree is refilled and restored in the finally
                    // block, so the element that had focus before the refresh gets it back.
                    IInputElement currentFocus = this.GetFocusedElement();

                    try
                    {
                        // On failure the exception is shown and the method returns early. The
                        // finally block still hides progress and clears mbIsUpdating, while the
                        // tree keeps its previous contents.
                        if (waiter.Exception != null)
                        {
                            ExceptionsHandler.DisplayException(waiter.Exception);
                            return;
                        }

                        mPlasticTree.FillItemsAndSelectRows(
                            mPendingChangesTree,
                            null,
                            filterEntry.GetFilter());

                        PlasticGui.Help.ShowHelp.ForCheckinView(
                            guiHelpEvents,
                            guiHelp,
                            mWkInfo,
                            GetStatusResult(),
                            options,
                            filterEntry.GetText(),
                            GetChangesCount(),
                            helpPanel,
                            false);

                        // The pending-changes notification is only updated when this method
                        // computed the status itself, not when the caller supplied it.
                        if (bHasToUpdatePendingChangesNotification)
                        {
                            CheckPendingChanges.UpdateNotification(
                                mWkInfo,
                                mUpdatePendingChanges,
                                pendingChangesStatus);
                        }

                        // Chooses between the content panel and the empty-state panel, depending
                        // on whether the rebuilt tree contains any pending changes.
                        if (mPendingChangesTree.HasPendingChanges())
                        {
                            showContentView.ShowContentPanel();
                            return;
                        }

                        showContentView.ShowEmptyStatePanel();
                    }
                    finally
                    {
                        progressControls.HideProgress();

                        if (currentFocus != null)
                            currentFocus.Focus();

                        mbIsUpdating = false;
                    }
                });
        }

        /// <summary>
        /// Unlike FillTable, this passes true as the final argument and uses default status options
        /// rather than the options from the last refresh. The status result comes from the last
        /// completed refresh.
        /// </summary>
        internal void ShowHelp(
            GuiHelpEvents guiHelpEvents,
            GuiHelp guiHelp,
            HelpPanel helpPanel,
            string filterText)
        {
            PlasticGui.Help.ShowHelp.ForCheckinView(
                guiHelpEvents,
                guiHelp,
                mWkInfo,
                GetStatusResult(),
                GetStatus.DefaultOptions(),
                filterText,
                GetChangesCount(),
                helpPanel,
                true);
        }

        /// <summary>
        /// The items argument is ignored. The activator recomputes the check-all state from the
        /// tree it was built with.
        /// </summary>
        void UpdateCheckUncheckAllState(IEnumerable<IPlasticTreeNode> items)
        {
            mSelectionActivator.UpdateCheckUncheckAllState();
        }

        /// <summary>
        /// Only the first selected node is used, and only when it is a PendingChangeInfo. An empty
        /// or null selection, or a first node of any other kind such as a group or changelist node,
        /// clears the details panel.
        /// </summary>
        void SetDetails()
        {
            List<IPlasticTreeNode> selectedItems = mPlasticTree.GetAllSelection();

            if (selectedItems == null || selectedItems.Count == 0 ||
                !(selectedItems[0] is PendingChangeInfo))
            {
                mDetailsPanel.CleanDetails();
                return;
            }

            mDetailsPanel.ShowFSAttributes(selectedItems[0]);
        }

        int GetChangesCount()
        {
            return mPendingChangesTree.GetChangesCount();
        }

        /// <summary>
        /// Reads and writes of mStatusResult both go through mSyncLock, because the writer runs on
        /// the FillTable background thread.
        /// </summary>
        WorkspaceStatusResult GetStatusResult()
        {
            lock (mSyncLock)
            {
                return mStatusResult;
            }
        }

        void SetStatusResult(WorkspaceStatusResult statusResult)
        {
            lock (mSyncLock)
            {
                mStatusResult = statusResult;
            }
        }

        void CheckClearAll_Click(object sender, EventArgs e)
        {
            mSelectionActivator.OnCheckUncheckAllStateChanged();
        }

        void Selection_SelectionChanged(
            object sender, Avalonia.Controls.Selection.TreeSelectionModelSelectionChangedEventArgs e)
        {
            mRunner.Run();
        }

        /// <summary>
        /// Before the selection moves, the diff viewer gets a chance to handle its unsaved edits.
        /// If it still reports unsaved changes, the selection change is cancelled, so the user
        /// stays on the current file.
        /// </summary>
        void Tree_SelectionChanging(
            object sender, CancelEventArgs e)
        {
            bool bHasUnsavedChanges;

            DiffUnsavedChangesHandler.HandleUnsavedChanges(
                mDiffViewer,
                out bHasUnsavedChanges);

            e.Cancel = bHasUnsavedChanges;
        }

        void Tree_RowExpanding(object sender, Avalonia.Controls.Models.TreeDataGrid.RowEventArgs e)
        {
            mExpandedNodesCache.ExpandNode(
                ((Avalonia.Controls.Models.TreeDataGrid.HierarchicalRow<IPlasticTreeNode>)e.Row).Model);
        }

        /// <summary>
        /// Expanding a parent re-expands each child that has children and that the cache remembers
        /// as expanded, so a subtree reopens in its previous shape. This is skipped while FillTable
        /// is running.
        /// </summary>
        void Tree_RowExpanded(
            object sender, Avalonia.Controls.Models.TreeDataGrid.RowEventArgs e)
        {
            if (mbIsUpdating)
                return;

            var node = ((Avalonia.Controls.Models.TreeDataGrid.HierarchicalRow<IPlasticTreeNode>)e.Row).Model;

            foreach (IPlasticTreeNode childNode in node.GetChildren())
            {
                if (childNode.GetChildrenCount() == 0)
                    continue;

                if (!mExpandedNodesCache.IsNodeExpanded(childNode))
                    continue;

                TreeOperations.Expand(mPlasticTree.Tree, childNode, null);
            }
        }

        /// <summary>
        /// Expanding and collapsing keep mExpandedNodesCache in step with the tree. The same cache
        /// is passed to the tree's expand function in CreateChangesArea.
        /// </summary>
        void Tree_RowCollapsing(
            object sender, Avalonia.Controls.Models.TreeDataGrid.RowEventArgs e)
        {
            mExpandedNodesCache.CollapseNode(
                ((Avalonia.Controls.Models.TreeDataGrid.HierarchicalRow<IPlasticTreeNode>)e.Row).Model);
        }

        /// <summary>
        /// Only a move effect is offered, and only when DragDropHelper allows the drag for this
        /// workspace. Otherwise the drag offers no effect.
        /// </summary>
        void Tree_OnRowDragStarted(object sender, TreeDataGridRowDragStartedEventArgs e)
        {
            e.AllowedEffects = DragDropHelper.IsDragAllowed(mWkInfo, e) ?
                Avalonia.Input.DragDropEffects.Move : Avalonia.Input.DragDropEffects.None;
        }

        /// <summary>
        /// When a drop is allowed, the position computed by DragDropHelper replaces the event's
        /// drop position, so the target row indicator follows the helper's rule rather than the raw
        /// pointer position.
        /// </summary>
        void Tree_OnRowDragOver(object sender, TreeDataGridRowDragEventArgs e)
        {
            if (!DragDropHelper.IsDropAllowed(
                    e, mPlasticTree, out var position))
            {
                e.Inner.DragEffects = Avalonia.Input.DragDropEffects.None;
                return;
            }

            e.Inner.DragEffects = Avalonia.Input.DragDropEffects.Move;
            e.Position = position;
        }

        /// <summary>
        /// The drop target can be any row. The move goes to the changelist that is the nearest
        /// ancestor of that row. Drops outside any changelist, or carrying no pending changes, are
        /// ignored.
        /// </summary>
        void Tree_RowDrop(object sender, TreeDataGridRowDragEventArgs e)
        {
            ChangelistNode node = GetChangelistAncestor.ForNode(
                e.TargetRow.Model as IPlasticTreeNode);

            if (node == null)
                return;

            List<PendingChangeInfo> infos = DragDropHelper.GetChangeInfos(
                e.Inner.Data, mPlasticTree);

            if (infos == null || infos.Count == 0)
                return;

            mChangelistMenuOperations.MoveToChangelist(
                infos.Select(c => c.ChangeInfo).ToList(),
                node.ChangelistInfo.Name);
        }

        /// <summary>
        /// Runs after the delayed runner fires. With no selected change, the diff viewer shows its
        /// no-items panel and the details are cleared. Otherwise the diff is shown together with
        /// the change matched to it by GetChangedForMoved.
        /// </summary>
        void OnDelayedSelectionDidChange()
        {
            ChangeInfo selectedChange =
                PendingChangesTreeSelection.GetSelectedChange(mPlasticTree);

            if (selectedChange == null)
            {
                mDiffViewer.ShowNoItemsSelectedPanel(false);
                mDetailsPanel.CleanDetails();
                return;
            }

            mDiffViewer.ShowDiffFromChange(
                selectedChange,
                mPendingChangesTree.GetChangedForMoved(selectedChange));

            SetDetails();
        }

        /// <summary>
        /// The checkbox's new state is not used here. The activator decides the result from the
        /// node it receives.
        /// </summary>
        void OnCheckBoxClicked(IPlasticTreeNode node, bool isChecked)
        {
            mSelectionActivator.OnSelectionActivated(node);
        }

        void BuildComponents()
        {
            // There are three rows: changes on top, an auto-height splitter in the middle, and the
            // diff at the bottom. The star weights split the remaining height 45 to 55. For
            // example, with 400 pixels left after the splitter, the changes get 180 and the diff
            // gets 220, never below the 50 and 100 minimums.
            RowDefinition changesPanelRow = new RowDefinition();
            RowDefinition gridSplitterRow = new RowDefinition();
            RowDefinition diffPanelRow = new RowDefinition();

            changesPanelRow.Height = new GridLength(0.45, GridUnitType.Star);
            changesPanelRow.MinHeight = 50;
            gridSplitterRow.Height = GridLength.Auto;
            diffPanelRow.Height = new GridLength(0.55, GridUnitType.Star);
            diffPanelRow.MinHeight = 100;

            RowDefinitions.Add(changesPanelRow);
            RowDefinitions.Add(gridSplitterRow);
            RowDefinitions.Add(diffPanelRow);
            // CreateChangesArea must run before the diff viewer is added, because it creates
            // mPlasticTree and mCheckAllCheckbox, which the constructor and the selection
            // activator rely on.
            Control changesArea = CreateChangesArea();
            GridSplitter splitter = Splitters.CreateHorizontalSplitter();

            mDiffViewer = new DiffViewer(
                mWkInfo,
                new BranchResolver(),
                mParentWindow,
                null, null, null, null, null, false, null);

            // The diff starts on its no-items panel, because nothing is selected until the first
            // FillTable and the first selection change.
            mDiffViewer.ShowNoItemsSelectedPanel(false);

            Grid.SetRow(changesArea, 0);
            Grid.SetRow(splitter, 1);
            Grid.SetRow(mDiffViewer, 2);

            Children.Add(changesArea);
            Children.Add(splitter);
            Children.Add(mDiffViewer);
        }

        Control CreateChangesArea()
        {
            // BuildItemColumnHeaderPanel is evaluated while these arguments are built, and it
            // assigns mCheckAllCheckbox. That field is therefore already set when the
            // SelectionActivator is constructed below.
            mPlasticTree = new PlasticTree<PendingChangeInfo>(
                PendingChangesTreeDefinition.BuildColumns(BuildItemColumnHeaderPanel()),
                PendingChangesTreeDefinition.BuildCellRenderFunction(
                    new CheckablePlasticTableCell<IPlasticTreeNode>.OnCheckBoxClicked(OnCheckBoxClicked),
                    IsGroupInCategoriesOptionEnabled),
                PendingChangesTreeDefinition.BuildSearchValueFunction(),
                PendingChangesTreeDefinition.BuildExpandFunction(mExpandedNodesCache),
                PendingChangesTreeDefinition.BuildDefaultSelectionFunction(),
                null, // build level func
                new PendingChangesTreeDefinition.EqualityComparer(),
                PendingChangesTreeDefinition.BuildColumnComparers(),
                AppUiFramework.DataGrid.Tree.SelectionType.Multi,
                PlasticLocalization.GetString(PlasticLocalization.Name.CheckingPendingChangesTitle),
                true,
                "PendingChangesTree",
                new Thickness(0),
                UpdateCheckUncheckAllState,
                null); // right click action

            mEventExceptionsCatcher.SetSelectionChangingEvent(mPlasticTree.Tree, Tree_SelectionChanging);
            mEventExceptionsCatcher.SetRowExpandingEvent(mPlasticTree.Source, Tree_RowExpanding);
            mEventExceptionsCatcher.SetRowExpandedEvent(mPlasticTree.Source, Tree_RowExpanded);
            mEventExceptionsCatcher.SetRowCollapsingEvent(mPlasticTree.Source, Tree_RowCollapsing);
            mEventExceptionsCatcher.SetRowDragStartedEvent(mPlasticTree.Tree, Tree_OnRowDragStarted);
            mEventExceptionsCatcher.SetRowDragOverEvent(mPlasticTree.Tree, Tree_OnRowDragOver);
            mEventExceptionsCatcher.SetRowDropEvent(mPlasticTree.Tree, Tree_RowDrop);

            // The activator is shared by row checkbox clicks, the header check-all box,
            // ToggleSelectedChanges and the tree's check-state callback. All of them go through it
            // so that the tree and the header stay consistent.
            mSelectionActivator = new SelectionActivator(
                mPlasticTree.Tree,
                mCheckAllCheckbox,
                BuildGetNodeNameFunction.ForPendingChangeInfo());

            return mPlasticTree.Tree;
        }

        StackPanel BuildItemColumnHeaderPanel()
        {
            StackPanel checkPanel = new StackPanel();
            checkPanel.Orientation = Avalonia.Layout.Orientation.Horizontal;

            // The header checkbox is three-state so it can show a mixed state when only some rows
            // are checked. Its click is routed through the exception catcher and detached in
            // Dispose.
            mCheckAllCheckbox = Checkboxes.CreateCheckBox(string.Empty);
            mCheckAllCheckbox.IsThreeState = true;
            mCheckAllCheckbox.MinHeight = 0;
            mCheckAllCheckbox.Height = 19;

            mEventExceptionsCatcher.SetClickEvent(mCheckAllCheckbox, CheckClearAll_Click);

            TextBlock boundText = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CheckingPendingChangesTitle));
            boundText.VerticalAlignment = VerticalAlignment.Center;

            checkPanel.Children.Add(mCheckAllCheckbox);
            checkPanel.Children.Add(boundText);

            return checkPanel;
        }

        /// <summary>
        /// This is passed to the cell renderer as a function rather than a value, so the current
        /// configuration is read each time it is called.
        /// </summary>
        bool IsGroupInCategoriesOptionEnabled()
        {
            return PlasticGuiConfig.Get().Configuration.CommitGroupInCategories;
        }

        /// <summary>
        /// FillTable calls exactly one of these after a successful refresh, depending on whether
        /// any pending changes remain.
        /// </summary>
        internal interface IShowContentView
        {
            void ShowEmptyStatePanel();
            void ShowContentPanel();
        }

        /// <summary>
        /// Replaced on every successful FillTable, on the background thread, and read by the
        /// UI-side helpers afterwards.
        /// </summary>
        PendingChangesTree mPendingChangesTree;
        SelectionActivator mSelectionActivator;
        WorkspaceStatusResult mStatusResult;

        /// <summary>
        /// True from the start of FillTable until its completion delegate finishes. While it is
        /// set, further FillTable calls and the RowExpanded handling both return early.
        /// </summary>
        bool mbIsUpdating = false;

        CheckBox mCheckAllCheckbox;

        PlasticTree<PendingChangeInfo> mPlasticTree;
        DiffViewer mDiffViewer;

        DetailsPanel mDetailsPanel;

        /// <summary>
        /// Guards mStatusResult only. The other fields are not accessed under this lock.
        /// </summary>
        readonly object mSyncLock = new object();
        readonly ExpandedNodesCache mExpandedNodesCache = new ExpandedNodesCache();
        readonly IUpdatePendingChanges mUpdatePendingChanges;
        readonly IChangelistMenuOperations mChangelistMenuOperations;
        readonly PendingChangesViewCheckedStateManager mCheckedStateManager;
        readonly WorkspaceInfo mWkInfo;
        readonly Window mParentWindow;
        readonly DelayedActionRunner mRunner;
        /// <summary>
        /// Every tree, selection, drag and checkbox handler is attached through this catcher, and
        /// Dispose detaches each of them through it again.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();
    }
}
