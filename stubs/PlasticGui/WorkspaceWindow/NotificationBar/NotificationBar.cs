// Stand-in for PlasticGui's notification bar: the cloud server whose help actions it shows, and opening an action's page.
using System.Diagnostics;

namespace PlasticGui.WorkspaceWindow.NotificationBar
{
    public interface INotificationBar
    {
        void SetActions(
            CloudServerInfo cloudServerInfo,
            Codice.Client.Common.WebApi.Responses.CloudOrganizationHelpActionsResponse.Action subscriptionAction,
            Codice.Client.Common.WebApi.Responses.CloudOrganizationHelpActionsResponse.Action contactAction);
        void CleanActions();
    }

    public class CloudServerInfo
    {
        public readonly string Server;

        public CloudServerInfo(string server)
        {
            Server = server;
        }
    }

    public static class LaunchNotificationAction
    {
        public static void For(CloudServerInfo cloudServerInfo, string url, bool isContactSupportAction)
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}
