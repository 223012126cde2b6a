/*
 * Shows one detail view at a time for the selected history entry by swapping this border's single
 * child between a diff viewer, an annotate view and a move details panel. The diff viewer is built
 * in the constructor and is reused for the empty state and for the notice about a removed entry.
 * The other two views are created on first use and then reused. The owner must call Dispose to
 * release the diff viewer and any annotate view.
 */
using Avalonia.Controls;

using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Annotate;
using PlasticGui.WorkspaceWindow.Diff;

using PlasticAvalonia.WorkspaceWindow.Views.Annotate;
using PlasticAvalonia.Diff;
using Codice.Client.Common;
using Codice.Client.BaseCommands.Differences;
using PlasticAvalonia.Ui;

namespace PlasticAvalonia.WorkspaceWindow.Views.History.Details
{
    internal class HistoryContentPanel : Border
    {
        internal AnnotateControl AnnotateControl { get { return mAnnotateControl; } }
        internal DiffViewer DiffViewer { get { return mDiffViewer; } }

        /// <summary>
        /// Stores every dependency before building components. The diff viewer is created right
        /// away, while the annotate view is built later from these fields.
        /// </summary>
        internal HistoryContentPanel(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            Window parentWindow,
            string cmPath,
            long itemId,
            NotifyStatusBar notifyStatusBar,
            OverlappedView overlappedView,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows)
        {
            mWkInfo = wkInfo;
            mRepSpec = repSpec;
            mParentWindow = parentWindow;
            mCmPath = cmPath;
            mItemId = itemId;
            mNotifyStatusBar = notifyStatusBar;
            mOverlappedView = overlappedView;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mShelvedChangesUpdater = shelvedChangesUpdater;
            mWorkspaceWindow = workspaceWindow;
            mRefreshView = refreshView;
            mRegisterDiffWindows = registerDiffWindows;
            BuildComponents(wkInfo, parentWindow);
        }

        /// <summary>
        /// The first call creates the annotate view for the revision derived from historyRevision
        /// and mItemId, hides its toolbar buttons and loads it with Refresh(false). Later calls
        /// reuse that view and pass fresh AnnotateViewParams for the new revision. In both paths
        /// the view becomes the child before its refresh starts.
        /// </summary>
        internal void ShowAnnotate(HistoryRevision historyRevision)
        {
            if (mAnnotateControl == null)
            {
                mAnnotateControl = new AnnotateControl(
                    mWkInfo, mParentWindow, mRepSpec,
                    DiffViewEntryHistoryRevisionAdapter.BuildRevisionInfo(historyRevision, mItemId),
                    mOverlappedView, null, mCmPath, null,
                    mNotifyStatusBar, null,
                    mPendingChangesUpdater,
                    mIncomingChangesUpdater,
                    mShelvedChangesUpdater,
                    mWorkspaceWindow,
                    mRefreshView,
                    mRegisterDiffWindows);

                mAnnotateControl.HideToolbarButtons();

                SetCurrentControl(mAnnotateControl);

                mAnnotateControl.Refresh(false);
                return;
            }

            SetCurrentControl(mAnnotateControl);

            mAnnotateControl.Refresh(new AnnotateViewParams(
                mRepSpec, DiffViewEntryHistoryRevisionAdapter.BuildRevisionInfo(historyRevision, mItemId),
                mCmPath, null), false);
        }

        /// <summary>
        /// Loads the diff between the two revisions into the shared diff viewer, then makes the
        /// viewer the child if it isn't already.
        /// </summary>
        internal void ShowDifferences(HistoryRevision firstRevision, HistoryRevision secondRevision)
        {
            mDiffViewer.ShowDiffFromHistory(firstRevision, secondRevision, mRepSpec, mCmPath, mItemId);
            SetCurrentControl(mDiffViewer);
        }

        /// <summary>
        /// The move details panel is built once and refilled with each call's data.
        /// </summary>
        internal void ShowMoveRealizationInfo(MoveRealizationInfo moveRealizationInfo)
        {
            if (mMoveRealizationInfoPanel == null)
            {
                mMoveRealizationInfoPanel = new MoveRealizationInfoDetailsPanel();
            }

            mMoveRealizationInfoPanel.SetData(moveRealizationInfo);
            SetCurrentControl(mMoveRealizationInfoPanel);
        }

        /// <summary>
        /// Shows a removed entry as a localized notice inside the diff viewer rather than in a
        /// separate panel.
        /// </summary>
        internal void ShowRemoveRealizationInfo()
        {
            mDiffViewer.ShowMessage(PlasticLocalization.GetString(
                PlasticLocalization.Name.DeletedRevisionSelected));
            SetCurrentControl(mDiffViewer);
        }

        internal void ShowEmptyState()
        {
            mDiffViewer.ShowNoItemsSelectedPanel(true);
            SetCurrentControl(mDiffViewer);
        }

        /// <summary>
        /// Disposes the diff viewer, which exists from construction, and the annotate view only if
        /// ShowAnnotate ever built it.
        /// </summary>
        internal void Dispose()
        {
            mDiffViewer.Dispose();
            mAnnotateControl?.Dispose();
        }

        /// <summary>
        /// Assigns Child only when the control differs from the current one, so repeated calls
        /// leave the current child in place. Before any Show call Child is null, so the first call
        /// assigns.
        /// </summary>
        void SetCurrentControl(Control control)
        {
            if (control.Equals(Child))
                return;

            Child = control;
        }

        /// <summary>
        /// The diff viewer gets the workspace, a new BranchResolver and the parent window, with the
        /// other arguments null or false. It starts on its no-items panel, which is what appears
        /// once a Show call makes it the child.
        /// </summary>
        void BuildComponents(WorkspaceInfo wkInfo, Window parentWindow)
        {
            mDiffViewer = new DiffViewer(
                wkInfo, new BranchResolver(), parentWindow,
                null, null, null, null, null, false, null);

            mDiffViewer.ShowNoItemsSelectedPanel(true);
        }

        DiffViewer mDiffViewer;

        /// <summary>
        /// Null until ShowMoveRealizationInfo first runs.
        /// </summary>
        MoveRealizationInfoDetailsPanel mMoveRealizationInfoPanel;

        /// <summary>
        /// Null until ShowAnnotate first runs, which is why Dispose checks it.
        /// </summary>
        AnnotateControl mAnnotateControl;

        readonly WorkspaceInfo mWkInfo;
        readonly RepositorySpec mRepSpec;
        readonly string mCmPath;
        readonly long mItemId;
        readonly Window mParentWindow;
        readonly NotifyStatusBar mNotifyStatusBar;
        readonly OverlappedView mOverlappedView;
        readonly IPendingChangesUpdater mPendingChangesUpdater;
        readonly IIncomingChangesUpdater mIncomingChangesUpdater;
        readonly IShelvedChangesUpdater mShelvedChangesUpdater;
        readonly IWorkspaceWindow mWorkspaceWindow;
        readonly IRefreshView mRefreshView;
        readonly IRegisterDiffWindows mRegisterDiffWindows;
    }
}
