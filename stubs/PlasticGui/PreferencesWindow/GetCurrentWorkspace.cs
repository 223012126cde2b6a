// Stand-in for PlasticGui's configuration: the current workspace, the one the program last opened (guiclient.conf).
using Codice.CM.Common;

namespace PlasticGui.Configuration
{
    public static class GetCurrentWorkspace
    {
        public static WorkspaceInfo InfoFromConfig()
        {
            return Plastic.API.GetWorkspaceFromPath(Plastic.ConfigAPI.GetLastOpenedWorkspace());
        }

        public static string PathFromConfig()
        {
            return InfoFromConfig()?.ClientPath;
        }
    }
}
