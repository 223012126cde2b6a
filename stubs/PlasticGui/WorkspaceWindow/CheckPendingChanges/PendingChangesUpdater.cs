// Stand-in for PlasticGui's pending changes updater: now and then when the workspace's files changed, and when asked,
// computes the workspace's status, shows or hides the pending changes notice and tells the check-in view to refresh
// unless it has unsaved edits.
using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Common.FsNodeReaders;
using Codice.Client.Common.Threading;

using PlasticGui.WorkspaceWindow.PendingChanges;

namespace PlasticGui.WorkspaceWindow.CheckPendingChanges
{
    public interface IPendingChangesView
    {
        bool HasUnsavedChanges(WorkspaceInfo wkInfo);
        void Refresh(WorkspaceInfo wkInfo, PendingChangesStatus pendingChangesStatus);
    }

    public class CalculatePendingChanges
    {
        public PendingChangesStatus Calculate(WorkspaceInfo wkInfo)
        {
            return new PendingChangesStatus(GetStatus.ForWorkspace(
                wkInfo, GetStatus.DefaultOptions(), PendingChangesOptions.GetMovedMatchingOptions()), null);
        }
    }

    public class PendingChangesUpdater : WorkspaceUpdater, IPendingChangesUpdater
    {
        public PendingChangesUpdater(
            WorkspaceInfo wkInfo,
            INewChangesInWk newChangesInWk,
            IPlasticTimerBuilder timerBuilder,
            IPendingChangesView pendingChangesView,
            CalculatePendingChanges calculatePendingChanges,
            IUpdatePendingChanges updatePendingChanges)
            : base(wkInfo, timerBuilder)
        {
            mNewChangesInWk = newChangesInWk;
            mPendingChangesView = pendingChangesView;
            mCalculatePendingChanges = calculatePendingChanges;
            mUpdatePendingChanges = updatePendingChanges;
        }

        protected override void CheckWorkspace(WorkspaceInfo wkInfo)
        {
            PendingChangesStatus status = mCalculatePendingChanges.Calculate(wkInfo);
            CheckPendingChanges.UpdateNotification(wkInfo, mUpdatePendingChanges, status);

            if (mPendingChangesView == null || mPendingChangesView.HasUnsavedChanges(wkInfo))
                return;

            mPendingChangesView.Refresh(wkInfo, status);
        }

        protected override bool HasToCheck()
        {
            return mNewChangesInWk == null || mNewChangesInWk.Detected();
        }

        readonly INewChangesInWk mNewChangesInWk;
        readonly IPendingChangesView mPendingChangesView;
        readonly CalculatePendingChanges mCalculatePendingChanges;
        readonly IUpdatePendingChanges mUpdatePendingChanges;
    }
}
