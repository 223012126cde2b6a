// Stand-in for PlasticGui's diff entry adapters: the revision a history entry stands for, to annotate or diff it.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public static class DiffViewEntryHistoryRevisionAdapter
    {
        public static RevisionInfo BuildRevisionInfo(HistoryRevision revision, long itemId)
        {
            RevisionInfo result = new RevisionInfo();
            result.Id = revision.Id;
            result.ItemId = itemId;
            result.ParentId = revision.ParentRevisionId;
            result.Changeset = revision.ChangeSet;
            result.BranchId = revision.BranchId;
            result.Size = revision.Size;
            result.Type = revision.Type;
            result.Owner = revision.Owner;
            result.Comment = revision.Comment;
            result.UtcTimeStamp = revision.UtcTimeStamp;
            result.GUID = revision.GUID;
            return result;
        }
    }
}
