// Stand-in for the client library's launchers of the desktop clients: the Plastic and Gluon programs started from the PATH on a workspace's folder.
using Codice.Client.BaseCommands;
using Codice.CM.Common;

namespace Codice.Client.Common
{
    public static class LaunchPlasticX
    {
        public static void InWorkspace(WorkspaceInfo wkInfo)
        {
            LaunchDesktopClient.InWorkspace(PLASTIC_PROGRAM, wkInfo);
        }

        const string PLASTIC_PROGRAM = "plasticx";
    }

    public static class LaunchGluonX
    {
        public static void InWorkspace(WorkspaceInfo wkInfo)
        {
            LaunchDesktopClient.InWorkspace(GLUON_PROGRAM, wkInfo);
        }

        const string GLUON_PROGRAM = "gluonx";
    }

    static class LaunchDesktopClient
    {
        internal static void InWorkspace(string program, WorkspaceInfo wkInfo)
        {
            ProcessExecutor.Execute(
                program, wkInfo == null ? string.Empty : "\"" + wkInfo.ClientPath + "\"", false, false);
        }
    }
}
