// Stand-in for PlasticGui's shelves view: what the shelves menu runs on the selected shelves.
namespace PlasticGui.WorkspaceWindow.QueryViews.Shelves
{
    public interface IShelveMenuOperations
    {
        int GetSelectedShelvesCount();
        void OpenSelectedShelveInNewWindow();
        void ApplyShelveInWorkspace();
        void DeleteShelve();
    }
}
