// Stand-in for PlasticGui's event tracking: the cloud organization that tracked events are counted for.
using Codice.Client.Common;

namespace PlasticGui.EventTracking
{
    public static class GetEventCloudOrganization
    {
        public static string Default()
        {
            string server = ClientConfig.Get().WorkspaceServer;
            int at = server.IndexOf('@');
            return at < 0 ? string.Empty : server.Substring(0, at);
        }
    }
}
