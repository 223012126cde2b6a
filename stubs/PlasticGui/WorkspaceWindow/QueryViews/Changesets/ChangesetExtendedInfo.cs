// Stand-in for PlasticGui's changesets view data: a changeset of a "find changeset" query with the name of its branch.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.QueryViews.Changesets
{
    public class ChangesetExtendedInfo : ChangesetInfo
    {
        public string BranchName { get; set; }

        public static ChangesetExtendedInfo From(ChangesetInfo changeset, string branchName)
        {
            ChangesetExtendedInfo result = new ChangesetExtendedInfo();
            result.Id = changeset.Id;
            result.GUID = changeset.GUID;
            result.Owner = changeset.Owner;
            result.Comment = changeset.Comment;
            result.UtcTimeStamp = changeset.UtcTimeStamp;
            result.ChangesetId = changeset.ChangesetId;
            result.BranchId = changeset.BranchId;
            result.ParentId = changeset.ParentId;
            result.BranchName = branchName;
            return result;
        }
    }
}
