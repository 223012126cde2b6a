// Stand-in for the Codice repository object model: branches, changesets and revisions.
using System;
using System.Text.Json.Serialization;

namespace Codice.CM.Common
{
    public enum EnumDataType
    {
        Branch,
        Changeset,
        Revision
    }

    public class RepObjectInfo
    {
        public long Id { get; set; }
        public Guid GUID { get; set; }
        public string Owner { get; set; }
        public string Comment { get; set; }
        public DateTime UtcTimeStamp { get; set; }
        public DateTime LocalTimeStamp { get { return UtcTimeStamp.ToLocalTime(); } }

        public override bool Equals(object obj)
        {
            RepObjectInfo other = obj as RepObjectInfo;
            return other != null && other.GetType() == GetType() && other.GUID == GUID;
        }

        public override int GetHashCode()
        {
            return GUID.GetHashCode();
        }
    }

    public class ObjectInfo : RepObjectInfo
    {
        public string Name { get; set; }
    }

    public class BranchInfo : ObjectInfo
    {
        public long Changeset { get; set; }

        [JsonIgnore]
        public long BranchId { get { return Id; } }

        public bool IsMainBranch()
        {
            return Name == MAIN_BRANCH_NAME;
        }

        [JsonIgnore]
        public string BranchName { get { return Name; } }

        public const string MAIN_BRANCH_NAME = "/main";
    }

    public class ChangesetInfo : RepObjectInfo
    {
        public long ChangesetId { get; set; }
        public long BranchId { get; set; }
        public long ParentId { get; set; }
    }

    public class RevisionInfo : RepObjectInfo
    {
        public long ItemId { get; set; }
        public long ParentId { get; set; }
        public long Changeset { get; set; }
        public long BranchId { get; set; }
        public long Size { get; set; }
        public string Hash { get; set; }
        public EnumRevisionType Type { get; set; } = EnumRevisionType.enTextFile;
        public bool CheckedOut { get; set; }
        public long RepId { get; set; }

        public string ChangesetToString()
        {
            return Changeset.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
