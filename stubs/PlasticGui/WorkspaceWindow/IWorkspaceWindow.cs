// Stand-in for PlasticGui's workspace window contract: what the views ask of the window that holds them.
namespace PlasticGui
{
    public interface IWorkspaceWindow
    {
        void UpdateTitle();
        void RefreshView(ViewType viewType);
        void FocusWorkspaceExplorerPath(string itemPath, string changeset);
    }
}
