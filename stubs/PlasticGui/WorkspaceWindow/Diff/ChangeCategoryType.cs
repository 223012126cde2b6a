// Stand-in for PlasticGui's diff categories: the kinds of change a diff or a history entry shows.
namespace PlasticGui.WorkspaceWindow.Diff
{
    public enum ChangeCategoryType
    {
        Changed,
        Ignored,
        Moved,
        Added,
        Deleted,
        Merged
    }
}
