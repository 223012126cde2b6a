// Stand-in for the version-control server's locks: an exclusive lock on an item, taken by a user in a workspace,
// released by its owner or removed, refusing a check-in of its item by another user and released by its owner's
// check-in unless kept; and the changeset a workspace is at.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;

namespace Codice.LocalStore
{
    public partial class Store
    {
        public LockData Lock(WorkspaceInfo wkInfo, string path, string owner)
        {
            RepositoryData rep = GetWorkspaceRepository(wkInfo);
            string serverPath = ServerPath(wkInfo.ClientPath, path);
            LockData current = rep.Locks.FirstOrDefault(data => data.Path == serverPath);

            if (current != null)
                throw new InvalidOperationException(string.Format(
                    "The item '{0}' is already locked by {1} in workspace {2}.", serverPath, current.Owner, current.Workspace));

            LockData result = new LockData();
            result.Path = serverPath;
            result.Owner = owner;
            result.Workspace = wkInfo.Name;
            result.UtcTimeStamp = DateTime.UtcNow;

            rep.Locks.Add(result);
            Save();
            return result;
        }

        public ChangesetInfo Checkin(
            WorkspaceInfo wkInfo, IEnumerable<string> paths, string comment, string user, bool bKeepItemsLocked)
        {
            RepositoryData rep = GetWorkspaceRepository(wkInfo);
            List<string> serverPaths = paths.Select(path => ServerPath(wkInfo.ClientPath, path)).ToList();
            LockData other = rep.Locks.FirstOrDefault(data => serverPaths.Contains(data.Path) && data.Owner != user);

            if (other != null)
                throw new InvalidOperationException(string.Format(
                    "The item '{0}' is locked by {1}: it can't be checked in.", other.Path, other.Owner));

            ChangesetInfo result = Checkin(wkInfo, paths, comment);

            if (!bKeepItemsLocked)
                RemoveLocks(rep.Info.GetRepSpec(), serverPaths);

            return result;
        }

        public List<LockData> GetLocks(RepositorySpec repSpec)
        {
            return GetRepository(repSpec).Locks.ToList();
        }

        public void ReleaseLocks(RepositorySpec repSpec, List<string> serverPaths, string user)
        {
            LockData other = GetRepository(repSpec).Locks.FirstOrDefault(
                data => serverPaths.Contains(data.Path) && data.Owner != user);

            if (other != null)
                throw new InvalidOperationException(string.Format(
                    "The lock on '{0}' belongs to {1}: only its owner can release it.", other.Path, other.Owner));

            RemoveLocks(repSpec, serverPaths);
        }

        public void RemoveLocks(RepositorySpec repSpec, List<string> serverPaths)
        {
            GetRepository(repSpec).Locks.RemoveAll(data => serverPaths.Contains(data.Path));
            Save();
        }

        public ChangesetInfo GetWorkspaceChangeset(WorkspaceInfo wkInfo)
        {
            return GetWorkspaceRepository(wkInfo).Changesets.First(
                cset => cset.ChangesetId == GetWorkspace(wkInfo).ChangesetId);
        }

        RepositoryData GetWorkspaceRepository(WorkspaceInfo wkInfo)
        {
            WorkspaceData wk = GetWorkspace(wkInfo);
            return mData.Repositories.First(data => data.Info.Id.Id == wk.RepositoryId);
        }
    }
}
