// Stand-in for PlasticGui's workspace mode notification: what an update tells once the workspace may have changed mode.
namespace PlasticGui.WorkspaceWindow
{
    public interface IWorkspaceModeNotificationUpdater
    {
    }
}
