// Stand-in for the Codice history model: labels, revisions of an item's history, moves and removals.
namespace Codice.CM.Common
{
    public enum EnumRevisionType
    {
        ChangedInChangeset,
        Text,
        eDirectory,
        eTextFile,
        eUnknown,
        enDirectory,
        enTextFile
    }

    public class MarkerInfo : ObjectInfo
    {
        public long Changeset { get; set; }
    }

    public class HistoryRevision : RepObjectInfo
    {
        public long ChangeSet { get; set; }
        public long BranchId { get; set; }
        public long Size { get; set; }
        public EnumRevisionType Type { get; set; }
    }

    public class MoveRealizationInfo : RepObjectInfo
    {
        public RevisionInfo DstDirRev { get; set; }
    }

    public class RemovedRealizationInfo : RepObjectInfo
    {
        public RevisionInfo DirRev { get; set; }
    }
}
