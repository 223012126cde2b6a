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
        public string Location { get { return System.Environment.MachineName; } }

        public bool MatchesFilter(string filter)
        {
            return Contains(Info.Name, filter) || Contains(Info.ClientPath, filter);
        }

        static bool Contains(string text, string filter)
        {
            return text != null && text.Contains(filter, System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
