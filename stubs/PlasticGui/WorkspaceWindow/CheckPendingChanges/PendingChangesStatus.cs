// Stand-in for PlasticGui's pending changes check: the status of a workspace's pending changes.
using Codice.Client.BaseCommands;

namespace PlasticGui.WorkspaceWindow.CheckPendingChanges
{
    public class PendingChangesStatus
    {
        public WorkspaceStatusResult WorkspaceStatusResult { get; }

        public PendingChangesStatus(WorkspaceStatusResult workspaceStatusResult, object shelvedChanges)
        {
            WorkspaceStatusResult = workspaceStatusResult;
        }
    }

    public static class CheckPendingChanges
    {
        public static void UpdateNotification(
            Codice.CM.Common.WorkspaceInfo wkInfo,
            IUpdatePendingChanges updatePendingChanges,
            PendingChangesStatus pendingChangesStatus)
        {
            if (updatePendingChanges == null)
                return;

            if (pendingChangesStatus.WorkspaceStatusResult.Changes.Count == 0)
            {
                updatePendingChanges.Hide(wkInfo);
                return;
            }

            updatePendingChanges.Show(wkInfo, pendingChangesStatus);
        }
    }
}
