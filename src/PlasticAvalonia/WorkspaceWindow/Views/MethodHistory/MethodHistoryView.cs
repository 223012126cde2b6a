/*
 * Shows the history of one method in a side view laid over the workspace window, with a revision
 * list on the left and a details panel on the right. The constructor sets up
 * MethodHistoryController, builds the panels, asks the controller to refresh and starts a 200 ms
 * timer. Each tick moves whatever revisions the controller has prepared into mItemsList and
 * rebuilds the list. Once the controller reports completion, the tick updates the Load More button
 * and stops the timer. Refresh and LoadRevisions restart the same timer. Dispose, reached from the
 * header's close action or Escape, tears everything down and shows the main view again.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.Utils;

using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.MethodHistory;

using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.MethodHistory.List;
using PlasticAvalonia.WorkspaceWindow.Views.MethodHistory.Details;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.Details;

using AppUiFramework;
using AppUiFramework.Theme;
using AppUiFramework.ControlBuilder;

namespace PlasticAvalonia.WorkspaceWindow.Views.MethodHistory
{
    internal class MethodHistoryView : DockPanel,
        MethodHistoryHeaderPanel.ILaunchDiffs,
        ToolbarPanel.IRevisionLoader,
        IRefreshableView,
        IDisposable
    {
        internal DetailsViewHeader Header { get { return mHeader; } }

        internal MethodHistoryView(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            Window window,
            RevisionInfo revInfo,
            string cmPath,
            string localPath,
            int lineNumber,
            int columnNumber,
            NotifyStatusBar notifyStatusBar,
            OverlappedView overlappedView,
            IRegisterDiffWindows registerDiffWindows,
            IRefreshView refreshView,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow)
        {
            mWkInfo = wkInfo;
            mOverlappedView = overlappedView;
            mRepSpec = repSpec;
            mSelectedRevisionId = revInfo.Id;
            mRegisterDiffWindows = registerDiffWindows;
            mRefreshView = refreshView;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mShelvedChangesUpdater = shelvedChangesUpdater;
            mWorkspaceWindow = workspaceWindow;

            Codice.Client.Common.EventTracking.TrackFeatureUseEvent.For(repSpec, "method history");

            // The view info carries only the file name of cmPath, while the full cmPath still goes
            // to the details panel through BuildComponents. The revision spec is resolved from
            // revInfo, and its checked-out flag is passed along.
            MethodHistoryController.ViewInfo viewInfo = new MethodHistoryController.ViewInfo(
                mWkInfo,
                System.IO.Path.GetFileName(cmPath),
                localPath,
                repSpec,
                RevisionSpecResolver.GetRevSpecBasedOnId(repSpec, revInfo),
                lineNumber,
                columnNumber,
                revInfo.CheckedOut);

            // Called before BuildComponents reads the controller's DeclarationName for the title,
            // and before Refresh starts loading into panels that by then exist.
            mController.Initialize(viewInfo);

            BuildComponents(
                wkInfo, repSpec, window, cmPath, revInfo.ItemId,
                notifyStatusBar, mController.DeclarationName, viewInfo.Path, mController,
                out mHeader, out mDetailsPanel, out mListPanel, out mProgressControls);

            mController.Refresh();

            // The view polls the controller on this timer instead of receiving callbacks.
            // TimerTickDelegate stops the timer once loading completes or fails.
            mPlasticTimer = ThreadWaiter.GetTimer(TIMER_INTERVAL, TimerTickDelegate);
            mPlasticTimer.Start();
        }

        /// <summary>
        /// Each tick stops on a controller exception, takes the next prepared batch, annotates and
        /// stores it, redraws the list, and finishes only when the controller has completed.
        /// </summary>
        void TimerTickDelegate()
        {
            if (CheckException())
                return;

            List<MethodHistoryRevision> revisionsBatch =
                mController.GetPreparedRevisions();

            // A null batch means nothing new is ready yet; the timer keeps running and the next
            // tick tries again.
            if (revisionsBatch == null)
                return;

            foreach (MethodHistoryRevision methodRevision in revisionsBatch)
            {
                // The status text of each revision is computed against the parent revision that
                // the controller returns for it.
                methodRevision.StatusString = GetMethodStatus.GetStatusString(
                    methodRevision, mController.GetParent(methodRevision));

                // Keyed by revision id, so a revision delivered again replaces its earlier entry
                // instead of adding a duplicate row, and Count stays the number of distinct
                // revisions.
                mItemsList[methodRevision.Revision.Id] = methodRevision;
            }

            UpdateListView();

            // Until the controller has completed, the timer keeps ticking and the button is left
            // as it is.
            if (!mController.HasCompleted())
                return;

            // Load More stays enabled only while the controller has not finished. The label is the
            // localized MethodVersionsFound text filled with the number loaded and TotalRevs, for
            // example 25 and 60.
            mListPanel.ToolbarPanel.LoadMoreButton.IsEnabled = !mController.HasFinished();

            ((Button)mListPanel.ToolbarPanel.LoadMoreButton).Content = string.Format(
                PlasticLocalization.GetString(PlasticLocalization.Name.MethodVersionsFound),
                mItemsList.Count,
                mController.TotalRevs);

            mPlasticTimer.Stop();
        }

        /// <summary>
        /// Rebuilds the whole list from every stored revision and the current state of the two
        /// toolbar check options. It also passes the id of the revision the view was opened for.
        /// </summary>
        void UpdateListView()
        {
            MethodHistoryRevisionList revisions = new MethodHistoryRevisionList(
                mWkInfo?.ClientPath, mRepSpec, mItemsList.Values.ToList(),
                mListPanel.ToolbarPanel.IsContainsMethodChecked,
                mListPanel.ToolbarPanel.IsMethodDiffChecked);

            mListPanel.UpdateData(revisions, mSelectedRevisionId);
        }

        /// <summary>
        /// Returns true when the controller has failed. The timer is stopped and the controller
        /// disposed before the exception goes to ExceptionsHandler, so no later tick uses the
        /// controller.
        /// </summary>
        bool CheckException()
        {
            Exception ex = mController.Exception;

            if (ex == null)
                return false;

            mPlasticTimer.Stop();
            mController.Dispose();

            ExceptionsHandler.HandleException(mController.Exception);
            return true;
        }

        /// <summary>
        /// Stops the timer first so no tick runs against disposed panels or a disposed controller.
        /// It then unregisters the view and gives the overlapped area back to the main view before
        /// disposing the children.
        /// </summary>
        void IDisposable.Dispose()
        {
            mPlasticTimer.Stop();

            mWorkspaceWindow?.UnregisterView(ViewType.MethodHistoryView, this, this, null);

            mOverlappedView.ShowMainView();

            mHeader.Dispose();
            mListPanel.Dispose();
            mDetailsPanel.Dispose();

            mController.Dispose();
        }

        /// <summary>
        /// Restarts the timer that the previous load stopped, so the new results get polled.
        /// </summary>
        void IRefreshableView.Refresh()
        {
            mController.Refresh();
            mPlasticTimer.Start();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // Escape closes the whole side view, the same as the header's close action.
            if (e.Key == Key.Escape)
            {
                CloseSubview();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Ignored while the controller has not completed, so a second request cannot start over a
        /// running one. Otherwise it asks for more revisions and restarts polling.
        /// </summary>
        void ToolbarPanel.IRevisionLoader.LoadRevisions()
        {
            if (!mController.HasCompleted())
                return;

            mController.PrepareRevisions();
            mPlasticTimer.Start();
        }

        void MethodHistoryHeaderPanel.ILaunchDiffs.LaunchBranchDiffs(BranchInfo branchInfo)
        {
            DiffWindow.LaunchBranchDiffs(
                mWkInfo, mRepSpec, mRegisterDiffWindows, mRefreshView,
                mPendingChangesUpdater, mIncomingChangesUpdater,
                mShelvedChangesUpdater, mWorkspaceWindow,
                branchInfo);
        }

        void MethodHistoryHeaderPanel.ILaunchDiffs.LaunchChangesetDiffs(long changesetId)
        {
            DiffWindow.LaunchChangesetDiffs(
                mWkInfo, mRepSpec, mRegisterDiffWindows, mRefreshView,
                mPendingChangesUpdater, mIncomingChangesUpdater,
                mShelvedChangesUpdater, mWorkspaceWindow,
                changesetId);
        }

        /// <summary>
        /// Shows differences for the list's current selection.
        /// </summary>
        void MethodHistoryHeaderPanel.ILaunchDiffs.LaunchDifferences()
        {
            mListPanel.MethodHistoryList.ShowDetails();
        }

        /// <summary>
        /// Rebuilds the list from the revisions already held, without asking the controller for
        /// more.
        /// </summary>
        void ToolbarPanel.IRevisionLoader.UpdateRevisionsList()
        {
            UpdateListView();
        }

        void BuildComponents(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            Window parentWindow,
            string cmPath,
            long itemId,
            NotifyStatusBar notifyStatusBar,
            string methodName,
            string localPath,
            MethodHistoryController controller,
            out DetailsViewHeader detailsViewHeader,
            out MethodHistoryDetailsPanel detailsPanel,
            out MethodHistoryListPanel listPanel,
            out IProgressControls progressControls)
        {
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.PanelBackground);

            // The header title combines the method's declaration name with the local path, and its
            // close action disposes this view.
            detailsViewHeader = DetailsViewHeader.CreateForSideView(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.MethodHistoryDetailsViewTitle,
                    controller.DeclarationName,
                    localPath),
                CloseSubview,
                null,
                null,
                false);

            this.AddChildren(
                detailsViewHeader,
                null,
                BuildContentPanel(
                    wkInfo, repSpec, parentWindow, cmPath, itemId,
                    methodName, localPath, controller,
                    out detailsPanel, out listPanel));

            // Hands the Load More and options buttons and the details panel's full-differences
            // group to ProgressControlsForViews, together with the list's overlay control and the
            // status bar.
            progressControls = new ProgressControlsForViews(
                notifyStatusBar,
                listPanel.MethodHistoryList.OverlayProgressControl,
                new Control[]
                {
                    listPanel.ToolbarPanel.LoadMoreButton,
                    listPanel.ToolbarPanel.OptionsButton,
                    detailsPanel.HeaderPanel.FullDifferencesButtonGroup
                });
        }

        Control BuildContentPanel(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            Window parentWindow,
            string cmPath,
            long itemId,
            string methodName,
            string localPath,
            MethodHistoryController controller,
            out MethodHistoryDetailsPanel detailsPanel,
            out MethodHistoryListPanel listPanel)
        {
            Grid grid = new Grid();

            // The two star columns split the width left after the splitter in the ratio 0.24 to
            // 0.76. With 1000 units left, the list gets 240 and the details 760; the details
            // column never shrinks below 250.
            ColumnDefinition listColumn =
                new ColumnDefinition(new GridLength(DEFAULT_LIST_COLUMN_WIDTH_RATIO, GridUnitType.Star));

            ColumnDefinition detailsColumn =
                new ColumnDefinition(new GridLength(DEFAULT_DETAILS_COLUMN_WIDTH_RATIO, GridUnitType.Star));
            detailsColumn.MinWidth = DETAILS_COLUMN_MIN_WIDTH;

            grid.ColumnDefinitions.Add(listColumn);
            grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
            grid.ColumnDefinitions.Add(detailsColumn);

            // The details panel is created first because the list panel receives it. Both panels
            // also receive this view, which implements ILaunchDiffs and IRevisionLoader.
            detailsPanel = new MethodHistoryDetailsPanel(
                wkInfo,
                repSpec,
                parentWindow,
                cmPath,
                itemId,
                this,
                methodName,
                localPath,
                controller);

            listPanel = new MethodHistoryListPanel(
                repSpec,
                detailsPanel,
                this);

            GridSplitter verticalSplitter = Splitters.CreateVerticalSplitter();

            Grid.SetColumn(listPanel, LIST_PANEL_COLUMN_INDEX);
            Grid.SetColumn(verticalSplitter, SPLITTER_COLUMN_INDEX);
            Grid.SetColumn(detailsPanel, DETAILS_PANEL_COLUMN_INDEX);

            grid.Children.Add(listPanel);
            grid.Children.Add(verticalSplitter);
            grid.Children.Add(detailsPanel);

            return grid;
        }

        /// <summary>
        /// Closing the view means disposing it, and Dispose switches the overlapped view back to
        /// the main view.
        /// </summary>
        void CloseSubview()
        {
            ((IDisposable)this).Dispose();
        }

        readonly MethodHistoryController mController = new MethodHistoryController();

        /// <summary>
        /// Revisions loaded so far, keyed by revision id. Only TimerTickDelegate fills it and
        /// nothing here clears it, so entries from earlier loads remain across Refresh.
        /// </summary>
        readonly Dictionary<long, MethodHistoryRevision> mItemsList =
            new Dictionary<long, MethodHistoryRevision>();

        readonly DetailsViewHeader mHeader;
        readonly MethodHistoryListPanel mListPanel;
        readonly MethodHistoryDetailsPanel mDetailsPanel;
        readonly IProgressControls mProgressControls;

        readonly WorkspaceInfo mWkInfo;
        readonly OverlappedView mOverlappedView;
        readonly RepositorySpec mRepSpec;
        /// <summary>
        /// Id of the revision the view was opened for, passed on every list rebuild.
        /// </summary>
        readonly long mSelectedRevisionId;
        readonly IPlasticTimer mPlasticTimer;
        readonly IRegisterDiffWindows mRegisterDiffWindows;
        readonly IRefreshView mRefreshView;
        readonly IPendingChangesUpdater mPendingChangesUpdater;
        readonly IIncomingChangesUpdater mIncomingChangesUpdater;
        readonly IShelvedChangesUpdater mShelvedChangesUpdater;
        readonly IWorkspaceWindow mWorkspaceWindow;

        const int TIMER_INTERVAL = 200;

        const double DEFAULT_LIST_COLUMN_WIDTH_RATIO = 0.24;
        const double DEFAULT_DETAILS_COLUMN_WIDTH_RATIO = 0.76;
        const double DETAILS_COLUMN_MIN_WIDTH = 250;

        const int LIST_PANEL_COLUMN_INDEX = 0;
        const int SPLITTER_COLUMN_INDEX = 1;
        const int DETAILS_PANEL_COLUMN_INDEX = 2;
    }
}
