// Stand-in for the version-control server: the files a shelve changed that the workspace changed too since the shelve
// was made, checked in or on disk, to another content (conflicts when it is applied back).
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.CM.Common;

namespace Codice.LocalStore
{
    public partial class Store
    {
        public List<string> GetShelveConflicts(WorkspaceInfo wkInfo, long shelveId)
        {
            WorkspaceData wk = GetWorkspace(wkInfo);
            RepositoryData rep = mData.Repositories.First(data => data.Info.Id.Id == wk.RepositoryId);
            ShelveData shelve = rep.Shelves.First(data => data.Info.ChangesetId == shelveId);

            return shelve.Changes
                .Where(change => DiskHash(wkInfo.ClientPath, change.Key) != change.Value &&
                    DiskHash(wkInfo.ClientPath, change.Key) != RevisionHash(rep, shelve.Info.ParentId, change.Key))
                .Select(change => change.Key)
                .ToList();
        }

        static string DiskHash(string clientPath, string serverPath)
        {
            string fullPath = FullPath(clientPath, serverPath);
            return File.Exists(fullPath) ? Hash(File.ReadAllBytes(fullPath)) : null;
        }

        static string RevisionHash(RepositoryData rep, long changesetId, string serverPath)
        {
            if (!rep.Trees.TryGetValue(changesetId, out Dictionary<string, long> tree) ||
                !tree.TryGetValue(serverPath, out long revisionId))
                return null;

            return rep.Revisions.First(rev => rev.Id == revisionId).Hash;
        }
    }
}
