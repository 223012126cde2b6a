// Stand-in for Gluon's incoming changes view logic: the branch head's changes newer than the workspace from the local
// store, the checked ones, and the update of the workspace to the branch head.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.FsNodeReaders;
using Codice.CM.Common;
using Codice.LocalStore;

using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;

using PlasticGui.Gluon.WorkspaceWindow.CheckIncomingChanges;
using PlasticGui.WorkspaceWindow;

namespace PlasticGui.Gluon.WorkspaceWindow.Views.IncomingChanges
{
    public class IncomingChangesViewLogic
    {
        public interface IIncomingChangesView
        {
            void UpdateData(
                IncomingChangesTree tree,
                List<ErrorMessage> errorMessages,
                string processMergesButtonText,
                PendingConflictsLabelData conflictsLabelData,
                string changesToApplySummaryText);
            void UpdatePendingConflictsLabel(PendingConflictsLabelData data);
            void UpdateSolvedFileConflicts(List<IncomingChangeInfo> solvedConflicts, IncomingChangeInfo currentConflict);
            void ShowMessage(string message, bool isErrorMessage);
            void HideMessage();
            void DisableProcessMergesButton();
            void ShowCancelButton();
            void HideCancelButton();
        }

        public interface IApplyWorkspaceLocalChanges
        {
            void Apply(WorkspaceInfo wkInfo);
        }

        public interface IOutOfDateItemsOperations
        {
            void Update(WorkspaceInfo wkInfo, string branchName);
        }

        public interface IGetWorkingBranch
        {
            BranchInfo GetWorkingBranch(WorkspaceInfo wkInfo);
        }

        public class PendingConflictsLabelData
        {
            public string PendingConflictsOfTotalText { get; set; }
            public bool HasPendingConflicts { get; set; }
            public string PendingConflictsLabelText { get; set; }
        }

        public class ApplyGluonWorkspaceLocalChanges : IApplyWorkspaceLocalChanges
        {
            void IApplyWorkspaceLocalChanges.Apply(WorkspaceInfo wkInfo)
            {
                Store.Open().GetWorkspaceChangeset(wkInfo);
            }
        }

        public class OutOfDateItemsOperations : IOutOfDateItemsOperations
        {
            void IOutOfDateItemsOperations.Update(WorkspaceInfo wkInfo, string branchName)
            {
                Store.Open().SwitchToBranch(wkInfo, branchName);
            }
        }

        public class GetWorkingBranch : IGetWorkingBranch
        {
            BranchInfo IGetWorkingBranch.GetWorkingBranch(WorkspaceInfo wkInfo)
            {
                return Store.Open().GetWorkingBranch(wkInfo);
            }
        }

        public class ResolveUserName
        {
        }

        public class ResolveChangeset
        {
        }

        public IncomingChangesViewLogic(
            WorkspaceInfo wkInfo,
            IRefreshView refreshView,
            IIncomingChangesView view,
            GuiMessage.IGuiMessage guiMessage,
            IProgressControls progressControls,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IUpdateIncomingChanges updateIncomingChanges,
            IUpdateProgress updateProgress,
            IUpdateReport updateReport,
            IApplyWorkspaceLocalChanges applyWorkspaceLocalChanges,
            IOutOfDateItemsOperations outOfDateItemsOperations,
            IGetWorkingBranch getWorkingBranch,
            ResolveUserName resolveUserName,
            ResolveChangeset resolveChangeset,
            INewChangesInWk newChangesInWk,
            Action<Exception> displayException)
        {
            mWkInfo = wkInfo;
            mRefreshView = refreshView;
            mView = view;
            mProgressControls = progressControls;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mUpdateIncomingChanges = updateIncomingChanges;
            mApplyWorkspaceLocalChanges = applyWorkspaceLocalChanges;
            mOutOfDateItemsOperations = outOfDateItemsOperations;
            mGetWorkingBranch = getWorkingBranch;
            mDisplayException = displayException;
        }

        public void Refresh()
        {
            try
            {
                mTree = IncomingChangesTree.Calculate(mWkInfo);
                List<IncomingChangeInfo> changes = mTree.GetChanges();

                mView.UpdateData(
                    mTree,
                    new List<ErrorMessage>(),
                    PlasticLocalization.GetString(PlasticLocalization.Name.UpdateButton),
                    BuildConflictsLabelData(changes),
                    string.Format("{0} changes to apply", changes.Count));
            }
            catch (Exception ex)
            {
                mDisplayException(ex);
            }
        }

        public void AutoRefresh(DateTime scheduledTime)
        {
            Refresh();
        }

        public List<IncomingChangeInfo> GetCheckedChanges()
        {
            if (mTree == null)
                return new List<IncomingChangeInfo>();

            return mTree.GetChanges().Where(change => change.IsChecked).ToList();
        }

        public void ProcessMergesForItems(
            List<IncomingChangeInfo> changes,
            IToolLauncher toolLauncher,
            object extendedMergeInfo,
            object mergeViewOptions,
            Action afterProcessMerges)
        {
            UpdateToHead(afterProcessMerges);
        }

        public void ProcessMergesForConflicts(
            MergeContributorType contributorType,
            IToolLauncher toolLauncher,
            List<IncomingChangeInfo> conflicts,
            object extendedMergeInfo,
            object mergeViewOptions,
            Action afterProcessMerges)
        {
            UpdateToHead(afterProcessMerges);
        }

        public void Cancel()
        {
            mView.HideCancelButton();
        }

        void UpdateToHead(Action afterProcessMerges)
        {
            try
            {
                mApplyWorkspaceLocalChanges.Apply(mWkInfo);
                mOutOfDateItemsOperations.Update(mWkInfo, mGetWorkingBranch.GetWorkingBranch(mWkInfo).Name);
                mProgressControls.HideProgress();

                CheckIncomingChanges.CheckIncomingChanges.ForWorkspace(mWkInfo, mUpdateIncomingChanges);
                mPendingChangesUpdater?.Update(DateTime.Now);
                mIncomingChangesUpdater?.Update(DateTime.Now);
                mRefreshView?.RefreshView(ViewType.WorkspaceExplorerView);

                Refresh();
                afterProcessMerges?.Invoke();
            }
            catch (Exception ex)
            {
                mDisplayException(ex);
            }
        }

        static PendingConflictsLabelData BuildConflictsLabelData(List<IncomingChangeInfo> changes)
        {
            int conflicts = changes.Count(change =>
                change.CategoryType == IncomingChangeCategory.Type.FileConflicts);

            PendingConflictsLabelData result = new PendingConflictsLabelData();
            result.HasPendingConflicts = conflicts > 0;
            result.PendingConflictsOfTotalText = string.Format("{0}/{0}", conflicts);
            result.PendingConflictsLabelText = "pending file conflicts";
            return result;
        }

        IncomingChangesTree mTree;

        readonly WorkspaceInfo mWkInfo;
        readonly IRefreshView mRefreshView;
        readonly IIncomingChangesView mView;
        readonly IProgressControls mProgressControls;
        readonly IPendingChangesUpdater mPendingChangesUpdater;
        readonly IIncomingChangesUpdater mIncomingChangesUpdater;
        readonly IUpdateIncomingChanges mUpdateIncomingChanges;
        readonly IApplyWorkspaceLocalChanges mApplyWorkspaceLocalChanges;
        readonly IOutOfDateItemsOperations mOutOfDateItemsOperations;
        readonly IGetWorkingBranch mGetWorkingBranch;
        readonly Action<Exception> mDisplayException;
    }
}
