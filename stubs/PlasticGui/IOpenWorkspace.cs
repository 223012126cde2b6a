// Stand-in for PlasticGui's workspace opener: the window that opens a workspace or shows the Home lists.
using Codice.CM.Common;

namespace PlasticGui
{
    public interface IOpenWorkspace
    {
        void OpenWorkspace(WorkspaceInfo wkInfo);
        void ShowWorkspacesView();
        void ShowRepositoriesView();
    }
}
