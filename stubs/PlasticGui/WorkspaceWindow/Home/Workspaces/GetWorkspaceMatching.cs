// Stand-in for PlasticGui's workspace lookup: the first workspace working on a repository.
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Home.Workspaces
{
    public static class GetWorkspaceMatching
    {
        public static WorkspaceInfo RepSpec(List<WorkspaceGuiEntry> workspaces, RepositorySpec repSpec)
        {
            foreach (WorkspaceGuiEntry workspace in workspaces)
            {
                if (workspace.RepSpec.Name == repSpec.Name &&
                    ResolveServer.ToDisplayString(workspace.RepSpec.Server) == ResolveServer.ToDisplayString(repSpec.Server))
                    return workspace.Info;
            }

            return null;
        }
    }
}
