// Stand-in for the client commands' switch questions: what to do with the pending changes before a switch, and whether
// to apply a shelve whose files changed on both sides.
namespace Codice.Client.Commands
{
    public enum ShelvePendingChangesAction
    {
        Cancel,
        ShelveAndSwitch,
        DoNotShelve
    }

    public enum ApplyShelveWithConflictsAction
    {
        Cancel,
        Apply
    }

    public interface IShelvePendingChangesQuestioner
    {
        ShelvePendingChangesAction ShelvePendingChanges(
            string srcObject, string dstObject, bool canBringPendingChanges, bool warnOverwriteExistingShelves);
    }

    public interface IShelvePendingChangesQuestionerBuilder
    {
        IShelvePendingChangesQuestioner Get();
    }

    public interface IApplyShelveWithConflictsQuestioner
    {
        ApplyShelveWithConflictsAction ApplyShelveWithConflicts(string dstObject, long shelvesetId);
    }

    public interface IApplyShelveWithConflictsQuestionerBuilder
    {
        IApplyShelveWithConflictsQuestioner Get();
    }
}
