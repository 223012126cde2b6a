// Stand-in for GluonGui's changesets view logic: the operations of the changesets menu and the ones a selection allows.
namespace GluonGui.WorkspaceWindow.Views.Changesets
{
    [System.Flags]
    public enum ChangesetMenuOperations
    {
        None = 0,
        Diff = 1 << 0,
        Switch = 1 << 1
    }

    public interface IChangesetMenuOperations
    {
        int GetSelectedChangesetsCount();
        void DiffChangeset();
        void SwitchToChangeset();
    }

    public static class ChangesetMenuUpdater
    {
        public static ChangesetMenuOperations GetAvailableMenuOperations(int selectedChangesetsCount)
        {
            if (selectedChangesetsCount != 1)
                return ChangesetMenuOperations.None;

            return ChangesetMenuOperations.Diff | ChangesetMenuOperations.Switch;
        }
    }
}
