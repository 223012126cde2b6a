// Stand-in for PlasticGui's workspace opener: the window that opens a workspace or shows the Home lists.
using Codice.CM.Common;

namespace PlasticGui
{
    public interface IOpenWorkspace
    {
        void OpenWorkspace(WorkspaceInfo wkInfo);
        void ShowWorkspacesView();
        void ShowRepositoriesView();

        void OpenWorkspace(WorkspaceInfo wkInfo, ViewType viewType)
        {
            OpenWorkspace(wkInfo);
        }

        void OpenWorkspaceAndUpdate(WorkspaceInfo wkInfo)
        {
            OpenWorkspace(wkInfo);
        }

        void LaunchWorkspaceWindow(string wkPath, bool bIsNewWorkspace)
        {
            OpenWorkspace(Plastic.API.GetWorkspaceFromPath(wkPath));
        }
    }
}
