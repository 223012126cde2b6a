// Stand-in for the version-control server: a workspace's switch to a changeset (the files of its tree replaced by the changeset's, its branch the changeset's).
using System.IO;
using System.Linq;

using Codice.CM.Common;

namespace Codice.LocalStore
{
    public partial class Store
    {
        public void SwitchToChangeset(WorkspaceInfo wkInfo, long changesetId)
        {
            WorkspaceData wk = GetWorkspace(wkInfo);
            RepositoryData rep = mData.Repositories.First(data => data.Info.Id.Id == wk.RepositoryId);
            ChangesetInfo changeset = rep.Changesets.First(data => data.ChangesetId == changesetId);

            if (changesetId != wk.ChangesetId)
            {
                foreach (string serverPath in rep.Trees[wk.ChangesetId].Keys)
                    DeleteFile(wkInfo.ClientPath, serverPath);

                Download(rep, rep.Trees[changesetId], wkInfo.ClientPath);
            }

            wk.BranchId = changeset.BranchId;
            wk.ChangesetId = changesetId;
            wk.UpdatedTree = null;
            Save();
        }
    }
}
