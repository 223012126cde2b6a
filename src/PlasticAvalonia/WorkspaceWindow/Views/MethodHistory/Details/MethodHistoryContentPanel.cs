/*
 * Hosts one diff viewer for the method history view and fills it in one of two ways.
 * ShowDifferences converts two method history revisions into history revisions and hands them to
 * the viewer, together with the repository, path and item id kept from construction.
 * LaunchDifferences first asks the controller whether a revision is ready, and also its parent
 * when it has one. It then gets the diff data from the controller and shows it. The viewer is
 * built in the constructor showing its no-items panel, ShowEmptyState returns it there, and
 * Dispose releases it.
 */
using System;

using Avalonia.Controls;

using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.Client.Common.Threading;
using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Common;

using CodiceApp.EventTracking;

using PlasticAvalonia.Diff;

using PlasticGui;
using PlasticGui.WorkspaceWindow.MethodHistory;

namespace PlasticAvalonia.WorkspaceWindow.Views.MethodHistory.Details
{
    internal class MethodHistoryContentPanel : Border
    {
        /// <summary>
        /// Stores the values later used to build diffs; the controller may be null, in which case
        /// LaunchDifferences does nothing.
        /// </summary>
        internal MethodHistoryContentPanel(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            Window parentWindow,
            string cmPath,
            long itemId,
            string methodName,
            string localPath,
            MethodHistoryController controller)
        {
            mRepSpec = repSpec;
            mCmPath = cmPath;
            mItemId = itemId;
            mMethodName = methodName;
            mLocalPath = localPath;

            mController = controller;

            BuildComponents(wkInfo, parentWindow);
        }

        /// <summary>
        /// Compares two given revisions of the file rather than one revision with its parent; the
        /// caller fixes the order, and each revision's parent id is looked up through the
        /// controller while it is converted.
        /// </summary>
        internal void ShowDifferences(
            MethodHistoryRevision firstRevision,
            MethodHistoryRevision secondRevision)
        {
            mDiffViewer.ShowDiffFromHistory(
                GetHistoryRevision(firstRevision),
                GetHistoryRevision(secondRevision),
                mRepSpec,
                mCmPath,
                mItemId);
        }

        internal void LaunchDifferences(
            MethodHistoryRevision revision,
            bool bFullFileDifferences)
        {
            // Without a controller neither readiness nor diff data can be obtained, so the request
            // is dropped without any change to the viewer.
            if (mController == null)
                return;

            try
            {
                // The selected revision is checked with true as second argument and its parent
                // further down with false; a not-ready answer from either returns early and leaves
                // the viewer showing what it showed before.
                if (!mController.IsRevisionReady(revision, true, bFullFileDifferences))
                {
                    return;
                }

                MethodHistoryRevision parentRevision = null;

                // A parent id of -1 marks a revision without parent; then parentRevision stays
                // null and EnableDifferences receives null as the parent.
                if (revision.Revision.ParentId != -1)
                {
                    parentRevision = mController.GetParent(revision);

                    if (!mController.IsRevisionReady(parentRevision, false, bFullFileDifferences))
                    {
                        return;
                    }
                }

                EnableDifferences(revision, parentRevision, bFullFileDifferences);
            }
            catch (Exception ex)
            {
                // Failures in the controller calls are reported through the shared handler instead
                // of propagating out of this method.
                ExceptionsHandler.HandleException(ex);
            }
        }

        internal void ShowEmptyState()
        {
            mDiffViewer.ShowNoItemsSelectedPanel(false);
        }

        internal void Dispose()
        {
            mDiffViewer.Dispose();
        }

        /// <summary>
        /// Copies the fields the diff viewer needs into a new HistoryRevision. ParentRevisionId
        /// comes from the controller's parent lookup and is -1 when that returns null: a revision
        /// with id 12 and no parent yields Id 12 and ParentRevisionId -1.
        /// </summary>
        HistoryRevision GetHistoryRevision(MethodHistoryRevision methodHistoryRevision)
        {
            var historRevision = new HistoryRevision();
            MethodHistoryRevision parentRevision = mController.GetParent(methodHistoryRevision);
            historRevision.ParentRevisionId = parentRevision != null ? parentRevision.Revision.Id : -1;
            historRevision.BranchId = methodHistoryRevision.Revision.BranchId;
            historRevision.ChangeSet = methodHistoryRevision.Revision.Changeset;
            historRevision.Comment = methodHistoryRevision.Revision.Comment;
            historRevision.Size = methodHistoryRevision.Revision.Size;
            historRevision.Type = methodHistoryRevision.Revision.Type;
            historRevision.GUID = methodHistoryRevision.Revision.GUID;
            historRevision.Id = methodHistoryRevision.Revision.Id;
            historRevision.RepId = methodHistoryRevision.Revision.RepId;
            historRevision.Owner = methodHistoryRevision.Revision.Owner;
            historRevision.Hash = methodHistoryRevision.Revision.Hash;

            return historRevision;
        }

        void EnableDifferences(
            MethodHistoryRevision rev,
            MethodHistoryRevision parent,
            bool bFullFileDifferences)
        {
            DiffViewerData diffViewerData = mController.GetDiffInfo(
                rev, parent, bFullFileDifferences,
                mLocalPath, mMethodName);

            // The delegate computes the cloud organization from the repository spec only when the
            // viewer invokes it, not here.
            diffViewerData.GetCloudOrganization = () => GetCloudOrganization.FromRepSpec(mRepSpec);
            mDiffViewer.ShowData(diffViewerData);
        }

        void BuildComponents(WorkspaceInfo wkInfo, Window parentWindow)
        {
            mDiffViewer = new DiffViewer(
                wkInfo,
                new BranchResolver(),
                parentWindow,
                null,
                null,
                null,
                null,
                null,
                false,
                null);

            // The viewer starts in its no-items state, so the panel shows that view before the
            // first selection arrives.
            mDiffViewer.ShowNoItemsSelectedPanel(false);

            Child = mDiffViewer;
        }

        /// <summary>
        /// Not readonly because it is assigned in BuildComponents, and C# allows readonly fields to
        /// be assigned only in a constructor or initializer.
        /// </summary>
        DiffViewer mDiffViewer;

        readonly RepositorySpec mRepSpec;
        readonly string mCmPath;
        readonly long mItemId;
        readonly string mMethodName;
        readonly string mLocalPath;
        readonly MethodHistoryController mController;
    }
}
