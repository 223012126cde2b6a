// Stand-in for the version-control server's repository and workspace administration: rename, delete and undelete repositories, rename and forget workspaces.
using System.Linq;

using Codice.CM.Common;

namespace Codice.LocalStore
{
    public partial class Store
    {
        public void RenameRepository(RepositoryInfo repInfo, string newName)
        {
            RepositoryData rep = mData.Repositories.First(data => data.Info.Equals(repInfo));
            rep.Info.Name = newName;
            Save();
        }

        public void SetRepositoryDeleted(RepositoryInfo repInfo, bool bDeleted)
        {
            mData.Repositories.First(data => data.Info.Equals(repInfo)).Info.Deleted = bDeleted;
            Save();
        }

        public ChangesetInfo GetChangeset(RepositorySpec repSpec, System.Guid guid)
        {
            return GetRepository(repSpec).Changesets.First(cset => cset.GUID == guid);
        }

        public void RenameWorkspace(WorkspaceInfo wkInfo, string newName)
        {
            mData.Workspaces.First(data => data.Info.Equals(wkInfo)).Info.Name = newName;
            Save();
        }

        public void DeleteWorkspace(WorkspaceInfo wkInfo)
        {
            mData.Workspaces.RemoveAll(data => data.Info.Equals(wkInfo));
            Save();
        }
    }
}
