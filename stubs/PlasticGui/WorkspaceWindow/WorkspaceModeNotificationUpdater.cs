// Stand-in for PlasticGui's workspace mode notification: the panel told to show or hide that the workspace needs an update to work in this application's mode.
namespace PlasticGui.WorkspaceWindow
{
    public class WorkspaceModeNotificationUpdater
    {
        public interface IWorkspaceModeNotificationPanel
        {
            void ShowNotification();
            void HideNotification();
        }
    }
}
