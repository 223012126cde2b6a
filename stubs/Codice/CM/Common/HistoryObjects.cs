// Stand-in for the Codice history model: labels, revisions of an item's history, moves and removals.
using System;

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
        enTextFile,
        enBinaryFile
    }

    public class MarkerInfo : ObjectInfo
    {
        public long Changeset { get; set; }
    }

    public class MarkerExtendedInfo : MarkerInfo
    {
        public string BranchName { get; set; }
        public long BranchId { get; set; }
    }

    public class HistoryRevision : RepObjectInfo
    {
        public long ChangeSet { get; set; }
        public long BranchId { get; set; }
        public long ParentRevisionId { get; set; }
        public long RepId { get; set; }
        public string Hash { get; set; }
        public long Size { get; set; }
        public EnumRevisionType Type { get; set; }
        public DataAvailability DataStatus { get; set; }

        public enum DataAvailability
        {
            Available,
            Purged
        }
    }

    public class MoveRealizationInfo : RepObjectInfo
    {
        public string SrcCmPath { get; set; }
        public string DstCmPath { get; set; }
        public RevisionInfo SrcDirRev { get; set; }
        public RevisionInfo DstDirRev { get; set; }
    }

    public class RemovedRealizationInfo : RepObjectInfo
    {
        public string CmPath { get; set; }
        public RevisionInfo DirRev { get; set; }
    }
}
