/*
 * Embeds a diff view for a selected branch or changeset, and for branches adds an optional
 * changeset-by-changeset mode. UpdateSelectedObject records the selection and Refresh acts on it
 * later. Both route through CalculateDiffs, which passes the work to DifferencesLogic. For the
 * main branch the calculation waits behind CalculateDiffsMessagePanel until the user clicks its
 * button. DifferencesLogic calls back through the IView methods to show or hide the changeset list
 * rows. Picking a changeset there loads its metadata and its diffs through ExploreChangesets.
 * mbDiffsCalculatedForCurrentSelection stops repeated calculations for one selection until it is
 * reset.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.Utils;
using PlasticAvalonia.Diff;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.Diff.Type;
using PlasticAvalonia.WorkspaceWindow.Views.Properties;
using PlasticAvalonia.WorkspaceWindow.Views.Properties.Header;
using PlasticGui;
using PlasticGui.Diff;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.Diff.Type;

namespace PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo
{
    internal class DiffPanel : Panel,
        IShowDiffs,
        IBeforeShowDiffs,
        IDelayedSelectionDidChangeListener,
        IBeforeSelectionChangeListener,
        DifferencesLogic.IView,
        ExploreChangesetsPanel.IChangesetByChangesetPanel
    {
        internal DifferencesLogic DifferencesLogic { get { return mDifferencesLogic; } }
        internal DiffTreeView DiffTreeView { get { return mDiffTreeView; } }
        internal DiffToolbarArea DiffToolbarArea { get { return mDiffToolbarArea; } }
        internal ExploreChangesetsPanel ChangesetsPanel { get { return mChangesetsPanel; } }

        /// <summary>
        /// Builds the controls first and creates ExploreChangesets and DifferencesLogic only
        /// afterwards, because both use controls that BuildComponents returns. The repSpec argument
        /// only reaches the child controls. mRepSpec stays null until UpdateSelectedObject runs.
        /// </summary>
        internal DiffPanel(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            DiffViewer diffViewer,
            OverlappedView overlappedView,
            NotifyStatusBar notifyStatusBar,
            Window window,
            DiffModeSelector.IDiffModeListener diffModeListener,
            DiffModeSelector diffModeSelector,
            ICalculateMainBranchDiffsListener calculateMainBranchDiffsListener,
            IWorkspaceWindow workspaceWindow,
            PropertiesHeaderTitlePanel.ILaunchDiffs launchDiffs,
            IDiffViewerContainer diffViewerContainer,
            string embeddedDiffFeatureEventName)
        {
            mDiffViewer = diffViewer;
            mDiffModeSelector = diffModeSelector;
            mCalculateMainBranchDiffsListener = calculateMainBranchDiffsListener;
            mDiffViewerContainer = diffViewerContainer;
            mEmbeddedDiffFeatureEventName = embeddedDiffFeatureEventName;
            mShowDiffsDataCalculator = ShowChangesetDiffsDataCalculator.BuildForUnix(
                new PlasticGui.Diff.GetDifferences());

            BuildComponents(wkInfo, repSpec, overlappedView, notifyStatusBar, window,
                diffModeListener, workspaceWindow, launchDiffs, diffViewerContainer,
                out mContentGrid,
                out mProgressControls,
                out mCalculateDiffsMessagePanel,
                out mChangesetsPanel,
                out mChangesetByChangesetSplitter,
                out mChangesetPropertiesPanel,
                out mDiffTreeViewPanelSeparator,
                out mDiffToolbarArea,
                out mDiffTreeView);

            mExploreChangesets = new ExploreChangesets(this, mChangesetsPanel);

            mDifferencesLogic = DifferencesLogic.BuildForDiff(
                wkInfo, this,
                null,
                mProgressControls,
                "pending to integrate diff",
                0,
                mDiffTreeView,
                diffViewer,
                diffModeSelector,
                mDiffToolbarArea.SkipMergeTrackingButton,
                mDiffToolbarArea.PendingToIntegrateButton,
                mDiffToolbarArea.FindInFilesButton,
                mDiffToolbarArea.FilterEntry,
                null,
                notifyStatusBar);
        }

        /// <summary>
        /// DifferencesLogic is disposed before the controls it drives. Cancelling mCancelToken
        /// stops any changeset diff loading that is still running.
        /// </summary>
        internal void Dispose()
        {
            mDifferencesLogic.Dispose();

            mDiffToolbarArea.Dispose();
            mDiffTreeView.Dispose();
            mCancelToken.Cancel();
            mCalculateDiffsMessagePanel.Dispose();
            mChangesetsPanel.Dispose();
            mChangesetPropertiesPanel.Dispose();

            mDiffModeSelector.Dispose();
        }

        /// <summary>
        /// Forgets the selection and hides the panel, so a later Refresh does nothing until a new
        /// object is selected.
        /// </summary>
        internal void Clear()
        {
            mSelectedObjectInfo = null;
            mbDiffsCalculatedForCurrentSelection = false;
            mCalculateDiffsMessagePanel.IsVisible = false;
            IsVisible = false;
        }

        /// <summary>
        /// Runs in this order. The main-branch message comes first, then the already-calculated
        /// guard, then the calculation. For example, when a changeset was selected while the panel
        /// was hidden, the flag is still false, so this call calculates its diffs.
        /// </summary>
        internal void Refresh()
        {
            if (mSelectedObjectInfo != null
                && ShouldDeferDiffCalculation(mSelectedObjectInfo))
            {
                mCalculateDiffsMessagePanel.IsVisible = true;
                return;
            }

            mCalculateDiffsMessagePanel.IsVisible = false;

            if (mbDiffsCalculatedForCurrentSelection)
                return;

            if (mRepSpec != null && mSelectedObjectInfo != null
                && ShouldShowDiffPanel(mSelectedObjectInfo))
            {
                CalculateDiffs(mRepSpec, mSelectedObjectInfo);
            }
        }

        /// <summary>
        /// Clears the calculated flag on every call, even when the same object is selected again.
        /// Only branches and changesets keep the panel shown; any other object hides it and the
        /// diff mode selector.
        /// </summary>
        internal void UpdateSelectedObject(
            RepositorySpec repSpec,
            RepObjectInfo selectedObjectInfo)
        {
            mRepSpec = repSpec;
            mSelectedObjectInfo = selectedObjectInfo;
            mbDiffsCalculatedForCurrentSelection = false;

            mChangesetPropertiesPanel.UpdateRepositorySpec(repSpec);

            mCalculateDiffsMessagePanel.IsVisible = false;

            if (!ShouldShowDiffPanel(selectedObjectInfo))
            {
                IsVisible = false;
                mDiffModeSelector.IsVisible = false;
                return;
            }

            // The branch is passed to ExploreChangesets before the visibility check, so changeset
            // mode has it even while the panel is hidden.
            if (mSelectedObjectInfo is BranchInfo branchInfo
                && mRepSpec != null)
                mExploreChangesets.SetBranchInfo(branchInfo, repSpec);

            // While hidden, only the selection is recorded, and Refresh does the calculation
            // later.
            if (!IsVisible)
                return;

            if (ShouldDeferDiffCalculation(selectedObjectInfo))
            {
                mCalculateDiffsMessagePanel.IsVisible = true;
                return;
            }

            CalculateDiffs(repSpec, selectedObjectInfo);
        }

        /// <summary>
        /// Selection events are switched off so that selecting the entry in code does not notify
        /// the selection listeners. The finally block switches them back on after an early return
        /// or an exception too. selectedDiff is null when the node found is not a ClientDiffInfo,
        /// and then nothing is marked as viewed.
        /// </summary>
        internal void SelectDiffViewEntryDescriptor(
            DiffViewEntryDescriptor descriptor,
            out ClientDiffInfo selectedDiff)
        {
            try
            {
                mDiffTreeView.DisableSelectionEvent();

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

        void IShowDiffs.ShowWaitingAnimation()
        {
            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.ShowingDiffsProgress));
        }

        void IShowDiffs.HideWaitingAnimation()
        {
            mProgressControls.HideProgress();
        }

        /// <summary>
        /// Only the diff list is passed on, to DifferencesLogic, which shows it for the changeset
        /// picked in the list.
        /// </summary>
        void IShowDiffs.For(
            ShowDiffsData showDiffsData,
            DiffViewEntryDescriptor selectedItem,
            bool selectItem,
            System.Action afterUpdateDiffs)
        {
            mDifferencesLogic.ShowSelectedChangesetDiffs(showDiffsData.Diffs);
        }

        /// <summary>
        /// Always false, so unsaved changes never cancel showing diffs through this path.
        /// </summary>
        bool IBeforeShowDiffs.IsCanceledByUnsavedChanges()
        {
            return false;
        }

        /// <summary>
        /// Updates the diff viewer only when a viewer exists and its container reports it as
        /// visible.
        /// </summary>
        void IDelayedSelectionDidChangeListener.OnDelayedSelectionDidChange()
        {
            if (mDiffViewer == null)
                return;

            if (mDiffViewerContainer == null || !mDiffViewerContainer.IsDiffViewerVisible())
                return;

            DiffWindowOperations.OnDelayedSelectionDidChange(
                mDiffTreeView, mDiffViewer, null);
        }

        /// <summary>
        /// Defaults to not cancelling. With a viewer, the unsaved-changes handler decides whether
        /// the selection may change.
        /// </summary>
        void IBeforeSelectionChangeListener.OnBeforeSelectionChange(out bool cancel)
        {
            cancel = false;

            if (mDiffViewer == null)
                return;

            DiffUnsavedChangesHandler.HandleUnsavedChanges(
                mDiffViewer,
                out cancel);
        }

        /// <summary>
        /// Resets the calculated flag so that a later Refresh calculates again. Row 0 gets a
        /// minimum of 75 pixels. It takes the height saved when the list was last hidden, or 200
        /// pixels if no height was saved. The changeset list is then reloaded with no previous
        /// selection.
        /// </summary>
        void DifferencesLogic.IView.ShowChangesetByChangesetPanelIfNeeded()
        {
            mbDiffsCalculatedForCurrentSelection = false;
            ShowChangesetListPanel();

            mContentGrid.RowDefinitions[0].MinHeight = 75;
            mContentGrid.RowDefinitions[0].Height = mSavedChangesetListPanelSize.HasValue
                ? mSavedChangesetListPanelSize.Value
                : new GridLength(200);

            mExploreChangesets.CleanSelectedChangeset();
            mExploreChangesets.LoadChangesets(string.Empty);
            mDiffTreeView.DiffTreeViewMenu.SetDiffMenuItemVisible(true);
        }

        /// <summary>
        /// Records whether the list was visible, for
        /// RestoreEmbeddedDiffViewerOnExitingChangesetByChangesetMode. An absolute row height, such
        /// as 320 pixels after dragging the splitter, is saved for the next show. A height that is
        /// not absolute clears the saved value. Row 0 then becomes Auto, and it collapses because
        /// its children are hidden.
        /// </summary>
        void DifferencesLogic.IView.HideChangesetByChangesetPanelIfNeeded()
        {
            mbExitingChangesetByChangesetMode = mChangesetsPanel.IsVisible;
            HideChangesetListPanel();

            mContentGrid.RowDefinitions[0].MinHeight = 0;
            mSavedChangesetListPanelSize = mContentGrid.RowDefinitions[0].Height.IsAbsolute
                ? mContentGrid.RowDefinitions[0].Height
                : (GridLength?)null;
            mContentGrid.RowDefinitions[0].Height = new GridLength(0, GridUnitType.Auto);

            mDiffTreeView.DiffTreeViewMenu.SetDiffMenuItemVisible(false);
        }

        /// <summary>
        /// Only clears the flag set when the changeset list was hidden while visible.
        /// </summary>
        void DifferencesLogic.IView.RestoreEmbeddedDiffViewerOnExitingChangesetByChangesetMode()
        {
            if (!mbExitingChangesetByChangesetMode)
                return;

            mbExitingChangesetByChangesetMode = false;
        }

        /// <summary>
        /// Does nothing when no changeset is picked. Otherwise it fills the properties panel with
        /// the changeset metadata and loads its diffs, which can be cancelled through the shared
        /// token.
        /// </summary>
        void ExploreChangesetsPanel.IChangesetByChangesetPanel.ShowSelectedChangesetDiffs()
        {
            ChangesetInfo changesetInfo = mChangesetsPanel.GetSelectedChangeset();
            if (changesetInfo == null)
                return;

            CalculateChangesetMetadata.ForDisplay(
                mRepSpec,
                changesetInfo,
                mChangesetPropertiesPanel,
                mProgressControls);

            mExploreChangesets.LoadChangesetDiffs(
                changesetInfo, mShowDiffsDataCalculator, mCancelToken);
        }

        void ExploreChangesetsPanel.IChangesetByChangesetPanel.ShowContentOrEmptyState(
            System.Collections.Generic.IEnumerable<ChangesetInfo> changesets)
        {
            mExploreChangesets.ShowContentOrEmptyState(changesets);
        }

        /// <summary>
        /// The visibility guard ignores clicks once the message has been hidden. After calculating,
        /// the listener is told to update its properties view.
        /// </summary>
        void CalculateDiffsButton_Click()
        {
            if (!mCalculateDiffsMessagePanel.IsVisible)
                return;

            mCalculateDiffsMessagePanel.IsVisible = false;

            if (mRepSpec == null
                || mSelectedObjectInfo == null)
                return;

            CalculateDiffs(mRepSpec, mSelectedObjectInfo);

            mCalculateMainBranchDiffsListener.UpdatePropertiesVisibility();
        }

        /// <summary>
        /// Makes the panel visible and records feature usage when an event name was given. The flag
        /// is set before FillData, so a Refresh during the fill does not start a second
        /// calculation. The changeset list rows are hidden after the fill.
        /// </summary>
        void CalculateDiffs(
            RepositorySpec repSpec,
            RepObjectInfo selectedObject)
        {
            IsVisible = true;

            if (!string.IsNullOrEmpty(mEmbeddedDiffFeatureEventName))
            {
                TrackFeatureUseEvent.For(repSpec, mEmbeddedDiffFeatureEventName);
            }

            mbDiffsCalculatedForCurrentSelection = true;

            mDifferencesLogic.FillData(
                repSpec, selectedObject, null, new PlasticGui.Diff.GetDifferences());

            HideChangesetListPanel();
        }

        IPlasticTreeNode SelectEntry(DiffViewEntryDescriptor descriptor)
        {
            IPlasticTreeNode node = DiffTreeSelection.SelectEntry(
                mDiffTreeView.DiffTree.Tree, descriptor);

            if (node != null)
                return node;

            return DiffTreeSelection.SelectEntry(
                mDiffTreeView.DiffTree.Tree, descriptor);
        }

        /// <summary>
        /// Stacks the content grid and the message panel in one overlay panel. The message panel is
        /// added second, so it is drawn on top of the grid. The overlay progress control wraps both
        /// and shows progress over them.
        /// </summary>
        void BuildComponents(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            OverlappedView overlappedView,
            NotifyStatusBar notifyStatusBar,
            Window window,
            DiffModeSelector.IDiffModeListener diffModeListener,
            IWorkspaceWindow workspaceWindow,
            PropertiesHeaderTitlePanel.ILaunchDiffs launchDiffs,
            IDiffViewerContainer diffViewerContainer,
            out Grid contentGrid,
            out IProgressControls progressControls,
            out CalculateDiffsMessagePanel calculateDiffsMessagePanel,
            out ExploreChangesetsPanel changesetsPanel,
            out GridSplitter changesetByChangesetSplitter,
            out PropertiesPanel changesetPropertiesPanel,
            out Control diffTreeViewPanelSeparator,
            out DiffToolbarArea diffToolbarArea,
            out DiffTreeView diffTreeView)
        {
            OverlayProgressControl overlayProgressControl = new OverlayProgressControl();
            progressControls = new ProgressControlsForViews(
                notifyStatusBar, overlayProgressControl, null);

            Panel overlayPanel = new Panel();

            contentGrid = BuildContentGrid(
                wkInfo,
                repSpec,
                overlappedView,
                notifyStatusBar,
                window,
                diffModeListener,
                progressControls,
                launchDiffs,
                workspaceWindow,
                diffViewerContainer,
                out changesetsPanel,
                out changesetByChangesetSplitter,
                out changesetPropertiesPanel,
                out diffTreeViewPanelSeparator,
                out diffToolbarArea,
                out diffTreeView);

            calculateDiffsMessagePanel = new CalculateDiffsMessagePanel(
                CalculateDiffsButton_Click);
            calculateDiffsMessagePanel.IsVisible = false;

            overlayPanel.Children.Add(contentGrid);
            overlayPanel.Children.Add(calculateDiffsMessagePanel);

            overlayProgressControl.AddTargetControl(overlayPanel);

            Children.Add(overlayProgressControl);
        }

        /// <summary>
        /// Lays out six rows, top to bottom: changeset list, splitter, changeset properties,
        /// separator, toolbar and diff tree. Row 0 starts at 0 pixels and every control above the
        /// toolbar starts hidden, so only the toolbar and the tree show at first. The tree row
        /// takes the remaining space.
        /// </summary>
        Grid BuildContentGrid(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            OverlappedView overlappedView,
            NotifyStatusBar notifyStatusBar,
            Window window,
            DiffModeSelector.IDiffModeListener diffModeListener,
            IProgressControls progressControls,
            PropertiesHeaderTitlePanel.ILaunchDiffs launchDiffs,
            IWorkspaceWindow workspaceWindow,
            IDiffViewerContainer diffViewerContainer,
            out ExploreChangesetsPanel changesetsPanel,
            out GridSplitter changesetByChangesetSplitter,
            out PropertiesPanel changesetPropertiesPanel,
            out Control diffTreeViewPanelSeparator,
            out DiffToolbarArea diffToolbarArea,
            out DiffTreeView diffTreeView)
        {
            Grid grid = new Grid();
            RowDefinition changesetsPanelRow = new RowDefinition(0, GridUnitType.Pixel);
            RowDefinition changesetSplitterRow = new RowDefinition(1, GridUnitType.Auto);
            RowDefinition changesetPropertiesRow = new RowDefinition(1, GridUnitType.Auto);
            RowDefinition diffTreeViewPanelSeparatorRow = new RowDefinition(1, GridUnitType.Auto);
            RowDefinition toolbarRow = new RowDefinition(1, GridUnitType.Auto);
            RowDefinition diffTreeRow = new RowDefinition(1, GridUnitType.Star);

            grid.RowDefinitions.Add(changesetsPanelRow);
            grid.RowDefinitions.Add(changesetSplitterRow);
            grid.RowDefinitions.Add(changesetPropertiesRow);
            grid.RowDefinitions.Add(diffTreeViewPanelSeparatorRow);
            grid.RowDefinitions.Add(toolbarRow);
            grid.RowDefinitions.Add(diffTreeRow);

            changesetsPanel = new ExploreChangesetsPanel(this, this, progressControls);
            changesetsPanel.IsVisible = false;

            changesetByChangesetSplitter = Splitters.CreateHorizontalSplitter();
            changesetByChangesetSplitter.IsVisible = false;

            changesetPropertiesPanel = new PropertiesPanel(
                repSpec,
                launchDiffs,
                workspaceWindow,
                true,
                false);
            changesetPropertiesPanel.IsVisible = false;

            diffTreeViewPanelSeparator = Separators.CreateHorizontalSeparator();
            diffTreeViewPanelSeparator.IsVisible = false;

            diffTreeView = new DiffTreeView(
                wkInfo,
                overlappedView,
                window,
                notifyStatusBar,
                this,
                this,
                progressControls,
                null,
                null,
                null,
                null,
                null,
                null,
                diffViewerContainer,
                true);

            diffToolbarArea = DiffToolbarArea.BuildForEmbeddedView(
                diffTreeView.DiffTree,
                this,
                null,
                diffModeListener);

            Grid.SetRow(changesetsPanel, 0);
            Grid.SetRow(changesetByChangesetSplitter, 1);
            Grid.SetRow(changesetPropertiesPanel, 2);
            Grid.SetRow(diffTreeViewPanelSeparator, 3);
            Grid.SetRow(diffToolbarArea, 4);
            Grid.SetRow(diffTreeView, 5);

            grid.Children.Add(changesetsPanel);
            grid.Children.Add(changesetByChangesetSplitter);
            grid.Children.Add(changesetPropertiesPanel);
            grid.Children.Add(diffTreeViewPanelSeparator);
            grid.Children.Add(diffToolbarArea);
            grid.Children.Add(diffTreeView);

            return grid;
        }

        void ShowChangesetListPanel()
        {
            mChangesetsPanel.IsVisible = true;
            mChangesetByChangesetSplitter.IsVisible = true;
            mChangesetPropertiesPanel.IsVisible = true;
            mDiffTreeViewPanelSeparator.IsVisible = true;
        }

        void HideChangesetListPanel()
        {
            mChangesetsPanel.IsVisible = false;
            mChangesetByChangesetSplitter.IsVisible = false;
            mChangesetPropertiesPanel.IsVisible = false;
            mDiffTreeViewPanelSeparator.IsVisible = false;
        }

        /// <summary>
        /// Only branches and changesets have diffs shown here. Null also returns false.
        /// </summary>
        static bool ShouldShowDiffPanel(RepObjectInfo repObject)
        {
            return repObject is BranchInfo || repObject is ChangesetInfo;
        }

        /// <summary>
        /// Only the main branch defers, so its diffs are calculated only after the button click.
        /// </summary>
        static bool ShouldDeferDiffCalculation(RepObjectInfo repObject)
        {
            BranchInfo branchInfo = repObject as BranchInfo;
            return branchInfo != null && branchInfo.IsMainBranch();
        }

        /// <summary>
        /// Notified after diffs the user requested for the main branch have been calculated.
        /// </summary>
        internal interface ICalculateMainBranchDiffsListener
        {
            void UpdatePropertiesVisibility();
        }

        /// <summary>
        /// This panel calls only IsDiffViewerVisible directly. The whole container is also passed
        /// to DiffTreeView.
        /// </summary>
        internal interface IDiffViewerContainer
        {
            void SetDiffViewerVisible(bool isVisible, bool isCloseButtonClick = false);
            bool IsDiffViewerVisible();
            void CalculateDiff(ClientDiffInfo diffInfo);
        }

        RepObjectInfo mSelectedObjectInfo;
        RepositorySpec mRepSpec;
        /// <summary>
        /// Row 0 height kept between hiding and showing the changeset list. It is null when no
        /// absolute height was recorded.
        /// </summary>
        GridLength? mSavedChangesetListPanelSize;
        /// <summary>
        /// Set in CalculateDiffs. Cleared when a new object is selected, by Clear, and when the
        /// changeset list is shown.
        /// </summary>
        bool mbDiffsCalculatedForCurrentSelection;
        bool mbExitingChangesetByChangesetMode;

        readonly Grid mContentGrid;
        readonly IProgressControls mProgressControls;
        readonly CalculateDiffsMessagePanel mCalculateDiffsMessagePanel;
        readonly ExploreChangesetsPanel mChangesetsPanel;
        readonly GridSplitter mChangesetByChangesetSplitter;
        readonly PropertiesPanel mChangesetPropertiesPanel;
        readonly Control mDiffTreeViewPanelSeparator;
        readonly DiffToolbarArea mDiffToolbarArea;
        readonly DiffTreeView mDiffTreeView;
        readonly string mEmbeddedDiffFeatureEventName;
        readonly DiffViewer mDiffViewer;
        readonly ExploreChangesets mExploreChangesets;
        readonly DifferencesLogic mDifferencesLogic;
        readonly ICalculateMainBranchDiffsListener mCalculateMainBranchDiffsListener;
        readonly IDiffViewerContainer mDiffViewerContainer;
        readonly DiffModeSelector mDiffModeSelector;
        readonly ExploreChangesets.IShowDiffsDataCalculator mShowDiffsDataCalculator;
        /// <summary>
        /// Shared by every changeset diff load and cancelled in Dispose.
        /// </summary>
        readonly CancelToken mCancelToken = new CancelToken();
    }
}
