// Stand-in for PlasticGui's view switcher: the workspace window that shows one of its views.
namespace PlasticGui.WorkspaceWindow
{
    public interface IViewSwitcher
    {
        void ShowSyncView(string syncViewName);
    }
}
