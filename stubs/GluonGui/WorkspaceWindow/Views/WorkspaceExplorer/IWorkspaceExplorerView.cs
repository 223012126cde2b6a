// Stand-in for Gluon's workspace explorer: the view the explorer's operations switch out of configuration mode.
namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer
{
    public interface IWorkspaceExplorerView
    {
        void ExitConfigurationMode();
        void SwitchViewMode();
    }
}
