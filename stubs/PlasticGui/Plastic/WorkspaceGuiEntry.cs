// Stand-in for PlasticGui's workspace list entry: a workspace with its repository, as the Home lists show it.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Home.Workspaces
{
    public class WorkspaceGuiEntry
    {
        public WorkspaceGuiEntry(WorkspaceInfo info, RepositorySpec repSpec)
        {
            Info = info;
            RepSpec = repSpec;
        }

        public WorkspaceInfo Info { get; }
        public RepositorySpec RepSpec { get; }
    }
}
