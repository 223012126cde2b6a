// Stand-in for PlasticGui's configuration: the current workspace, the one that holds the working directory.
using System;

using Codice.CM.Common;

namespace PlasticGui.Configuration
{
    public static class GetCurrentWorkspace
    {
        public static WorkspaceInfo InfoFromConfig()
        {
            return Plastic.API.GetWorkspaceFromPath(Environment.CurrentDirectory);
        }

        public static string PathFromConfig()
        {
            return InfoFromConfig()?.ClientPath;
        }
    }
}
