// Stand-in for PlasticGui's pending changes check: the status of a workspace's pending changes.
namespace PlasticGui.WorkspaceWindow.CheckPendingChanges
{
    public class PendingChangesStatus
    {
    }
}
