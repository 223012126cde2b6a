// Stand-in for the version-control server's shelves: the pending changes of a workspace kept apart, numbered, with
// their owner and comment, applied back to a workspace folder; and the branch a workspace works on.
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.CM.Common;

namespace Codice.LocalStore
{
    public partial class Store
    {
        public ChangesetInfo CreateShelve(
            WorkspaceInfo wkInfo, string owner, IEnumerable<string> paths, string comment)
        {
            WorkspaceData wk = GetWorkspace(wkInfo);
            RepositoryData rep = mData.Repositories.First(data => data.Info.Id.Id == wk.RepositoryId);

            ShelveData shelve = new ShelveData();
            shelve.Info = NewObject(rep, new ChangesetInfo());
            shelve.Info.ChangesetId = -(++rep.LastShelveId);
            shelve.Info.BranchId = wk.BranchId;
            shelve.Info.ParentId = wk.ChangesetId;
            shelve.Info.Owner = owner;
            shelve.Info.Comment = comment;

            foreach (string path in paths)
                ShelvePath(wkInfo.ClientPath, path, shelve.Changes);

            rep.Shelves.Add(shelve);
            Save();
            return shelve.Info;
        }

        public List<ChangesetInfo> GetShelves(RepositorySpec repSpec)
        {
            return GetRepository(repSpec).Shelves.Select(shelve => shelve.Info).ToList();
        }

        public void DeleteShelve(RepositorySpec repSpec, long shelveId)
        {
            GetRepository(repSpec).Shelves.RemoveAll(shelve => shelve.Info.ChangesetId == shelveId);
            Save();
        }

        public List<string> ApplyShelve(WorkspaceInfo wkInfo, long shelveId, List<string> keptPaths = null)
        {
            WorkspaceData wk = GetWorkspace(wkInfo);
            ShelveData shelve = mData.Repositories.First(data => data.Info.Id.Id == wk.RepositoryId)
                .Shelves.First(candidate => candidate.Info.ChangesetId == shelveId);
            List<string> result = shelve.Changes.Keys.Except(keptPaths ?? new List<string>()).ToList();

            // Each path is overwritten with its shelved content, or deleted when the shelve
            // removed it, without merging it with the workspace's own changes; the real server
            // applies a shelve as a merge and lets the user resolve conflicts.
            foreach (string path in result)
                ApplyChange(wkInfo.ClientPath, path, shelve.Changes[path]);

            return result;
        }

        public BranchInfo GetWorkingBranch(WorkspaceInfo wkInfo)
        {
            WorkspaceData wk = GetWorkspace(wkInfo);

            return mData.Repositories.First(data => data.Info.Id.Id == wk.RepositoryId)
                .Branches.First(branch => branch.Id == wk.BranchId);
        }

        void ApplyChange(string clientPath, string serverPath, string blob)
        {
            string fullPath = Path.Combine(clientPath, serverPath.TrimStart('/'));

            if (blob == null)
            {
                File.Delete(fullPath);
                return;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            File.WriteAllBytes(fullPath, File.ReadAllBytes(Path.Combine(mRoot, BLOBS_FOLDER, blob)));
        }

        void ShelvePath(string clientPath, string path, Dictionary<string, string> changes)
        {
            string fullPath = Path.GetFullPath(Path.Combine(clientPath, path));
            string serverPath = "/" + Path.GetRelativePath(clientPath, fullPath).Replace('\\', '/');

            changes[serverPath] = File.Exists(fullPath) ? WriteBlob(File.ReadAllBytes(fullPath)) : null;
        }
    }
}
