/*
 * Hosts the incoming-changes view for a workspace. It shows a checkable tree of incoming changes,
 * a conflict summary header, an optional errors panel and message labels. The constructor builds
 * the controls, then hands this view, as IIncomingChangesView, to an IncomingChangesViewLogic
 * along with the progress controls. That logic owns refreshing, merging and cancelling and drives
 * the view back through the interface members. User input (buttons, the check-all box, the context
 * menu, the spacebar) goes through an EventExceptionsCatcher into the logic or the
 * SelectionActivator. Dispose detaches those handlers and disposes the tree, the menu and the
 * errors panel.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.VisualTree;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Controls.Notifications;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.DataGrid.Tree;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common.FsNodeReaders;
using static Codice.Client.Common.GuiMessage;
using Codice.Client.Common.Threading;
using Codice.CM.Common;

using GluonAvalonia.WorkspaceWindow.Views.UpdateErrors;

using GluonGui;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;

using log4net;

using PlasticAvalonia.Diff;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow;
using PlasticAvalonia.WorkspaceWindow.Views;

using PlasticGui;
using PlasticGui.Gluon;
using PlasticGui.Gluon.WorkspaceWindow;
using PlasticGui.Gluon.WorkspaceWindow.CheckIncomingChanges;
using PlasticGui.Gluon.WorkspaceWindow.Views.IncomingChanges;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Diff;

using static AppUiFramework.DataGrid.ProcessDataGridEvent;
using static AppUiFramework.ControlBuilder.Borders;
using static AppUiFramework.ControlBuilder.Buttons;
using static AppUiFramework.ControlBuilder.Checkboxes;
using static AppUiFramework.ControlBuilder.Margin;
using static AppUiFramework.ControlBuilder.Splitters;
using static AppUiFramework.ControlBuilder.TextBlocks;
using static PlasticGui.Gluon.WorkspaceWindow.Views.IncomingChanges.IncomingChangesViewLogic;

namespace GluonAvalonia.WorkspaceWindow.Views.IncomingChanges
{

    /// <summary>
    /// Grid with five rows: header, tree or empty-state content, errors splitter, errors panel and
    /// the bottom error label. It takes part in refresh, focus, theme-change and disposal through
    /// the listed interfaces.
    /// </summary>
    internal class IncomingChangesView : Grid,
        IIncomingChangesView,
        IIncomingChangesViewMenuOperations,
        IRefreshableView,
        IFocusableView,
        AppTheme.IChangeListener,
        IDisposable
    {
        internal NotifyStatusBar NotifyStatusBar { get { return mNotifyStatusBar; } }
        /// <summary>
        /// Stays null until the first time the view is shown with an empty tree, because the panel
        /// is created lazily.
        /// </summary>
        internal Control EmptyStatePanel { get { return mEmptyStatePanel; } }
        internal Panel ContentPanel { get { return mContentPanel; } }

        internal IncomingChangesView(
            WorkspaceInfo wkInfo,
            Window window,
            ViewHost viewHost,
            IPendingChangesUpdater pendingChangesUpdater,
            IncomingChangesUpdater incomingChangesUpdater,
            IUpdateIncomingChanges updateIncomingChanges,
            IUpdateProgress updateProgressPanel,
            IUpdateReport updateReport,
            IApplyWorkspaceLocalChanges applyWorkspaceLocalChanges,
            IOutOfDateItemsOperations outOfDateItemsOperations,
            IGetWorkingBranch getWorkingBranch,
            IToolLauncher toolLauncher,
            WindowNotificationControl windowNotificationControl,
            NotifyStatusBar notifyStatusBar)
        {
            // Fields are assigned before BuildComponents, because the build step passes
            // mNotifyStatusBar into the progress controls.
            mWkInfo = wkInfo;
            mWindow = window;
            mViewHost = viewHost;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mWindowNotificationControl = windowNotificationControl;
            mNotifyStatusBar = notifyStatusBar;
            mToolLauncher = toolLauncher;

            // Must run before the logic is constructed, since it creates mProgressControls, which
            // the logic receives. HideErrorsPanel then collapses the errors row, so it starts with
            // zero minimum height.
            BuildComponents();
            HideErrorsPanel();

            // The same message object serves the logic and the exception callback, so errors from
            // logic operations are shown against this window.
            IGuiMessage guiMessage = new PlasticGuiMessage(window);
            mIncomingChangesViewLogic = new IncomingChangesViewLogic(
                wkInfo, viewHost, this, guiMessage,
                mProgressControls,
                pendingChangesUpdater, incomingChangesUpdater,
                updateIncomingChanges, updateProgressPanel,
                updateReport, applyWorkspaceLocalChanges,
                outOfDateItemsOperations, getWorkingBranch,
                new ResolveUserName(),
                new ResolveChangeset(),
                NewChangesInWk.Build(wkInfo, new BuildWorkspacekIsRelevantNewChange()),
                (Exception ex) => ExceptionsHandler.DisplayException(guiMessage, ex));

            // The menu receives this view as its operations target, so every menu action lands in
            // the IIncomingChangesViewMenuOperations members below.
            mIncomingChangesViewMenu = new IncomingChangesViewMenu(this);

            // Initial load happens as soon as the view is built. The theme listener is registered
            // last, so a theme change cannot reach a half-built tree.
            mIncomingChangesViewLogic.Refresh();
            AppTheme.AddChangeListener(this);
        }

        /// <summary>
        /// Undoes the wiring in reverse order: theme listener, host registration, then each click,
        /// context and key handler set in BuildComponents. Only after that are the owned child
        /// components disposed.
        /// </summary>
        internal void Dispose()
        {
            AppTheme.RemoveChangeListener(this);

            mViewHost.RemoveRefreshableView(ViewType.IncomingChangesView, this);

            // Each Unset or Remove call must name the same control and handler pair used when the
            // handler was set, or the handler would stay attached.
            mEventExceptionsCatcher.UnsetClickEvent(
                mCheckAllCheckbox, CheckClearAll_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mRefreshButton, RefreshButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mProcessMergesButton, ProcessMergesButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCancelMergesButton, CancelMergesButton_Click);

            mEventExceptionsCatcher.RemoveHandler(
                mIncomingChangesTree.Tree, Control.ContextRequestedEvent, IncomingChangesTreeView_ContextRequested);
            mEventExceptionsCatcher.UnsetKeyDownEvent(
                mIncomingChangesTree.Tree, IncomingChangesTreeView_KeyDown);

            mIncomingChangesViewMenu.Dispose();
            mIncomingChangesTree.Dispose();
            mErrorsPanel.Dispose();
        }

        /// <summary>
        /// The explicit interface member forwards to the internal Dispose, so both paths release
        /// the same resources.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose();
        }

        internal void AutoRefresh()
        {
            // Passes the current time so the logic can decide, from its own timing state, whether
            // an automatic refresh is due.
            mIncomingChangesViewLogic.AutoRefresh(DateTime.Now);
        }

        void IRefreshableView.Refresh()
        {
            // The updater may be null, hence the null-conditional call. When present, it is
            // updated before the view logic reloads.
            mIncomingChangesUpdater?.Update(DateTime.Now);
            mIncomingChangesViewLogic.Refresh();
        }

        void IFocusableView.Focus()
        {
            // The returned task is not awaited, so focus is requested and the method returns
            // straight away.
            mIncomingChangesTree.Tree.FocusAsync();
        }

        void AppTheme.IChangeListener.OnAppThemeChanged(AppTheme.Name theme)
        {
            // Only rows already realized by the virtualized tree are re-rendered. Rows created
            // later pick up the new theme when they are built.
            IncomingChangesTreeDefinition.UpdatePathInlinesInRealizedRows(mIncomingChangesTree.Tree);
        }

        /// <summary>
        /// Applies one full data snapshot in a fixed order: button text, conflict labels and
        /// summary first, then the tree and the errors list, and finally which panels are visible.
        /// </summary>
        void IIncomingChangesView.UpdateData(
            IncomingChangesTree tree,
            List<ErrorMessage> errorMessages,
            string processMergesButtonText,
            PendingConflictsLabelData conflictsLabelData,
            string changesToApplySummaryText)
        {
            UpdateProcessMergesButton(mProcessMergesButton, processMergesButtonText);

            ((IIncomingChangesView)this).UpdatePendingConflictsLabel(conflictsLabelData);

            mChangesToApplySummaryLabel.Text = changesToApplySummaryText;

            FillIncomingChangesTreeView(mIncomingChangesTree, tree);
            FillErrorsListView(mErrorsPanel, errorMessages);

            // An empty error list leaves the errors panel unfilled, and hiding it also clears its
            // text box, so no stale errors remain.
            if (errorMessages.Count == 0)
                HideErrorsPanel();
            else
                ShowErrorsPanel();

            // The empty-state panel replaces the tree instead of sitting beside it. ReplaceContent
            // keeps repeated calls with the same state from doing anything.
            if (tree.IsEmpty())
                ShowEmptyStatePanel();
            else
                ShowContentPanel();
        }

        void IIncomingChangesView.UpdatePendingConflictsLabel(PendingConflictsLabelData data)
        {
            mPendingConflictsOfTotalLabel.Text = data.PendingConflictsOfTotalText;
            // Red marks pending conflicts and grey marks none, for example "0 of 3" conflicts
            // shown in grey.
            mPendingConflictsOfTotalLabel.Foreground = data.HasPendingConflicts ?
                 ThemeBrushes.GetBrush(ThemeBrushes.Name.Red) :
                 ThemeBrushes.GetBrush(ThemeBrushes.Name.Grey);

            mPendingConflictsLabel.Text = data.PendingConflictsLabelText;
        }

        /// <summary>
        /// Restyles conflict rows in place without refilling the tree. Only realized rows are
        /// touched, because the tree virtualizes its rows.
        /// </summary>
        void IIncomingChangesView.UpdateSolvedFileConflicts(
            List<IncomingChangeInfo> solvedConflicts,
            IncomingChangeInfo currentConflict)
        {
            // RowsPresenter is null before the tree's template is applied, so there is nothing to
            // restyle yet.
            if (mIncomingChangesTree.Tree.RowsPresenter == null)
                return;

            foreach (var element in mIncomingChangesTree.Tree.RowsPresenter.GetRealizedElements())
            {
                var row = (TreeDataGridRow)element;
                if (row == null)
                    continue;

                IPlasticTreeNode node = DataGridOperations.GetNodeAtRow<IPlasticTreeNode>(
                    mIncomingChangesTree.Tree, row.RowIndex);

                // Category rows only get a recolored label. Every other row is cast to
                // IncomingChangeInfo, and its own helper ignores rows that are not file conflicts.
                if (node is IncomingChangeCategory category)
                {
                    UpdateFileConflictsCategoryStyle(
                        solvedConflicts, category, row.RowIndex, mIncomingChangesTree);
                    continue;
                }

                UpdateFileConflictInfoStyle(
                    currentConflict, solvedConflicts, (IncomingChangeInfo)node,
                    row.RowIndex, mIncomingChangesTree);
            }
        }

        /// <summary>
        /// Error text goes to the bottom label in grid row 4. Other messages go to the label in the
        /// header summary area. Only the chosen label is changed.
        /// </summary>
        void IIncomingChangesView.ShowMessage(string message, bool isErrorMessage)
        {
            if (isErrorMessage)
            {
                mErrorMessageLabel.Text = message;
                mErrorMessageLabel.IsVisible = true;
                return;
            }

            mMessageLabel.Text = message;
            mMessageLabel.IsVisible = true;
        }

        /// <summary>
        /// Both labels are cleared and hidden together, whichever one ShowMessage used last.
        /// </summary>
        void IIncomingChangesView.HideMessage()
        {
            mMessageLabel.Text = string.Empty;
            mMessageLabel.IsVisible = false;

            mErrorMessageLabel.Text = string.Empty;
            mErrorMessageLabel.IsVisible = false;
        }

        void ShowContentPanel()
        {
            // Puts the tree back and takes out the empty-state panel. Removing a panel that isn't
            // present does nothing.
            ReplaceContent(mIncomingChangesTree.Tree, mEmptyStatePanel);
        }

        void ShowEmptyStatePanel()
        {
            // The empty-state panel is built once and reused on later empty refreshes.
            if (mEmptyStatePanel == null)
                mEmptyStatePanel = CreateEmptyStatePanel();

            ReplaceContent(mEmptyStatePanel, mIncomingChangesTree.Tree);
        }

        SelectedIncomingChangesGroupInfo IIncomingChangesViewMenuOperations.GetSelectedIncomingChangesGroupInfo()
        {
            return GetSelectedIncomingChangesGroupInfo.For(mIncomingChangesTree.GetSelectedNodes());
        }

        void IIncomingChangesViewMenuOperations.MergeContributors()
        {
            // Each merge action works on the selected file conflicts only, not on the checked
            // items. MergeContributors alone passes the tool launcher. The keep-source and
            // keep-workspace variants pass null in that position.
            List<IncomingChangeInfo> selectedConflicts =
                IncomingChangesSelection.GetSelectedFileConflicts(mIncomingChangesTree);

            mIncomingChangesViewLogic.ProcessMergesForConflicts(
                MergeContributorType.OnlyContributors,
                mToolLauncher, selectedConflicts, null, null,
                () => ShowWindowNotification.ForWorkspaceUpdateCompleted(
                    mWindowNotificationControl));
        }

        void IIncomingChangesViewMenuOperations.MergeKeepingSourceChanges()
        {
            List<IncomingChangeInfo> selectedConflicts =
                IncomingChangesSelection.GetSelectedFileConflicts(mIncomingChangesTree);

            mIncomingChangesViewLogic.ProcessMergesForConflicts(
                MergeContributorType.Source,
                null, selectedConflicts, null, null,
                () => ShowWindowNotification.ForWorkspaceUpdateCompleted(
                    mWindowNotificationControl));
        }

        void IIncomingChangesViewMenuOperations.MergeKeepingWorkspaceChanges()
        {
            List<IncomingChangeInfo> selectedConflicts =
                IncomingChangesSelection.GetSelectedFileConflicts(mIncomingChangesTree);

            mIncomingChangesViewLogic.ProcessMergesForConflicts(
                MergeContributorType.Destination,
                null, selectedConflicts, null, null,
                () => ShowWindowNotification.ForWorkspaceUpdateCompleted(
                    mWindowNotificationControl));
        }

        void IIncomingChangesViewMenuOperations.DiffYoursWithIncoming()
        {
            // Works on the single selected node. With nothing selected the action silently does
            // nothing.
            IncomingChangeInfo node = mIncomingChangesTree.GetSelectedNode();

            if (node == null)
                return;

            // Compares the workspace copy with the incoming revision at the node's path in its
            // mount.
            DiffOperation.DiffYoursWithIncoming(
                mWkInfo, node.GetMount(), node.GetRevision(), node.GetPath(),
                new XDiffLauncher(),
                null);
        }

        void IIncomingChangesViewMenuOperations.DiffIncomingChanges()
        {
            IncomingChangeInfo node = mIncomingChangesTree.GetSelectedNode();

            if (node == null)
                return;

            // Compares the node's base revision with its incoming revision, using the same path on
            // both sides.
            DiffOperation.DiffRevisions(
                mWkInfo, node.GetMount().RepSpec,
                node.GetBaseRevision(), node.GetRevision(),
                node.GetPath(), node.GetPath(),
                true,
                new XDiffLauncher(),
                null);
        }

        void IIncomingChangesViewMenuOperations.CopyFilePath(bool relativePath)
        {
            // Builds the list from every selected node. When relativePath is true, paths are made
            // relative to the workspace client path.
            string filePathList = GetFilePathList.FromIncomingChangeInfos(
                mIncomingChangesTree.GetSelectedNodes(), relativePath, mWkInfo.ClientPath);

            // The window may have no clipboard, in which case nothing is copied. The async set is
            // not awaited.
            mWindow.Clipboard?.SetTextAsync(filePathList);
        }

        void IIncomingChangesView.DisableProcessMergesButton()
        {
            mProcessMergesButton.IsEnabled = false;
        }

        void IIncomingChangesView.ShowCancelButton()
        {
            // Enabled and visible always change together, so a hidden cancel button can never be
            // clicked.
            mCancelMergesButton.IsEnabled = true;
            mCancelMergesButton.IsVisible = true;
        }

        void IIncomingChangesView.HideCancelButton()
        {
            mCancelMergesButton.IsEnabled = false;
            mCancelMergesButton.IsVisible = false;
        }

        /// <summary>
        /// The isChecked argument is ignored. The activator decides the new check state from the
        /// node itself.
        /// </summary>
        void IncomingChangesTreeView_CheckedNodeChanged(IPlasticTreeNode node, bool isChecked)
        {
            mSelectionActivator.OnSelectionActivated(node);
        }

        void IncomingChangesTreeView_ContextRequested(object sender, ContextRequestedEventArgs e)
        {
            // Delegates to the shared data grid handler, which opens this view's menu for the tree
            // that raised the event.
            ProcessDataGridEvent.ContextRequested(
                mIncomingChangesTree.Tree,
                mIncomingChangesViewMenu,
                (Control)sender,
                e);
        }

        void IncomingChangesTreeView_KeyDown(object sender, KeyEventArgs keyEvent)
        {
            // Marking the event as handled stops the tree from also treating the space key as its
            // own input. All other keys pass through untouched.
            if (KeyboardEvents.IsSpacebarPressed(keyEvent))
            {
                keyEvent.Handled = true;
                ToggleSelectedIncomingChanges();
                return;
            }
        }

        void ProcessMergesButton_Click(object sender, EventArgs e)
        {
            // The process-merges button acts on the checked changes, not the selection. With none
            // checked the click is ignored.
            List<IncomingChangeInfo> changes = mIncomingChangesViewLogic.GetCheckedChanges();

            if (changes.Count == 0)
                return;

            mIncomingChangesViewLogic.ProcessMergesForItems(
                changes, mToolLauncher, null, null, () => ShowWindowNotification
                    .ForWorkspaceUpdateCompleted(mWindowNotificationControl));
        }

        void CancelMergesButton_Click(object sender, EventArgs e)
        {
            // Disables the button right away, so a second click cannot issue another cancel while
            // the logic is stopping.
            mIncomingChangesViewLogic.Cancel();
            mCancelMergesButton.IsEnabled = false;
        }

        void CheckClearAll_Click(object sender, EventArgs args)
        {
            // The activator reads the three-state check-all box and applies it across the tree's
            // nodes.
            mSelectionActivator.OnCheckUncheckAllStateChanged();
        }

        void RefreshButton_Click(object sender, EventArgs e)
        {
            mIncomingChangesViewLogic.Refresh();
        }

        /// <summary>
        /// Showing and hiding also switches the row's minimum height between 200 and 0, so a hidden
        /// errors row takes no space.
        /// </summary>
        void ShowErrorsPanel()
        {
            mErrorsSplitter.IsVisible = true;
            mErrorsPanel.IsVisible = true;
            mErrorsRow.MinHeight = BOTTOM_ROW_MIN_HEIGHT;
        }

        void HideErrorsPanel()
        {
            mErrorsPanel.ClearErrorTextBox();

            mErrorsSplitter.IsVisible = false;
            mErrorsPanel.IsVisible = false;
            mErrorsRow.MinHeight = 0;
        }

        void ToggleSelectedIncomingChanges()
        {
            // Only the first node of the selection is toggled, even when several rows are
            // selected.
            if (!mIncomingChangesTree.HasSelectedRows())
                return;

            mSelectionActivator.OnSelectionActivated(
                mIncomingChangesTree.GetAllSelection()[0]);
        }

        /// <summary>
        /// The items argument is unused. The activator recomputes the check-all state from the tree
        /// itself.
        /// </summary>
        void UpdateCheckUncheckAllState(IEnumerable<IPlasticTreeNode> items)
        {
            mSelectionActivator.UpdateCheckUncheckAllState();
        }

        /// <summary>
        /// The button starts hidden in CreateButtonsArea and becomes visible on the first data
        /// update, taking the text supplied by the logic.
        /// </summary>
        static void UpdateProcessMergesButton(
            Button processMergesButton, string processMergesButtonText)
        {
            processMergesButton.Content = processMergesButtonText;
            processMergesButton.IsVisible = true;
        }

        static void FillIncomingChangesTreeView(
            PlasticTree<IncomingChangeInfo> treeView,
            IncomingChangesTree tree)
        {
            // Times the fill with Environment.TickCount and logs the elapsed milliseconds at debug
            // level.
            int start = Environment.TickCount;

            // Refills the tree from the model. The two null arguments mean no extra selection
            // information is passed.
            treeView.FillItemsAndSelectRows(tree, null, null);

            mLog.DebugFormat(
                "Model built - IncomingChangesTreeView. Time: {0} ms.",
                Environment.TickCount - start);
        }

        static void FillErrorsListView(
            ErrorsPanel errorsPanel,
            List<ErrorMessage> errorMessages)
        {
            // For an empty list the method returns before filling or logging, so the panel keeps
            // its old content until UpdateData hides and clears it.
            int start = Environment.TickCount;

            if (errorMessages.Count == 0)
                return;

            errorsPanel.Fill(errorMessages);

            mLog.DebugFormat(
                "Model built - ErrorsListView. Time: {0} ms.",
                Environment.TickCount - start);
        }

        /// <summary>
        /// Only the files-in-conflict category is recolored. Its color comes from how many of its
        /// conflicts appear in the solved list.
        /// </summary>
        static void UpdateFileConflictsCategoryStyle(
            List<IncomingChangeInfo> solvedFileConflicts,
            IncomingChangeCategory category,
            int categoryIndex,
            PlasticTree<IncomingChangeInfo> mergeViewTree)
        {
            if (!(category.CategoryType == IncomingChangeCategory.Type.FilesInConflict))
                return;

            // Reads column 0 of the given row. A null cell means the row has no realized cell to
            // style.
            Control treeNodeLabel = mergeViewTree.Tree.TryGetCell(0, categoryIndex);

            if (treeNodeLabel == null)
                return;

            TextBlock textBlock = treeNodeLabel.FindDescendantOfType<TextBlock>();

            textBlock.Foreground = PlasticTableCellBuilder.GetTextBlockForeground(
                PlasticTableCell.StyleType.DefaultStyle,
                IncomingChangesTreeDefinition.GetFileConflictsCategoryColorType(
                    solvedFileConflicts, category));
        }

        /// <summary>
        /// Despite the parameter name, categoryIndex is the row index of the conflict row being
        /// restyled.
        /// </summary>
        static void UpdateFileConflictInfoStyle(
            IncomingChangeInfo currentConflict,
            List<IncomingChangeInfo> solvedConflicts,
            IncomingChangeInfo changeInfo,
            int categoryIndex,
            PlasticTree<IncomingChangeInfo> mergeViewTree)
        {
            if (!(changeInfo.CategoryType == IncomingChangeCategory.Type.FilesInConflict))
                return;

            Control treeNodeLabel = mergeViewTree.Tree.TryGetCell(0, categoryIndex);

            if (treeNodeLabel == null)
                return;

            TextBlock textBlock = treeNodeLabel.FindDescendantOfType<TextBlock>();

            // The current conflict gets a different font weight from the other conflicts, as
            // decided by GetFileConflictInfoStyleType.
            textBlock.FontWeight = PlasticTableCellBuilder.GetTextBlockFontWeight(
                IncomingChangesTreeDefinition.GetFileConflictInfoStyleType(
                    changeInfo, currentConflict));

            Image iconImage = treeNodeLabel.FindDescendantOfType<Image>();
            // The icon shows solved or unsolved state, by looking the change up in solvedConflicts
            // with the list's Contains equality.
            iconImage.Source = IncomingChangesTreeDefinition.GetIconForConflict(
                changeInfo.GetPath(),
                false,
                changeInfo.IsXLink(),
                solvedConflicts.Contains(changeInfo));
        }

        /// <summary>
        /// Leaves the panel as it is when panelToAdd is already shown, so content never appears
        /// twice.
        /// </summary>
        void ReplaceContent(Control panelToAdd, Control panelToRemove)
        {
            if (mContentPanel.Children.Contains(panelToAdd))
                return;

            mContentPanel.Children.Remove(panelToRemove);
            mContentPanel.Children.Add(panelToAdd);
        }

        /// <summary>
        /// Order matters here. BuildItemColumnHeaderPanel creates mCheckAllCheckbox while building
        /// the tree columns, before SelectionActivator needs it. CreateHeaderPanel creates the
        /// refresh and process buttons before ProgressControlsForViews lists them.
        /// </summary>
        void BuildComponents()
        {
            RowDefinition claimedChangesRow = new RowDefinition();
            RowDefinition incomingChangesRow = new RowDefinition();
            RowDefinition messageRow = new RowDefinition();
            mErrorsRow = new RowDefinition();
            RowDefinition errorMessageRow = new RowDefinition();

            claimedChangesRow.Height = GridLength.Auto;
            // The tree row keeps its default star height, so it takes the remaining space, but
            // never less than 200.
            incomingChangesRow.MinHeight = TABLE_ROW_MIN_HEIGHT;
            messageRow.Height = GridLength.Auto;
            mErrorsRow.Height = GridLength.Auto;
            errorMessageRow.Height = GridLength.Auto;

            RowDefinitions.Add(claimedChangesRow);
            RowDefinitions.Add(incomingChangesRow);
            RowDefinitions.Add(messageRow);
            RowDefinitions.Add(mErrorsRow);
            RowDefinitions.Add(errorMessageRow);

            // The tree gets column, cell, search, expand, selection and comparison functions from
            // IncomingChangesTreeDefinition. Checkbox changes go to
            // IncomingChangesTreeView_CheckedNodeChanged and check-all updates go to
            // UpdateCheckUncheckAllState.
            mIncomingChangesTree = new PlasticTree<IncomingChangeInfo>(
                IncomingChangesTreeDefinition.BuildColumns(
                BuildItemColumnHeaderPanel()),
                IncomingChangesTreeDefinition.BuildCellRenderFunction(
                        IncomingChangesTreeView_CheckedNodeChanged),
                IncomingChangesTreeDefinition.BuildSearchValueFunction(),
                IncomingChangesTreeDefinition.BuildExpandFunction(),
                IncomingChangesTreeDefinition.BuildDefaultSelectionFunction(),
                null,
                new IncomingChangesTreeDefinition.EqualityComparer(),
                IncomingChangesTreeDefinition.BuildColumnComparers(),
                SelectionType.KeepFirstRow,
                PlasticLocalization.GetString(PlasticLocalization.Name.Items),
                true,
                "IncomingChangesTree",
                new Thickness(1d),
                UpdateCheckUncheckAllState);

            mEventExceptionsCatcher.AddHandler(
                mIncomingChangesTree.Tree, Control.ContextRequestedEvent, IncomingChangesTreeView_ContextRequested);
            mEventExceptionsCatcher.SetKeyDownEvent(
                mIncomingChangesTree.Tree, IncomingChangesTreeView_KeyDown);

            mSelectionActivator = new SelectionActivator(
                mIncomingChangesTree.Tree,
                mCheckAllCheckbox,
                BuildGetNodeNameFunction.ForIncomingChangeInfo());

            // The content panel switches between the tree and the empty-state panel. The overlay
            // progress control wraps it and is what sits in grid row 1.
            mContentPanel = new Panel();
            mContentPanel.Children.Add(mIncomingChangesTree.Tree);
            mOverlayProgressControl = new OverlayProgressControl(mContentPanel);

            mErrorsSplitter = CreateHorizontalSplitter();
            mErrorsSplitter.BorderThickness = new Thickness(
                0, 0, 0, 1);

            Panel summaryAreaPanel = CreateHeaderPanel();

            mErrorsPanel = ErrorsPanel.BuildForIncomingChangesView();

            mErrorMessageLabel = CreateTextBlock();
            mErrorMessageLabel.Margin = DefaultTop;
            mErrorMessageLabel.IsVisible = false;

            // Row 2 holds the errors splitter and row 3 holds the errors panel. Both stay hidden
            // while there are no errors.
            SetRow(summaryAreaPanel, 0);
            SetRow(mOverlayProgressControl, 1);
            SetRow(mErrorsSplitter, 2);
            SetRow(mErrorsPanel, 3);
            SetRow(mErrorMessageLabel, 4);

            Children.Add(summaryAreaPanel);
            Children.Add(mOverlayProgressControl);
            Children.Add(mErrorsSplitter);
            Children.Add(mErrorsPanel);
            Children.Add(mErrorMessageLabel);

            // Gives the progress controls the status bar, the overlay and the controls listed
            // here, which are the ones they act on while an operation is in progress.
            mProgressControls = new ProgressControlsForViews(
                mNotifyStatusBar,
                mOverlayProgressControl,
                new Control[]
                {
                    mRefreshButton,
                    mProcessMergesButton,
                    mIncomingChangesTree.Tree,
                    mErrorsPanel
                });
        }

        StackPanel BuildItemColumnHeaderPanel()
        {
            StackPanel itemColumnHeaderPanel = new StackPanel();
            itemColumnHeaderPanel.Orientation = Orientation.Horizontal;

            // Created here because this header panel is built as part of the tree's columns. The
            // field must exist before BuildComponents constructs the SelectionActivator.
            mCheckAllCheckbox = CreateThreeStateCheckBox(string.Empty);
            mEventExceptionsCatcher.SetClickEvent(
                mCheckAllCheckbox, CheckClearAll_Click);

            TextBlock label = CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.Items));
            label.VerticalAlignment = VerticalAlignment.Center;

            itemColumnHeaderPanel.Children.Add(mCheckAllCheckbox);
            itemColumnHeaderPanel.Children.Add(label);

            return itemColumnHeaderPanel;
        }

        Panel CreateHeaderPanel()
        {
            StackPanel headerPanel = new StackPanel();
            headerPanel.Orientation = Orientation.Vertical;

            headerPanel.Children.Add(CreateButtonsArea());
            headerPanel.Children.Add(CreateFilesSummaryArea());
            return headerPanel;
        }

        Panel CreateButtonsArea()
        {
            DockPanel buttonsPanel = new DockPanel();
            buttonsPanel.Margin = new Thickness(0, 5, 0, 0);

            // The button's text joins the localized refresh label with the display form of the
            // refresh shortcut in parentheses.
            mRefreshButton = CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.IcoRefreshAlt),
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.RefreshButton) +
                    " (" + GetPlasticShortcut.ForRefresh().ToDisplayString() + ")",
                18);

            mRefreshButton.Margin = new Thickness(0, 0, 5, 0);

            mEventExceptionsCatcher.SetClickEvent(mRefreshButton, RefreshButton_Click);

            mProcessMergesButton = CreateButton(string.Empty);

            mProcessMergesButton.Margin = new Thickness(0, 0, 5, 0);

            mEventExceptionsCatcher.SetClickEvent(
                mProcessMergesButton, ProcessMergesButton_Click);

            // Hidden until UpdateData supplies the process-merges text.
            mProcessMergesButton.IsVisible = false;

            mCancelMergesButton = CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mCancelMergesButton.Margin = new Thickness(0, 0, 5, 0);

            mEventExceptionsCatcher.SetClickEvent(
                mCancelMergesButton, CancelMergesButton_Click);

            // The cancel button starts disabled and hidden. ShowCancelButton and HideCancelButton
            // switch both flags together.
            mCancelMergesButton.IsEnabled = false;
            mCancelMergesButton.IsVisible = false;

            buttonsPanel.AddChildren(
                null, new Control[]
                {
                    mRefreshButton,
                    mProcessMergesButton,
                    mCancelMergesButton
                }, (Control[])null);
            return buttonsPanel;
        }

        Panel CreateFilesSummaryArea()
        {
            StackPanel summaryAreaPanel = new StackPanel();
            summaryAreaPanel.Orientation = Orientation.Horizontal;
            summaryAreaPanel.Spacing = 5;
            summaryAreaPanel.Margin = new Thickness(0, 10);

            // Both conflict labels are bold. The first one's foreground is set to red or grey by
            // UpdatePendingConflictsLabel.
            mPendingConflictsOfTotalLabel = CreateTextBlock();
            mPendingConflictsOfTotalLabel.VerticalAlignment = VerticalAlignment.Center;
            mPendingConflictsOfTotalLabel.FontWeight = FontWeight.Bold;
            mPendingConflictsOfTotalLabel.Margin = new Thickness(5, 0, 0, 0);

            mPendingConflictsLabel = CreateTextBlock();
            mPendingConflictsLabel.VerticalAlignment = VerticalAlignment.Center;
            mPendingConflictsLabel.FontWeight = FontWeight.Bold;
            mPendingConflictsLabel.Margin = new Thickness(5, 0, 0, 0);

            mChangesToApplySummaryLabel = CreateTextBlock();
            mChangesToApplySummaryLabel.VerticalAlignment = VerticalAlignment.Center;
            mChangesToApplySummaryLabel.Margin = new Thickness(5, 0, 0, 0);

            // Starts hidden. ShowMessage reveals it only for messages that are not errors.
            mMessageLabel = CreateTextBlock();
            mMessageLabel.VerticalAlignment = VerticalAlignment.Center;
            mMessageLabel.Margin = new Thickness(5, 0, 0, 0);
            mMessageLabel.IsVisible = false;

            summaryAreaPanel.Children.Add(mPendingConflictsOfTotalLabel);
            summaryAreaPanel.Children.Add(mPendingConflictsLabel);
            summaryAreaPanel.Children.Add(mChangesToApplySummaryLabel);
            summaryAreaPanel.Children.Add(mMessageLabel);
            return summaryAreaPanel;
        }

        /// <summary>
        /// Wraps the empty-state panel in a 1-pixel border, matching the Thickness(1d) border given
        /// to the tree.
        /// </summary>
        static Control CreateEmptyStatePanel()
        {
            EmptyStatePanel emptyStatePanel = new EmptyStatePanel(
                PlasticImages.GetImage(PlasticImages.Name.IncomingChanges));

            emptyStatePanel.SetExplanationText(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.EmptyStateIncomingChangesDesc));

            return CreateBorder(emptyStatePanel, new Thickness(1));
        }

        Button mRefreshButton;
        Button mProcessMergesButton;
        Button mCancelMergesButton;
        TextBlock mPendingConflictsOfTotalLabel;
        TextBlock mPendingConflictsLabel;
        TextBlock mChangesToApplySummaryLabel;
        PlasticTree<IncomingChangeInfo> mIncomingChangesTree;
        TextBlock mMessageLabel;
        GridSplitter mErrorsSplitter;
        ErrorsPanel mErrorsPanel;
        IProgressControls mProgressControls;
        OverlayProgressControl mOverlayProgressControl;
        SelectionActivator mSelectionActivator;
        Panel mContentPanel;
        CheckBox mCheckAllCheckbox;
        RowDefinition mErrorsRow;
        TextBlock mErrorMessageLabel;
        /// <summary>
        /// Built lazily by ShowEmptyStatePanel and never cleared afterwards.
        /// </summary>
        Control mEmptyStatePanel;

        readonly IncomingChangesViewMenu mIncomingChangesViewMenu;
        readonly WindowNotificationControl mWindowNotificationControl;
        readonly NotifyStatusBar mNotifyStatusBar;
        /// <summary>
        /// Every handler is set and removed through this one catcher, so Dispose can detach exactly
        /// what BuildComponents attached.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly IncomingChangesViewLogic mIncomingChangesViewLogic;
        readonly IncomingChangesUpdater mIncomingChangesUpdater;
        readonly WorkspaceInfo mWkInfo;
        readonly Window mWindow;
        readonly ViewHost mViewHost;
        readonly IToolLauncher mToolLauncher;

        /// <summary>
        /// Both minimum heights are 200. The bottom one applies only while the errors panel is
        /// shown.
        /// </summary>
        const int TABLE_ROW_MIN_HEIGHT = 200;
        const int BOTTOM_ROW_MIN_HEIGHT = 200;

        /// <summary>
        /// Shared by all instances and used only for the debug timing logs of the fill methods.
        /// </summary>
        static readonly ILog mLog = LogManager.GetLogger("IncomingChangesView");
    }
}
