// Stand-in for PlasticGui's pending changes updater: now and then, and when asked, tells the check-in view to refresh the workspace's pending changes unless it has unsaved edits.
using Codice.CM.Common;
using Codice.Client.Common.FsNodeReaders;
using Codice.Client.Common.Threading;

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
            return new PendingChangesStatus();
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
            mPendingChangesView = pendingChangesView;
            mCalculatePendingChanges = calculatePendingChanges;
            mUpdatePendingChanges = updatePendingChanges;
        }

        protected override void CheckWorkspace(WorkspaceInfo wkInfo)
        {
            PendingChangesStatus status = mCalculatePendingChanges.Calculate(wkInfo);
            mUpdatePendingChanges?.Show(wkInfo, status);

            if (mPendingChangesView == null || mPendingChangesView.HasUnsavedChanges(wkInfo))
                return;

            mPendingChangesView.Refresh(wkInfo, status);
        }

        readonly IPendingChangesView mPendingChangesView;
        readonly CalculatePendingChanges mCalculatePendingChanges;
        readonly IUpdatePendingChanges mUpdatePendingChanges;
    }
}
