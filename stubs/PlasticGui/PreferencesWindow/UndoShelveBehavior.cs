// Stand-in for PlasticGui's pending changes logic: which changes a shelve undoes afterwards (a setting of guiclient.conf).
namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public enum UndoShelveBehavior
    {
        None,
        UndoShelveProcessedItemsOnly,
        UndoShelveIgnoredItemsOnly
    }
}
