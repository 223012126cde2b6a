/*
 * Hosts a diff tree inside a Border. When the selected object is a branch, it can also show that
 * tree beside a changeset-by-changeset review list, laid out in a three-column grid. The
 * constructor stores its collaborators and builds one DiffTreeView, passing itself as that tree's
 * two selection listeners, so the tree calls back here before and after each selection change.
 * SetSelectedObject picks the mode: it disposes any earlier list, builds a new list and grid only
 * for a BranchInfo, and always leaves the bare tree as Child. The IView show and hide calls then
 * move that single tree between the Border and the grid, saving and restoring the list column's
 * width.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework.Theme;
using AppUiFramework.ControlBuilder;

using PlasticAvalonia.Ui;
using PlasticAvalonia.Diff;
using PlasticAvalonia.Diff.Semantic;
using PlasticAvalonia.WorkspaceWindow.Views.Diff.Type;
using PlasticAvalonia.WorkspaceWindow.Views.Properties.Header;

using Codice.CM.Common;

using static PlasticAvalonia.WorkspaceWindow.Views.Diff.DifferencesLogic;

using PlasticGui;
using PlasticGui.Diff;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.Diff.Type;
using PlasticGui.WorkspaceWindow.Items;

namespace PlasticAvalonia.WorkspaceWindow.Views.Diff
{
    /// <summary>
    /// The listener interfaces are how the owned DiffTreeView reports selection changes, and IView
    /// is how mode switches between plain and changeset-by-changeset display reach this panel.
    /// </summary>
    internal class DiffTreeViewPanel : Border,
        IDelayedSelectionDidChangeListener,
        IBeforeSelectionChangeListener,
        IView
    {
        internal DiffTreeView DiffViewTree { get { return mDiffTreeView; } }
        internal Avalonia.Controls.TreeDataGrid DiffViewTreeDataGrid { get { return mDiffTreeView.DiffTree.Tree; } }

        internal ReviewChangesetByChangesetPanel ReviewChangesetByChangesetPanel { get { return mChangesetByChangesetModePanel; } }
        internal Grid ChangesetByChangesetGrid { get { return mChangesetByChangesetGrid; } }

        internal DiffTreeViewPanel(
            WorkspaceInfo wkInfo,
            OverlappedView overlappedView,
            NotifyStatusBar notifyStatusBar,
            DiffViewer diffViewer,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows,
            IProgressControls progressControls,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            IBeforeShowDiffs beforeShowDiffs,
            IShowDiffs showDiffs,
            PropertiesHeaderTitlePanel.ILaunchDiffs launchDiffs,
            Window parent)
        {
            // These readonly fields are set before BuildComponents runs, because
            // CreateChangesetListPanel reads mLaunchDiffs and mWorkspaceWindow whenever a branch
            // is selected later.
            mDiffViewer = diffViewer;
            mLaunchDiffs = launchDiffs;
            mWorkspaceWindow = workspaceWindow;

            BuildComponents(
                wkInfo, overlappedView,
                notifyStatusBar, refreshView,
                registerDiffWindows,
                progressControls,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceWindow,
                beforeShowDiffs,
                showDiffs,
                parent);
        }

        /// <summary>
        /// The getter is invoked on every delayed selection change rather than read once, and if it
        /// was never set, null is passed on to DiffWindowOperations.
        /// </summary>
        internal void SetAnalyzeRefactorsGetter(Func<AnalyzeRefactors> getAnalyzeRefactors)
        {
            mGetAnalyzeRefactors = getAnalyzeRefactors;
        }

        internal void SetSelectedObject(RepositorySpec repSpec, RepObjectInfo repObj)
        {
            mRepSpec = repSpec;
            mRepObj = repObj;

            // The previous list panel is disposed before any new one is created, so switching from
            // one branch to another never leaves two panels alive.
            RemoveChangesetListPanel();
            if (mRepObj is BranchInfo branchInfo)
                CreateChangesetListPanel(mRepSpec, branchInfo);

            // An Avalonia control can have only one visual parent, so the tree must leave the grid
            // before it can become the Border's Child again; the panel therefore always starts in
            // plain mode after a new selection.
            mChangesetByChangesetGrid?.Children.Remove(mDiffTreeView);
            Child = mDiffTreeView;
        }

        internal void Dispose()
        {
            RemoveChangesetListPanel();
            mDiffTreeView.Dispose();
        }

        void IDelayedSelectionDidChangeListener.OnDelayedSelectionDidChange()
        {
            // With no embedded diff viewer there is nothing to update, so selection changes in the
            // tree have no further effect here.
            if (mDiffViewer == null)
                return;

            DiffWindowOperations.OnDelayedSelectionDidChange(
                mDiffTreeView,
                mDiffViewer,
                mGetAnalyzeRefactors?.Invoke());
        }

        void IBeforeSelectionChangeListener.OnBeforeSelectionChange(out bool cancel)
        {
            // Selection proceeds unless the unsaved-changes handler sets cancel, which keeps the
            // tree on the current diff.
            cancel = false;

            if (mDiffViewer == null)
                return;

            DiffUnsavedChangesHandler.HandleUnsavedChanges(mDiffViewer, out cancel);
        }

        internal void SelectDiffViewEntryDescriptor(
            DiffViewEntryDescriptor descriptor,
            out ClientDiffInfo selectedDiff)
        {
            try
            {
                // Selection events are turned off so that this programmatic selection does not run
                // the listener callbacks, and the finally block turns them back on even after the
                // early return or an exception.
                mDiffTreeView.DisableSelectionEvent();

                // selectedDiff is null when no node matches or the node is not a ClientDiffInfo,
                // and in that case the selection is not marked as viewed.
                selectedDiff = SelectEntry(descriptor) as ClientDiffInfo;
                if (selectedDiff == null)
                    return;

                mDiffTreeView.MarkDiffSelectionAsViewed();
            }
            finally
            {
                mDiffTreeView.EnableSelectionEvent();
            }
        }

        void IView.ShowChangesetByChangesetPanelIfNeeded()
        {
            ShowChangesetByChangesetPanelIfNeeded();
        }

        void IView.HideChangesetByChangesetPanelIfNeeded()
        {
            HideChangesetByChangesetPanelIfNeeded();
        }

        /// <summary>
        /// The tree itself is the only diff display this panel owns, so there is nothing to restore
        /// here.
        /// </summary>
        void IView.RestoreEmbeddedDiffViewerOnExitingChangesetByChangesetMode()
        {
        }

        void ShowChangesetByChangesetPanelIfNeeded()
        {
            if (!IsChangesetByChangesetDiff())
                return;

            // Clearing Child first detaches the tree from the Border so that it can be added to
            // the grid, where it sits in column 2 as set by CreateChangesetListPanel.
            Child = null;
            mChangesetByChangesetGrid.Children.Add(mDiffTreeView);
            Child = mChangesetByChangesetGrid;

            mChangesetByChangesetModePanel.CleanPreviousSelection();

            if (!IsChangesetByChangesetDiff())
                return;

            mChangesetByChangesetModePanel.Refresh();
            // A width saved by Hide comes back here; for example, a list column dragged to 300
            // pixels, hidden and then shown returns at 300 pixels, while with nothing saved it is
            // 1*, an even split with the tree column.
            mChangesetByChangesetGrid.ColumnDefinitions[0].Width = mSavedChangesetListPanelSize.HasValue
                ? mSavedChangesetListPanelSize.Value
                : new GridLength(1, GridUnitType.Star);
        }

        void HideChangesetByChangesetPanelIfNeeded()
        {
            // The null-conditional covers the case where no branch was ever selected, so no grid
            // exists yet.
            mChangesetByChangesetGrid?.Children.Remove(mDiffTreeView);
            Child = mDiffTreeView;

            if (!IsChangesetByChangesetDiff())
                return;

            // The current width, possibly changed by the splitter, is saved before the column
            // collapses to Auto, so the next Show can put it back.
            mSavedChangesetListPanelSize = mChangesetByChangesetGrid.ColumnDefinitions[0].Width;

            mChangesetByChangesetGrid.ColumnDefinitions[0].Width = GridLength.Auto;
        }

        /// <summary>
        /// After this, IsChangesetByChangesetDiff is false, and the saved width is dropped, so the
        /// next branch's list starts at the default 1* width; the old grid object is kept until
        /// CreateChangesetListPanel replaces it.
        /// </summary>
        void RemoveChangesetListPanel()
        {
            if (mChangesetByChangesetModePanel == null)
                return;

            mChangesetByChangesetModePanel.Dispose();
            mChangesetByChangesetModePanel = null;

            mDiffTreeViewPanelSplitter = null;
            mSavedChangesetListPanelSize = null;
        }

        /// <summary>
        /// Changeset-by-changeset mode is defined only by whether a list panel currently exists.
        /// </summary>
        bool IsChangesetByChangesetDiff()
        {
            return mChangesetByChangesetModePanel != null;
        }

        IPlasticTreeNode SelectEntry(DiffViewEntryDescriptor descriptor)
        {
            IPlasticTreeNode result = DiffTreeSelection.SelectEntry(mDiffTreeView.DiffTree.Tree, descriptor);
            if (result != null)
                return result;

            return DiffTreeSelection.SelectEntry(mDiffTreeView.DiffTree.Tree, descriptor);
        }

        void BuildComponents(
            WorkspaceInfo wkInfo,
            OverlappedView overlappedView,
            NotifyStatusBar notifyStatusBar,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows,
            IProgressControls progressControls,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            IBeforeShowDiffs beforeShowDiffs,
            IShowDiffs showDiffs,
            Window parent)
        {
            mBeforeShowDiffs = beforeShowDiffs;
            mShowDiffs = showDiffs;
            mProgressControls = progressControls;

            // This panel is passed twice, once as the delayed-selection listener and once as the
            // before-selection listener, which links the tree's selection flow to the diff viewer.
            mDiffTreeView = new DiffTreeView(
                wkInfo,
                overlappedView,
                parent,
                notifyStatusBar,
                this,
                this,
                progressControls,
                refreshView,
                registerDiffWindows,
                pendingChangesUpdater,
                incomingChangesUpdater,
                shelvedChangesUpdater,
                workspaceWindow,
                null,
                false);

            Child = mDiffTreeView;
        }

        void CreateChangesetListPanel(
            RepositorySpec repSpec, BranchInfo branchInfo)
        {
            // The panel reuses the collaborators stored by the constructor and BuildComponents, so
            // those must already be set; a new GetDifferences is created for each branch.
            mChangesetByChangesetModePanel = new ReviewChangesetByChangesetPanel(
                repSpec,
                branchInfo,
                mProgressControls,
                mBeforeShowDiffs,
                mShowDiffs,
                new GetDifferences(),
                mLaunchDiffs,
                mWorkspaceWindow);

            // A one-pixel top border in the theme's border brush separates the list, and clipping
            // keeps its content inside its column.
            mChangesetByChangesetModePanel.BorderThickness = new Thickness(0, 1, 0, 0);
            mChangesetByChangesetModePanel.BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.Border);
            mChangesetByChangesetModePanel.ClipToBounds = true;

            // Clearing the old grid releases every child it still held, including the tree if it
            // was shown there, so the tree can be parented elsewhere.
            mChangesetByChangesetGrid?.Children.Clear();
            mChangesetByChangesetGrid = new Grid();

            ColumnDefinition changesetListPanelColumn =
                new ColumnDefinition(1, GridUnitType.Star);
            ColumnDefinition diffTreeViewPanelSplitterColumn =
                new ColumnDefinition(1, GridUnitType.Auto);
            // Star, Auto and Star give the list and the tree equal shares of the width, with the
            // splitter taking only its own size between them.
            ColumnDefinition diffTreeViewColumn =
                new ColumnDefinition(1, GridUnitType.Star);

            mChangesetByChangesetGrid.ColumnDefinitions.Add(changesetListPanelColumn);
            mChangesetByChangesetGrid.ColumnDefinitions.Add(diffTreeViewPanelSplitterColumn);
            mChangesetByChangesetGrid.ColumnDefinitions.Add(diffTreeViewColumn);

            mDiffTreeViewPanelSplitter = ControlBuilder.Splitters.CreateVerticalSplitter();

            Grid.SetColumn(mChangesetByChangesetModePanel, 0);
            Grid.SetColumn(mDiffTreeViewPanelSplitter, 1);
            // The tree's column is set here but the tree is not added;
            // ShowChangesetByChangesetPanelIfNeeded adds it when the mode is entered.
            Grid.SetColumn(mDiffTreeView, 2);

            mChangesetByChangesetGrid.Children.Add(mChangesetByChangesetModePanel);
            mChangesetByChangesetGrid.Children.Add(mDiffTreeViewPanelSplitter);
        }

        RepositorySpec mRepSpec;
        RepObjectInfo mRepObj;

        Grid mChangesetByChangesetGrid;
        ReviewChangesetByChangesetPanel mChangesetByChangesetModePanel;
        GridSplitter mDiffTreeViewPanelSplitter;

        DiffTreeView mDiffTreeView;
        Func<AnalyzeRefactors> mGetAnalyzeRefactors;
        /// <summary>
        /// Null means no width has been saved, and Show then falls back to 1*.
        /// </summary>
        GridLength? mSavedChangesetListPanelSize;

        IBeforeShowDiffs mBeforeShowDiffs;
        IShowDiffs mShowDiffs;
        IProgressControls mProgressControls;
        readonly DiffViewer mDiffViewer;
        readonly PropertiesHeaderTitlePanel.ILaunchDiffs mLaunchDiffs;
        readonly IWorkspaceWindow mWorkspaceWindow;
    }
}
