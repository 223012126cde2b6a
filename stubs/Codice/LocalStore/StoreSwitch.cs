// Stand-in for the version-control server: a workspace's switch to the head of another branch (the files of its tree replaced by the branch head's; kept, with their changes, when it is at that head).
using System.IO;
using System.Linq;

using Codice.CM.Common;

namespace Codice.LocalStore
{
    public partial class Store
    {
        public void SwitchToBranch(WorkspaceInfo wkInfo, string branchName)
        {
            WorkspaceData wk = GetWorkspace(wkInfo);
            RepositoryData rep = mData.Repositories.First(data => data.Info.Id.Id == wk.RepositoryId);
            BranchInfo branch = rep.Branches.First(data => data.Name == branchName);

            if (branch.Changeset != wk.ChangesetId)
            {
                foreach (string serverPath in rep.Trees[wk.ChangesetId].Keys)
                    DeleteFile(wkInfo.ClientPath, serverPath);

                Download(rep, rep.Trees[branch.Changeset], wkInfo.ClientPath);
            }

            wk.BranchId = branch.Id;
            wk.ChangesetId = branch.Changeset;
            wk.UpdatedTree = null;
            Save();
        }
    }
}
