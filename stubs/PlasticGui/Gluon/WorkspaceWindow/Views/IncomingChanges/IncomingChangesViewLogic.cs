// Stand-in for Gluon's incoming changes view logic: the branch head's changes newer than the workspace from the local
// store, the checked ones, their update to the branch head (local changes kept) and the merge of file conflicts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.FsNodeReaders;
using Codice.Client.Common.Threading;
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
            void Update(WorkspaceInfo wkInfo, string branchName, List<string> serverPaths);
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
                Store.Open().ApplyLocalChanges(wkInfo);
            }
        }

        public class OutOfDateItemsOperations : IOutOfDateItemsOperations
        {
            void IOutOfDateItemsOperations.Update(WorkspaceInfo wkInfo, string branchName, List<string> serverPaths)
            {
                Store.Open().UpdateItems(wkInfo, branchName, serverPaths);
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

                if (changes.Count == 0)
                    mSolvedConflicts.Clear();

                mView.UpdateData(
                    mTree,
                    new List<ErrorMessage>(),
                    PlasticLocalization.GetString(PlasticLocalization.Name.UpdateButton),
                    BuildConflictsLabelData(changes),
                    PlasticLocalization.GetString(PlasticLocalization.Name.ChangesToApply, changes.Count));
            }
            catch (Exception ex)
            {
                mDisplayException(ex);
            }
        }

        public void AutoRefresh(DateTime scheduledTime)
        {
            try
            {
                if (mTree == null || Signature(IncomingChangesTree.Calculate(mWkInfo)) != Signature(mTree))
                    Refresh();
            }
            catch (Exception ex)
            {
                mDisplayException(ex);
            }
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
            UpdateToHead(() =>
            {
                mApplyWorkspaceLocalChanges.Apply(mWkInfo);
                mOutOfDateItemsOperations.Update(
                    mWkInfo, mGetWorkingBranch.GetWorkingBranch(mWkInfo).Name, GetPaths(changes));
            }, afterProcessMerges);
        }

        public void ProcessMergesForConflicts(
            MergeContributorType contributorType,
            IToolLauncher toolLauncher,
            List<IncomingChangeInfo> conflicts,
            object extendedMergeInfo,
            object mergeViewOptions,
            Action afterProcessMerges)
        {
            string branchName = mGetWorkingBranch.GetWorkingBranch(mWkInfo).Name;
            List<string> solved = new List<string>();
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            waiter.Execute(
                () => solved.AddRange(ResolveIncomingConflicts.Run(
                    mWkInfo, branchName, contributorType, toolLauncher, conflicts)),
                () => UpdateToHead(() => AddSolvedConflicts(solved, waiter.Exception), afterProcessMerges));
        }

        public void Cancel()
        {
            mView.HideCancelButton();
        }

        void UpdateToHead(Action update, Action afterProcessMerges)
        {
            try
            {
                update();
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

        void AddSolvedConflicts(List<string> solved, Exception exception)
        {
            mSolvedConflicts.UnionWith(solved);

            if (exception != null)
                ExceptionDispatchInfo.Throw(exception);
        }

        PendingConflictsLabelData BuildConflictsLabelData(List<IncomingChangeInfo> changes)
        {
            List<string> pending = changes
                .Where(change => change.CategoryType == IncomingChangeCategory.Type.FileConflicts)
                .Select(change => change.GetPath())
                .ToList();

            PendingConflictsLabelData result = new PendingConflictsLabelData();
            result.HasPendingConflicts = pending.Count > 0;
            result.PendingConflictsOfTotalText = string.Format(
                "{0}/{1}", pending.Count, pending.Union(mSolvedConflicts).Count());
            result.PendingConflictsLabelText = PlasticLocalization.GetString(PlasticLocalization.Name.PendingConflicts);
            return result;
        }

        static string Signature(IncomingChangesTree tree)
        {
            return string.Join("\n", tree.GetChanges().Select(change => string.Format(
                "{0} {1} {2}", change.CategoryType, change.GetPath(), change.GetRevision().Id)));
        }

        static List<string> GetPaths(List<IncomingChangeInfo> changes)
        {
            return changes
                .SelectMany(change => new[] { change.GetPath(), change.GetSourcePath() })
                .Where(path => path != null)
                .Distinct()
                .ToList();
        }

        IncomingChangesTree mTree;

        readonly HashSet<string> mSolvedConflicts = new HashSet<string>();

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
