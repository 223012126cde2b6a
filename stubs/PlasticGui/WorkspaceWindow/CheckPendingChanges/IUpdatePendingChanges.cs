// Stand-in for PlasticGui's pending changes check: who is told that a workspace has pending changes or not.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.CheckPendingChanges
{
    public interface IUpdatePendingChanges
    {
        void Show(WorkspaceInfo wkInfo, PendingChangesStatus pendingChangesStatus);
        void Hide(WorkspaceInfo wkInfo);
    }
}
