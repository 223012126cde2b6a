/*
 * Shows the details of the item selected in a history view: a header panel with properties,
 * comment and a Diff/Annotate selector, above a content panel. A new selection arrives through
 * IShowDetails.ShowDetails and a selector change through IModeChangeListener.OnModeChanged. Both
 * lead to OnSelectionChanged, which picks what to show from the selection count and the type of
 * each object. Both child panels start hidden, and Show turns them on once there is something to
 * display. A single revision is compared with its parent, which IGetHistoryRevision looks up by
 * id.
 */
using System.Collections.Generic;

using Avalonia.Controls;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Common.GameUI;

using PlasticAvalonia.WorkspaceWindow.Views.Properties.Header;

using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Diff;

namespace PlasticAvalonia.WorkspaceWindow.Views.History.Details
{
    /// <summary>
    /// The class implements both callbacks itself, and BuildComponents passes this to the header
    /// panel as its mode listener.
    /// </summary>
    internal class HistoryDetailsPanel : DockPanel, HistoryDetailsPanel.IShowDetails,
        HistoryHeaderPanel.IModeChangeListener
    {
        internal HistoryHeaderPanel HeaderPanel { get { return mHeaderPanel; } }
        internal HistoryContentPanel ContentPanel { get { return mContentPanel; } }

        internal HistoryDetailsPanel(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            Window parentWindow,
            string cmPath,
            long itemId,
            Ui.NotifyStatusBar notifyStatusBar,
            PropertiesHeaderTitlePanel.ILaunchDiffs launchDiffs,
            IGetHistoryRevision getHistoryRevision,
            OverlappedView overlappedView,
            PlasticGui.WorkspaceWindow.IPendingChangesUpdater pendingChangesUpdater,
            PlasticGui.WorkspaceWindow.IIncomingChangesUpdater incomingChangesUpdater,
            PlasticGui.WorkspaceWindow.IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows)
        {
            // Kept so that a single selected revision can be paired with its parent revision in
            // ShowHistoryRevisionDetails.
            mGetHistoryRevision = getHistoryRevision;

            BuildComponents(
                wkInfo, repSpec, parentWindow, cmPath, itemId, notifyStatusBar,
                launchDiffs, overlappedView,
                pendingChangesUpdater, incomingChangesUpdater, shelvedChangesUpdater,
                workspaceWindow, refreshView,
                registerDiffWindows);
        }

        /// <summary>
        /// This is a plain method, so the owner must call it to release the header and content
        /// panels.
        /// </summary>
        internal void Dispose()
        {
            mHeaderPanel.Dispose();
            mContentPanel.Dispose();
        }

        /// <summary>
        /// The list reference is stored rather than copied, so a later mode change re-renders this
        /// same selection.
        /// </summary>
        void HistoryDetailsPanel.IShowDetails.ShowDetails(
            System.Collections.Generic.List<RepObjectInfo> selection)
        {
            mSelection = selection;
            OnSelectionChanged();
        }

        /// <summary>
        /// The header raises this when the user switches between Diff and Annotate. Running the
        /// same dispatch again makes the content panel follow the new segment.
        /// </summary>
        void HistoryHeaderPanel.IModeChangeListener.OnModeChanged()
        {
            OnSelectionChanged();
        }

        void Show()
        {
            // Read before visibility changes. A layout pass is forced only when the header was
            // hidden, for example after ShowEmptySelection.
            bool bNeedsLayoutForHeader = !mHeaderPanel.IsVisible;

            mHeaderPanel.IsVisible = true;
            mContentPanel.IsVisible = true;

            if (bNeedsLayoutForHeader)
                mHeaderPanel.UpdateLayout();
        }

        void OnSelectionChanged()
        {
            if (mSelection.Count == 0)
            {
                ShowEmptySelection();
                return;
            }

            // Exactly two revisions are ordered by Id, with the lower Id passed first. Example:
            // for a selection of [Id 57, Id 12], bIsFirstAfterSecond is true, so first is 12 and
            // second is 57.
            if (mSelection.Count == 2)
            {
                HistoryRevision firstHistoryRevision = mSelection[0] as HistoryRevision;
                HistoryRevision secondHistoryRevision = mSelection[1] as HistoryRevision;

                // If either of the two items is not a HistoryRevision, the code falls through and
                // only the last selected item is shown.
                if (firstHistoryRevision != null && secondHistoryRevision != null)
                {
                    bool bIsFirstAfterSecond = firstHistoryRevision.Id > secondHistoryRevision.Id;

                    ShowMultiSelectionHistoryRevisionDetails(
                        bIsFirstAfterSecond ? secondHistoryRevision : firstHistoryRevision,
                        bIsFirstAfterSecond ? firstHistoryRevision : secondHistoryRevision);
                    return;
                }
            }

            // With one item, three or more items, or a mixed pair, only the last element decides
            // what is shown. An object of none of the three handled types leaves the panels as
            // they were.
            RepObjectInfo lastSelectedRepObjectInfo = mSelection[mSelection.Count - 1];

            HistoryRevision historyRevision = lastSelectedRepObjectInfo as HistoryRevision;

            if (historyRevision != null)
            {
                ShowHistoryRevisionDetails(historyRevision);
                return;
            }

            MoveRealizationInfo moveInfo = lastSelectedRepObjectInfo as MoveRealizationInfo;

            if (moveInfo != null)
            {
                ShowMoveRealizationDetails(moveInfo);
                return;
            }

            RemovedRealizationInfo removedInfo = lastSelectedRepObjectInfo as RemovedRealizationInfo;
            if (removedInfo != null)
            {
                ShowRemoveRealizationDetails(removedInfo);
                return;
            }
        }

        void ShowEmptySelection()
        {
            mHeaderPanel.Hide();
            mContentPanel.ShowEmptyState();
        }

        void ShowMultiSelectionHistoryRevisionDetails(
            HistoryRevision firstRevision, HistoryRevision secondRevision)
        {
            Show();

            // The header describes the second revision: the higher Id for a pair, or the selected
            // revision itself for a single selection.
            mHeaderPanel.SetHistoryRevision(secondRevision);

            ShowHistoryRevisionsOnContentPanel(firstRevision, secondRevision);
        }

        void ShowHistoryRevisionDetails(HistoryRevision historyRevision)
        {
            // The parent, looked up by ParentRevisionId, becomes the left side. A single selection
            // therefore shows what that revision changed.
            ShowMultiSelectionHistoryRevisionDetails(
                mGetHistoryRevision.FromId(historyRevision.ParentRevisionId),
                historyRevision);
        }

        void ShowMoveRealizationDetails(MoveRealizationInfo moveRealizationInfo)
        {
            Show();

            mHeaderPanel.SetMoveRealizationInfo(moveRealizationInfo);
            mContentPanel.ShowMoveRealizationInfo(moveRealizationInfo);
        }

        void ShowRemoveRealizationDetails(RemovedRealizationInfo removedRealizationInfo)
        {
            Show();

            mHeaderPanel.SetRemovedRealizationInfo(removedRealizationInfo);
            // No data is passed for a removed item; only the header shows its properties and
            // comment.
            mContentPanel.ShowRemoveRealizationInfo();
        }

        void ShowHistoryRevisionsOnContentPanel(
            HistoryRevision firstRevision, HistoryRevision secondRevision)
        {
            // The segment is kept by the header and starts at DIFF_SEGMENT. Diff compares both
            // revisions, while Annotate uses only the second one.
            if (mHeaderPanel.SelectedSegment == HistoryHeaderPanel.DIFF_SEGMENT)
            {
                mContentPanel.ShowDifferences(
                    firstRevision, secondRevision);
                return;
            }

            mContentPanel.ShowAnnotate(secondRevision);
        }

        void BuildComponents(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            Window parentWindow,
            string cmPath,
            long itemId,
            Ui.NotifyStatusBar notifyStatusBar,
            PropertiesHeaderTitlePanel.ILaunchDiffs launchDiffs,
            OverlappedView overlappedView,
            PlasticGui.WorkspaceWindow.IPendingChangesUpdater pendingChangesUpdater,
            PlasticGui.WorkspaceWindow.IIncomingChangesUpdater incomingChangesUpdater,
            PlasticGui.WorkspaceWindow.IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows)
        {
            Background = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.DiffHeader_Background);

            mContentPanel = new HistoryContentPanel(
                wkInfo, repSpec, parentWindow, cmPath,
                itemId, notifyStatusBar, overlappedView,
                pendingChangesUpdater, incomingChangesUpdater, shelvedChangesUpdater,
                workspaceWindow, refreshView,
                registerDiffWindows);

            // Passing this makes the header call OnModeChanged when its selected segment changes.
            mHeaderPanel = new HistoryHeaderPanel(repSpec, this, launchDiffs);

            // Both panels stay hidden until the first non-empty selection is shown.
            mHeaderPanel.IsVisible = false;
            mContentPanel.IsVisible = false;

            this.AddChildren(mHeaderPanel, null, mContentPanel);
        }

        HistoryHeaderPanel mHeaderPanel;
        HistoryContentPanel mContentPanel;

        /// <summary>
        /// Starts empty, so an OnModeChanged that comes before any ShowDetails takes the
        /// empty-selection branch instead of hitting a null list.
        /// </summary>
        List<RepObjectInfo> mSelection = new List<RepObjectInfo>();

        readonly IGetHistoryRevision mGetHistoryRevision;

        /// <summary>
        /// Resolves a revision from its id. The details panel uses it to fetch the parent of a
        /// single selected revision.
        /// </summary>
        internal interface IGetHistoryRevision
        {
            HistoryRevision FromId(long revisionId);
        }

        internal interface IShowDetails
        {
            void ShowDetails(List<RepObjectInfo> selection);
        }
    }
}
