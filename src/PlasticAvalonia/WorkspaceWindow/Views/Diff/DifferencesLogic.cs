/*
 * Loads a list of client diffs for a branch, changeset or marker and shows it in a diff tree and a
 * diff viewer. Its toggles (skip merge tracking, pending to integrate, the diff mode selector and
 * refactor analysis) are kept in step with that list. A load goes FillData, then RunFillData on a
 * worker, then UpdateView and ShowDiffs, and CalculateDiffViewDifferencesSet calls back into
 * UpdateData to fill the tree, pick a first selection and maybe start refactor analysis. The
 * loaded lists are cached in fields, so toggle clicks and mode changes redisplay them without
 * reloading; ClearView drops them all at the start of each load. The mbIsUpdating flag stops loads
 * from overlapping: a request made during a load is kept and replayed when the load ends.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Avalonia.Input;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Controls.Converters;

using Codice.Client.BaseCommands.Differences;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Client.Differences;
using Codice.CM.Common;
using Codice.CM.SemanticMerge;
using Codice.CM.SemanticMerge.MultiFile;
using Codice.LogWrapper;

using XDiffGui;

using PlasticGui;
using PlasticGui.Diff;
using PlasticGui.Diff.Semantic;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Diff;

using AppUiFramework;
using AppUiFramework.Exceptions;

using PlasticAvalonia.Diff.Semantic;
using PlasticAvalonia.Diff;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges;

using ImagesAvalonia.ItemPreview.Factories;

using Avalonia;

namespace PlasticAvalonia.WorkspaceWindow.Views.Diff
{
    /// <summary>
    /// Implements IAnalyzeRefactorsListener so the AnalyzeRefactors instance it owns can call back
    /// to relaunch the analysis or switch the refactor grouping on and off.
    /// </summary>
    internal class DifferencesLogic :
        IAnalyzeRefactorsListener
    {
        internal AnalyzeRefactors AnalyzeRefactors { get { return mAnalyzeRefactors; } }
        internal DiffViewDifferencesSet ShownDiffsSet { get { return mShownDiffsSet; } }

        /// <summary>
        /// Standalone diff view: every control may be supplied, and a non-null notificationPanel is
        /// what turns on refactor analysis, because the constructor only creates AnalyzeRefactors
        /// when that panel exists.
        /// </summary>
        internal static DifferencesLogic BuildForDiff(
            WorkspaceInfo wkInfo,
            IView view,
            IDiffViewDataProvider dataProvider,
            IProgressControls progressControls,
            string featureName,
            int entireBranchSegment,
            DiffTreeView diffTreeView,
            PlasticAvalonia.Diff.DiffViewer diffViewer,
            DiffModeSelector diffModeSelector,
            ToggleButton skipMergeTrackingButton,
            ToggleButton pendingToIntegrateButton,
            Button findInFilesButton,
            FilterEntry filterEntry,
            NotificationPanel notificationPanel,
            NotifyStatusBar notifyStatusBar)
        {
            return new DifferencesLogic(
                wkInfo,
                view,
                dataProvider,
                progressControls,
                featureName,
                entireBranchSegment,
                diffTreeView,
                diffViewer,
                diffModeSelector,
                skipMergeTrackingButton,
                pendingToIntegrateButton,
                findInFilesButton,
                filterEntry,
                notificationPanel,
                notifyStatusBar);
        }

        /// <summary>
        /// Code review setup: view, data provider, mode selector, notification panel and status bar
        /// are null. So refactor analysis is never created, IsEntireBranchTabSelected always
        /// answers true (the segment value 1 is never compared), and GetDataProvider builds its own
        /// provider on first use.
        /// </summary>
        internal static DifferencesLogic BuildForCodeReview(
            WorkspaceInfo wkInfo,
            IProgressControls progressControls,
            string featureName,
            DiffTreeView diffTreeView,
            PlasticAvalonia.Diff.DiffViewer diffViewer,
            ToggleButton skipMergeTrackingButton,
            ToggleButton pendingToIntegrateButton,
            Button findInFilesButton,
            FilterEntry filterEntry)
        {
            return new DifferencesLogic(
                wkInfo,
                null,
                null,
                progressControls,
                featureName,
                /*entireBranchSegment*/1,
                diffTreeView,
                diffViewer,
                null,
                skipMergeTrackingButton,
                pendingToIntegrateButton,
                findInFilesButton,
                filterEntry,
                null,
                null);
        }

        private DifferencesLogic(
            WorkspaceInfo wkInfo,
            IView view,
            IDiffViewDataProvider dataProvider,
            IProgressControls progressControls,
            string featureName,
            int entireBranchSegment,
            DiffTreeView diffTreeView,
            PlasticAvalonia.Diff.DiffViewer diffViewer,
            DiffModeSelector diffModeSelector,
            ToggleButton skipMergeTrackingButton,
            ToggleButton pendingToIntegrateButton,
            Button findInFilesButton,
            FilterEntry filterEntry,
            NotificationPanel notificationPanel = null,
            NotifyStatusBar notifyStatusBar = null)
        {
            mWkInfo = wkInfo;

            mView = view;
            mDataProvider = dataProvider;

            mProgressControls = progressControls;

            mFeatureName = featureName;
            mEntireBranchSegment = entireBranchSegment;

            mDiffTreeView = diffTreeView;
            mDiffViewer = diffViewer;

            mDiffModeSelector = diffModeSelector;

            mSkipMergeTrackingButton = skipMergeTrackingButton;
            mPendingToIntegrateButton = pendingToIntegrateButton;
            mFindInFilesButton = findInFilesButton;
            mFilterEntry = filterEntry;

            mNotificationPanel = notificationPanel;
            mNotifyStatusBar = notifyStatusBar;

            // Handlers go through mEventExceptionsCatcher and Dispose removes them with the same
            // method groups, so both places must name the same handlers.
            if (mSkipMergeTrackingButton != null)
                mEventExceptionsCatcher.SetClickEvent(
                    mSkipMergeTrackingButton, SkipMergeTrackingButton_Click);

            if (mPendingToIntegrateButton != null)
                mEventExceptionsCatcher.SetClickEvent(
                    mPendingToIntegrateButton, ShowPendingToIntegrateButton_Click);

            // mAnalyzeRefactors is readonly and assigned only here; without a notification panel
            // it stays null and every refactor path returns early.
            if (mNotificationPanel == null)
                return;

            mAnalyzeRefactors = new AnalyzeRefactors(this);
        }

        /// <summary>
        /// While a load runs, the request is stored instead of started, and each new call
        /// overwrites the stored one. Example: three calls during one load leave only the third to
        /// be replayed when that load finishes.
        /// </summary>
        public void FillData(
                RepositorySpec repSpec,
                RepObjectInfo srcRepObjectInfo,
                RepObjectInfo dstRepObjectInfo,
                IGetDifferences getDifferences)
        {
            if (mbIsUpdating)
            {
                mbHasPendingFillData = true;

                mPendingRepSpec = repSpec;
                mPendingSrcRepObject = srcRepObjectInfo;
                mPendingDstRepObject = dstRepObjectInfo;
                mPendingGetDifferences = getDifferences;

                return;
            }

            mbHasPendingFillData = false;

            RunFillData(repSpec,
                srcRepObjectInfo,
                dstRepObjectInfo,
                getDifferences);
        }

        /// <summary>
        /// Sets mbIsUpdating, resets cached data and buttons through ClearView, then computes the
        /// diffs on a worker thread and shows them in the completion delegate.
        /// </summary>
        private void RunFillData(
            RepositorySpec repSpec,
            RepObjectInfo srcRepObjectInfo,
            RepObjectInfo dstRepObjectInfo,
            IGetDifferences getDifferences)
        {
            mbIsUpdating = true;

            ClearView(srcRepObjectInfo);

            mProgressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.PlasticGui_Dialogs_Progress_LoadingChanges));

            // The first delegate does the repository work; the second runs after it and learns
            // about failures only through waiter.Exception.
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // The three type checks are independent. For a source of any other type,
                    // mClientDiffs stays null from ClearView and UpdateView's ShowDiffs call
                    // returns without showing anything.
                    if (srcRepObjectInfo is BranchInfo)
                    {
                        BranchInfo branch = (BranchInfo)srcRepObjectInfo;

                        mClientDiffs = getDifferences.ForBranch(repSpec, branch);

                        // A branch also gets its integrate data computed here. Setting the
                        // calculated flag stops FillDiffs from computing it again, and a null
                        // result keeps the pending-to-integrate toggle hidden.
                        mBranchDiffsToIntegrateData = BranchDiffsToIntegrate.CalculateData(repSpec, branch);

                        mbShouldShowPendingToIntegrate = mBranchDiffsToIntegrateData != null;
                        mbHasCalculatedBranchDiffsToIntegrateData = true;
                    }

                    if (srcRepObjectInfo is ChangesetInfo)
                    {
                        mClientDiffs = getDifferences.ForChangesets(
                            repSpec,
                            (ChangesetInfo)srcRepObjectInfo,
                            dstRepObjectInfo as ChangesetInfo);
                    }

                    // A marker is resolved to its changeset, which is then diffed with no
                    // destination changeset.
                    if (srcRepObjectInfo is MarkerInfo)
                    {
                        MarkerInfo marker = (MarkerInfo)srcRepObjectInfo;

                        ChangesetInfo changeset = PlasticGui.Plastic.API.GetChangesetInfoFromId(
                            repSpec, marker.Changeset);

                        mClientDiffs = getDifferences.ForChangesets(
                            repSpec, changeset, dstChangeset:null);
                    }

                    mDiffsBranchResolver = BuildBranchResolver.ForDiffs(mClientDiffs);
                },
                /*afterOperationDelegate*/ delegate
                {
                    mbIsUpdating = false;

                    mProgressControls.HideProgress();

                    // A request queued during this load wins: this load's result, including any
                    // exception it raised, is discarded, since the replayed RunFillData clears the
                    // view again.
                    if (mbHasPendingFillData)
                    {
                        mbHasPendingFillData = false;

                        RunFillData(
                            mPendingRepSpec,
                            mPendingSrcRepObject,
                            mPendingDstRepObject,
                            mPendingGetDifferences);
                        return;
                    }

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // The entire-branch flag comes from the source type rather than the selector,
                    // because ClearView has just reset the selector to segment 0.
                    UpdateView(srcRepObjectInfo is BranchInfo, null);
                });
        }

        /// <summary>
        /// Shows diffs the caller already computed, then, only in entire-branch mode and only once
        /// per cleared state, computes the integrate data. repObjectInfo must then be a BranchInfo,
        /// because CalculateBranchDiffsToIntegrateData casts it.
        /// </summary>
        public void FillDiffs(
            RepositorySpec repSpec,
            RepObjectInfo repObjectInfo,
            List<ClientDiff> diffs,
            BranchResolver brResolver,
            bool isEntireBranchTabSelected,
            System.Action afterUpdateDiffs)
        {
            mClientDiffs = diffs;
            mDiffsBranchResolver = brResolver;

            UpdateView(isEntireBranchTabSelected, afterUpdateDiffs);

            if (!isEntireBranchTabSelected)
                return;

            if (mbHasCalculatedBranchDiffsToIntegrateData)
                return;

            CalculateBranchDiffsToIntegrateData(repSpec, repObjectInfo, afterUpdateDiffs);
        }

        private void UpdateView(
            bool isEntireBranchTabSelected,
            System.Action afterUpdateDiffs = null)
        {
            // An existing CalculateDiffViewDifferencesSet is reused, so a resolver passed later
            // through FillDiffs is not picked up by it until ClearView nulls this field.
            if (mCalculateDiffsSet == null)
            {
                mCalculateDiffsSet = new CalculateDiffViewDifferencesSet(
                    mWkInfo,
                    mDiffsBranchResolver);
            }

            // IsChecked is a nullable bool, so only an explicit true counts as checked here.
            bool isPendingToIntegrateChecked =
                mPendingToIntegrateButton != null
                && mPendingToIntegrateButton.IsChecked == true;

            if (mPendingToIntegrateButton != null)
            {
                mPendingToIntegrateButton.IsVisible =
                    isEntireBranchTabSelected
                    && mbShouldShowPendingToIntegrate;
            }

            if (mSkipMergeTrackingButton != null)
            {
                // Skip merge tracking is offered only when the diffs contain merges, and it is
                // disabled while the pending-to-integrate list is shown in entire-branch mode.
                // Example: entire branch with pending checked gives !true || !true, which is
                // false.
                mSkipMergeTrackingButton.IsVisible = Codice.Client.Commands.ClientDiffList.HasMerges(mClientDiffs);
                mSkipMergeTrackingButton.IsEnabled =
                    !isEntireBranchTabSelected || !isPendingToIntegrateChecked;
            }

            if (mFindInFilesButton != null)
                mFindInFilesButton.IsVisible = true;

            // mClientBranchDiffsToIntegrate may still be null before its first calculation;
            // ShowDiffs then does nothing.
            ShowDiffs(isEntireBranchTabSelected && isPendingToIntegrateChecked ?
                mClientBranchDiffsToIntegrate : mClientDiffs, null, afterUpdateDiffs);
        }

        /// <summary>
        /// Computes the integrate data on a worker thread, then shows or hides the pending toggle.
        /// If that toggle is already checked, it either falls back to the plain diffs or goes on to
        /// compute the integrate diffs.
        /// </summary>
        private void CalculateBranchDiffsToIntegrateData(
            RepositorySpec repSpec,
            RepObjectInfo repObjectInfo,
            System.Action afterUpdateDiffs)
        {
            mProgressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.PlasticGui_Dialogs_Progress_LoadingChanges));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    mBranchDiffsToIntegrateData = BranchDiffsToIntegrate.CalculateData(repSpec, (BranchInfo)repObjectInfo);

                    mbShouldShowPendingToIntegrate = mBranchDiffsToIntegrateData != null;
                    mbHasCalculatedBranchDiffsToIntegrateData = true;
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    // A failure is reported and treated like having no integrate data, which hides
                    // the toggle below.
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        mbShouldShowPendingToIntegrate = false;
                    }

                    if (mPendingToIntegrateButton == null)
                        return;

                    mPendingToIntegrateButton.IsVisible = mbShouldShowPendingToIntegrate;

                    if (mPendingToIntegrateButton.IsChecked != true)
                        return;

                    // The toggle was checked but there is nothing to integrate: uncheck it and
                    // show the ordinary branch diffs instead.
                    if (!mbShouldShowPendingToIntegrate)
                    {
                        mPendingToIntegrateButton.IsChecked = false;

                        ShowDiffs(mClientDiffs, null, afterUpdateDiffs);
                        return;
                    }

                    CalculateDiffsToIntegrate(afterUpdateDiffs);
                });
        }

        /// <summary>
        /// Keeps mbIsUpdating set for the whole calculation, so FillData queues its requests and
        /// OnPendingToIntegrateToggleChanged does not start a second calculation. Both the finish
        /// and cancel handlers clear the flag.
        /// </summary>
        private void CalculateDiffsToIntegrate(System.Action afterUpdateDiffs)
        {
            mbIsUpdating = true;

            PlasticGui.Diff.BranchDiffsToIntegrate.CalculateDifferences(
                mBranchDiffsToIntegrateData,
                mProgressControls,
                mFeatureName,
                /*finishHandler*/ delegate(List<ClientDiff> diffs)
                {
                    mbIsUpdating = false;

                    ShowDiffsToIntegrate(diffs, afterUpdateDiffs);
                },
                /*cancelHandler*/ delegate
                {
                    mbIsUpdating = false;
                });
        }

        private void ShowDiffsToIntegrate(List<ClientDiff> diffs, System.Action afterUpdateDiffs)
        {
            // The result is cached so later toggles and mode changes redisplay it without
            // recalculating.
            mClientBranchDiffsToIntegrate = diffs;

            ShowDiffs(diffs, null, afterUpdateDiffs);
        }

        /// <summary>
        /// Null lists, meaning lists not computed yet, are ignored, and nothing is shown before
        /// mCalculateDiffsSet exists. Refactor groups reach the calculation only while refactor
        /// mode is on, but the fourth argument is true whenever groups were passed; UpdateData
        /// receives the result.
        /// </summary>
        internal void ShowDiffs(
            List<ClientDiff> diffs,
            List<RefactorGroup> refactorGroups = null,
            System.Action afterUpdateDiffs = null)
        {
            if (diffs == null)
                return;

            mCalculateDiffsSet?.ForClientDiffs(
                diffs,
                mbRefactorsButtonChecked ? refactorGroups : null,
                ShouldSkipMergeTracking(),
                refactorGroups != null,
                UpdateData,
                afterUpdateDiffs);
        }

        /// <summary>
        /// The list is stored even when null so the skip-merge toggle can replay it. Showing a
        /// single changeset turns refactor mode off and hides the notification panel, and builds a
        /// resolver from these diffs when no load has supplied one.
        /// </summary>
        internal void ShowSelectedChangesetDiffs(List<ClientDiff> diffs)
        {
            mSelectedChangesetDiffs = diffs;

            if (diffs == null)
                return;

            mbRefactorsButtonChecked = false;

            UpdateNotificationPanelVisibility(false);

            if (mCalculateDiffsSet == null)
            {
                mCalculateDiffsSet = new CalculateDiffViewDifferencesSet(
                    mWkInfo,
                    mDiffsBranchResolver ?? BuildBranchResolver.ForDiffs(diffs));
            }

            mCalculateDiffsSet.ForClientDiffs(
                diffs,
                null,
                ShouldSkipMergeTracking(),
                /*buildRefactorGroups*/false,
                UpdateData,
                afterUpdateDiffs:null);
        }

        /// <summary>
        /// Callback from CalculateDiffViewDifferencesSet. Tree selection events are suppressed
        /// while the viewer and tree are refilled, so no selection handler sees half-updated data;
        /// the finally re-enables them even if the update throws.
        /// </summary>
        private void UpdateData(
            List<ClientDiff> clientDiffs,
            DiffViewDifferencesSet differencesSet,
            bool fromToggleRefactors)
        {
            mShownDiffsSet = differencesSet;

            mDiffTreeView.DisableSelectionEvent();

            try
            {
                mDiffViewer?.ClearDataProvider();
                mDiffViewer?.SetClientDiffs(clientDiffs);

                mDiffTreeView.UpdateData(
                    differencesSet,
                    mDiffsBranchResolver,
                    mFilterEntry.GetFilter());
            }
            finally
            {
                mDiffTreeView.EnableSelectionEvent();

                if (mFindInFilesButton != null)
                    mFindInFilesButton.IsEnabled = true;
            }

            // An empty set shows a message and skips selection and refactor analysis.
            if (differencesSet.Count == 0)
            {
                mDiffViewer?.ShowMessage(PlasticLocalization.GetString(
                        PlasticLocalization.Name.FileChangesNoDifferences));

                return;
            }

            // In refactor mode the first refactor group is selected and no new analysis is
            // started.
            if (mbRefactorsButtonChecked)
            {
                DiffTreeSelection.SelectFirstRefactorGroup(mDiffTreeView.DiffTree.Tree);
                return;
            }

            DiffTreeSelection.SelectFirstDiff(mDiffTreeView.DiffTree.Tree);

            // Analysis is skipped when this update came from toggling refactors, because the
            // groups shown come from that analysis.
            if (mAnalyzeRefactors == null || fromToggleRefactors)
                return;

            mAnalyzeRefactors.Launch(
                mShownDiffsSet,
                GetDataProvider(),
                GetBigFileChecker(),
                PreviewGeneratorFactory.Get(),
                GetEncoding(),
                mNotificationPanel,
                mNotifyStatusBar,
                enableToggleButton:true);
        }

        /// <summary>
        /// Called back by AnalyzeRefactors to run the analysis again on the set now shown; it
        /// passes enableToggleButton false, whereas UpdateData passes true.
        /// </summary>
        void IAnalyzeRefactorsListener.AnalyzeRefactors()
        {
            if (mAnalyzeRefactors == null)
                return;

            mAnalyzeRefactors.Launch(
                mShownDiffsSet,
                GetDataProvider(),
                GetBigFileChecker(),
                PreviewGeneratorFactory.Get(),
                GetEncoding(),
                mNotificationPanel,
                mNotifyStatusBar,
                enableToggleButton:false);
        }

        /// <summary>
        /// Flips refactor mode and relabels the panel button with the opposite action. While
        /// refactors are shown, the pending toggle is hidden and treated as unchecked, so skip
        /// merge tracking is enabled. The matching list is then redisplayed with the given groups.
        /// </summary>
        void IAnalyzeRefactorsListener.ToggleRefactors(List<RefactorGroup> refactorGroups)
        {
            if (mNotificationPanel == null)
                return;

            mbRefactorsButtonChecked = !mbRefactorsButtonChecked;

            mNotificationPanel.Button.Content = mbRefactorsButtonChecked ?
                PlasticLocalization.GetString(PlasticLocalization.Name.ToggleRefactorsOff) :
                PlasticLocalization.GetString(PlasticLocalization.Name.ToggleRefactorsOn);

            if (mPendingToIntegrateButton != null)
                mPendingToIntegrateButton.IsVisible =
                    mbShouldShowPendingToIntegrate && !mbRefactorsButtonChecked;

            bool isPendingToIntegrateChecked =
                mPendingToIntegrateButton != null
                && mPendingToIntegrateButton.IsChecked == true
                && !mbRefactorsButtonChecked;

            if (mSkipMergeTrackingButton != null)
                mSkipMergeTrackingButton.IsEnabled = !isPendingToIntegrateChecked;

            ShowDiffs(
                GetDiffs(IsEntireBranchTabSelected(), isPendingToIntegrateChecked),
                refactorGroups,
                null);
        }

        /// <summary>
        /// Works only in refactor mode with exactly one selected diff, whose grandparent in the
        /// tree is taken as the refactor group. It returns that group's multi-file differences
        /// narrowed to the selected declaration, or null at any failed step.
        /// </summary>
        internal SemanticDiffInfo GetSemanticDiffInfo()
        {
            if (!mbRefactorsButtonChecked)
                return null;

            List<ClientDiffInfo> selectedDiffs = mDiffTreeView.GetSelectedDiffs();

            if (selectedDiffs.Count != 1)
                return null;

            CategoryGroup group = (CategoryGroup)selectedDiffs[0].GetParent().GetParent();

            if (group == null)
                return null;

            SemanticDiffInfo refactorGroupDiffs = mAnalyzeRefactors?.GetRefactorGroupMultiFileDiffs(group);

            if (refactorGroupDiffs == null)
                return null;

            DiffViewEntry entry = GetSelectedDiffViewEntry();

            return MultiFileSemanticDiffInfoUpdater.GetMultiFileDifferences(
                    DeclarationItemDescriptor.GetItemDescriptor(entry),
                    refactorGroupDiffs);
        }

        /// <summary>
        /// Same lookup as GetSemanticDiffInfo, but instead of returning a result it updates the
        /// given semanticDiffInfo with the group's multi-file differences for the selected entry.
        /// </summary>
        internal void UpdateSemanticDiffInfo(SemanticDiffInfo semanticDiffInfo)
        {
            if (!mbRefactorsButtonChecked)
                return;

            List<ClientDiffInfo> selectedDiffs = mDiffTreeView.GetSelectedDiffs();

            if (selectedDiffs.Count != 1)
                return;

            CategoryGroup group = (CategoryGroup)selectedDiffs[0].GetParent().GetParent();

            if (group == null)
                return;

            SemanticDiffInfo refactorGroupDiffs = mAnalyzeRefactors?.GetRefactorGroupMultiFileDiffs(group);

            if (refactorGroupDiffs == null)
                return;

            DiffViewEntry entry = GetSelectedDiffViewEntry();

            MultiFileSemanticDiffInfoUpdater.UpdateWithMultiFileDifferences(
                    DeclarationItemDescriptor.GetItemDescriptor(entry),
                    entry.Path,
                    semanticDiffInfo,
                    refactorGroupDiffs.DiffResult);
        }

        /// <summary>
        /// Ignored while SetButtonsDefaultState resets the selector. The notification panel shows
        /// only in entire-branch mode with pending unchecked. Changeset-by-changeset mode just asks
        /// the view for its panel, and the diffs arrive later through ShowSelectedChangesetDiffs.
        /// </summary>
        internal void OnDiffModeChanged()
        {
            if (mbIsUpdatingControls)
                return;

            bool isEntireBranchTabSelected = IsEntireBranchTabSelected();

            bool isPendingToIntegrateChecked =
                mPendingToIntegrateButton != null
                && mPendingToIntegrateButton.IsChecked == true;

            if (mPendingToIntegrateButton != null)
            {
                mPendingToIntegrateButton.IsVisible =
                    isEntireBranchTabSelected
                    && mbShouldShowPendingToIntegrate
                    && !mbRefactorsButtonChecked;
            }

            UpdateNotificationPanelVisibility(isEntireBranchTabSelected && !isPendingToIntegrateChecked);

            if (mSkipMergeTrackingButton != null)
            {
                mSkipMergeTrackingButton.IsEnabled =
                    !isEntireBranchTabSelected || !isPendingToIntegrateChecked;
            }

            if (!isEntireBranchTabSelected)
            {
                mView?.ShowChangesetByChangesetPanelIfNeeded();
                return;
            }

            mView?.HideChangesetByChangesetPanelIfNeeded();

            // The cached branch list is redisplayed only while the tree is visible.
            if (mDiffTreeView.IsVisible)
            {
                ShowDiffs(
                    isPendingToIntegrateChecked ?
                        mClientBranchDiffsToIntegrate : mClientDiffs,
                    null, null);
            }

            mView?.RestoreEmbeddedDiffViewerOnExitingChangesetByChangesetMode();
        }

        /// <summary>
        /// Forces the next entire-branch FillDiffs to recalculate integrate data;
        /// mbShouldShowPendingToIntegrate is left as is.
        /// </summary>
        internal void ClearBranchDiffsToIntegrate()
        {
            mClientBranchDiffsToIntegrate = null;
            mBranchDiffsToIntegrateData = null;
            mbHasCalculatedBranchDiffsToIntegrateData = false;
        }

        /// <summary>
        /// Removes the click handlers added in the constructor and disposes the mode selector when
        /// there is one.
        /// </summary>
        internal void Dispose()
        {
            if (mSkipMergeTrackingButton != null)
                mEventExceptionsCatcher.UnsetClickEvent(
                    mSkipMergeTrackingButton, SkipMergeTrackingButton_Click);

            if (mPendingToIntegrateButton != null)
                mEventExceptionsCatcher.UnsetClickEvent(
                    mPendingToIntegrateButton, ShowPendingToIntegrateButton_Click);

            if (mDiffModeSelector == null)
                return;

            mDiffModeSelector.Dispose();
        }

        /// <summary>
        /// Drops every cached list and the differences calculator, so the next UpdateView builds a
        /// calculator with the new branch resolver.
        /// </summary>
        void ClearView(RepObjectInfo repObjectInfo)
        {
            mClientDiffs = null;
            mSelectedChangesetDiffs = null;
            mShownDiffsSet = null;
            mCalculateDiffsSet = null;

            ClearBranchDiffsToIntegrate();

            mbShouldShowPendingToIntegrate = false;
            mbRefactorsButtonChecked = false;

            SetButtonsDefaultState(repObjectInfo);

            if (mView == null)
                return;

            mView.HideChangesetByChangesetPanelIfNeeded();
        }

        /// <summary>
        /// Skipping applies only when the skip toggle is not explicitly unchecked and the pending
        /// view is not active. Example: skip checked with pending visible and checked gives false;
        /// with pending hidden it gives true. A null IsChecked on either button is not treated as
        /// false.
        /// </summary>
        bool ShouldSkipMergeTracking()
        {
            if (mSkipMergeTrackingButton == null)
                return /*default value*/false;

            if (mSkipMergeTrackingButton.IsChecked == /*default value*/false)
                return false;

            if (mPendingToIntegrateButton == null
                || !mPendingToIntegrateButton.IsVisible)
                return true;

            return mPendingToIntegrateButton.IsChecked == false;
        }

        /// <summary>
        /// Sets mbIsUpdatingControls so OnDiffModeChanged and the click handlers ignore these
        /// programmatic changes. The finally clears the flag even on the early return taken when
        /// there is no mode selector, and the selector is shown only for branches.
        /// </summary>
        void SetButtonsDefaultState(RepObjectInfo repObjectInfo)
        {
            mbIsUpdatingControls = true;

            try
            {
                if (mSkipMergeTrackingButton != null)
                {
                    mSkipMergeTrackingButton.IsVisible = false;
                    mSkipMergeTrackingButton.IsEnabled = true;
                    mSkipMergeTrackingButton.IsChecked = false;
                }

                if (mPendingToIntegrateButton != null)
                {
                    mPendingToIntegrateButton.IsVisible = false;
                    mPendingToIntegrateButton.IsChecked = false;
                }

                if (mFindInFilesButton != null)
                    mFindInFilesButton.IsVisible = false;

                if (mDiffModeSelector == null)
                    return;

                mDiffModeSelector.ButtonGroup.IsVisible =
                    repObjectInfo is BranchInfo;

                mDiffModeSelector.ButtonGroup.SelectedSegment = 0;
            }
            finally
            {
                mbIsUpdatingControls = false;
            }
        }

        void UpdateNotificationPanelVisibility(bool isVisible)
        {
            if (mNotificationPanel == null)
                return;

            if (isVisible)
            {
                mNotificationPanel.Show();
                return;
            }

            mNotificationPanel.Hide();
        }

        /// <summary>
        /// The handler reads the current mode and pending state itself, so the toggle works from
        /// the cached lists.
        /// </summary>
        void SkipMergeTrackingButton_Click(object sender, EventArgs e)
        {
            if (mbIsUpdatingControls)
                return;

            OnSkipMergeTrackingToggleChanged(
                
                IsEntireBranchTabSelected(),

                mPendingToIntegrateButton != null
                    && mPendingToIntegrateButton.IsChecked == true);
        }

        void ShowPendingToIntegrateButton_Click(object sender, EventArgs e)
        {
            if (mbIsUpdatingControls)
                return;

            OnPendingToIntegrateToggleChanged(
                mPendingToIntegrateButton != null
                    && mPendingToIntegrateButton.IsChecked == true);
        }

        /// <summary>
        /// Outside entire-branch mode, the stored changeset list is shown again; otherwise the
        /// cached branch list or integrate list is.
        /// </summary>
        void OnSkipMergeTrackingToggleChanged(
            bool isEntireBranchTabSelected,
            bool isPendingToIntegrateChecked)
        {
            if (!isEntireBranchTabSelected)
            {
                ShowSelectedChangesetDiffs(mSelectedChangesetDiffs);
                return;
            }

            ShowDiffs(isPendingToIntegrateChecked ?
                mClientBranchDiffsToIntegrate : mClientDiffs,
                null, null);
        }

        /// <summary>
        /// On the first check, the integrate diffs are computed if integrate data exists and
        /// nothing else is running. Otherwise the cached list is shown, and a null list there does
        /// nothing.
        /// </summary>
        void OnPendingToIntegrateToggleChanged(
            bool isPendingToIntegrateChecked)
        {
            UpdateNotificationPanelVisibility(!isPendingToIntegrateChecked);

            if (mSkipMergeTrackingButton != null)
                mSkipMergeTrackingButton.IsEnabled = !isPendingToIntegrateChecked;

            if (isPendingToIntegrateChecked
                && mBranchDiffsToIntegrateData != null
                && mClientBranchDiffsToIntegrate == null
                && !mbIsUpdating)
            {
                CalculateDiffsToIntegrate(null);
                return;
            }

            ShowDiffs(isPendingToIntegrateChecked ?
                mClientBranchDiffsToIntegrate : mClientDiffs,
                null, null);
        }

        /// <summary>
        /// Same choice the handlers make, adding the changeset list for changeset-by-changeset
        /// mode.
        /// </summary>
        List<ClientDiff> GetDiffs(
            bool isEntireBranchTabSelected,
            bool isPendingToIntegrateChecked)
        {
            if (!isEntireBranchTabSelected)
                return mSelectedChangesetDiffs;

            if (isPendingToIntegrateChecked)
                return mClientBranchDiffsToIntegrate;

            return mClientDiffs;
        }

        bool IsEntireBranchTabSelected()
        {
            // No selector means embedding in the code review panel, which has only the
            // entire-branch view.
            if (mDiffModeSelector == null)
                return true; /*rev diff is embedded in code review panel*/

            return mDiffModeSelector.SelectedSegment == mEntireBranchSegment;
        }

        /// <summary>
        /// Built on first use when the creator passed none, which BuildForCodeReview always does.
        /// </summary>
        IDiffViewDataProvider GetDataProvider()
        {
            if (mDataProvider == null)
                mDataProvider = new DiffViewDataProvider();

            return mDataProvider;
        }

        IBigFileChecker GetBigFileChecker()
        {
            if (mBigFileChecker == null)
                mBigFileChecker = new BigFileChecker();

            return mBigFileChecker;
        }

        DiffViewEntry GetSelectedDiffViewEntry()
        {
            return SelectedDiffViewEntry.GetSingle(
                mDiffTreeView,
                mDiffViewer);
        }

        /// <summary>
        /// Reads the encoding setting on each call, so a changed configuration applies to the next
        /// analysis.
        /// </summary>
        static Encoding GetEncoding()
        {
            return EncodingManager.GetEncodingFromType(
                PlasticGuiConfig.Get().Configuration.Encoding);
        }

        /// <summary>
        /// mbIsUpdating covers a load or an integrate calculation; mbIsUpdatingControls covers
        /// programmatic button resets only.
        /// </summary>
        bool mbIsUpdating = false;
        bool mbIsUpdatingControls = false;

        bool mbShouldShowPendingToIntegrate;
        bool mbHasCalculatedBranchDiffsToIntegrateData;
        bool mbHasPendingFillData = false;
        bool mbRefactorsButtonChecked;

        List<ClientDiff> mClientDiffs;
        /// <summary>
        /// The last list given to ShowSelectedChangesetDiffs, replayed when skip merge tracking is
        /// toggled in changeset mode.
        /// </summary>
        volatile List<ClientDiff> mSelectedChangesetDiffs;
        BranchResolver mDiffsBranchResolver;

        BranchDiffsToIntegrate.Data mBranchDiffsToIntegrateData;
        /// <summary>
        /// Computed lazily from mBranchDiffsToIntegrateData; null until the first calculation
        /// finishes.
        /// </summary>
        List<ClientDiff> mClientBranchDiffsToIntegrate;

        DiffViewDifferencesSet mShownDiffsSet;
        CalculateDiffViewDifferencesSet mCalculateDiffsSet;

        /// <summary>
        /// Arguments of the queued FillData request, meaningful only while mbHasPendingFillData is
        /// true.
        /// </summary>
        RepositorySpec mPendingRepSpec;
        RepObjectInfo mPendingSrcRepObject;
        RepObjectInfo mPendingDstRepObject;
        IGetDifferences mPendingGetDifferences;

        IDiffViewDataProvider mDataProvider;
        IBigFileChecker mBigFileChecker;

        readonly AnalyzeRefactors mAnalyzeRefactors;
        readonly NotificationPanel mNotificationPanel;
        readonly NotifyStatusBar mNotifyStatusBar;
        readonly FilterEntry mFilterEntry;

        readonly Button mFindInFilesButton;
        readonly ToggleButton mSkipMergeTrackingButton;
        readonly ToggleButton mPendingToIntegrateButton;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly DiffModeSelector mDiffModeSelector;
        readonly PlasticAvalonia.Diff.DiffViewer mDiffViewer;
        readonly DiffTreeView mDiffTreeView;
        readonly int mEntireBranchSegment;
        readonly string mFeatureName;
        readonly IProgressControls mProgressControls;
        readonly IView mView;
        readonly WorkspaceInfo mWkInfo;

        /// <summary>
        /// Implemented by the hosting panel to show or hide the changeset-by-changeset panel as the
        /// diff mode changes.
        /// </summary>
        public interface IView
        {
            void ShowChangesetByChangesetPanelIfNeeded();
            void HideChangesetByChangesetPanelIfNeeded();
            void RestoreEmbeddedDiffViewerOnExitingChangesetByChangesetMode();
        }
    }
}
