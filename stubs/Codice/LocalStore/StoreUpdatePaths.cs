// Stand-in for the version-control server: the update of a workspace's chosen files and folders to its branch head
// (only its loaded files with no local change are written; the workspace moves to the head once none of its loaded
// files is left behind).
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.CM.Common;

namespace Codice.LocalStore
{
    public partial class Store
    {
        public void UpdatePaths(WorkspaceInfo wkInfo, IEnumerable<string> paths)
        {
            WorkspaceData wk = GetWorkspace(wkInfo);
            RepositoryData rep = GetWorkspaceRepository(wk);
            long headId = rep.Branches.First(branch => branch.Id == wk.BranchId).Changeset;
            Dictionary<string, long> current = rep.Trees[wk.ChangesetId];
            Dictionary<string, long> head = rep.Trees[headId];
            List<string> selected = paths.Select(FullPath).ToList();

            List<string> leftBehind = current.Keys.Union(head.Keys)
                .Where(serverPath => RevisionAt(current, serverPath) != RevisionAt(head, serverPath))
                .Where(serverPath => wk.LoadedPaths == null || wk.LoadedPaths.Contains(serverPath))
                .Where(serverPath => !IsUnderAny(FullPath(wkInfo.ClientPath, serverPath), selected) ||
                    !UpdatePath(rep, current, head, wkInfo.ClientPath, serverPath))
                .ToList();

            if (leftBehind.Count == 0)
                wk.ChangesetId = headId;

            Save();
        }

        bool UpdatePath(
            RepositoryData rep, Dictionary<string, long> current, Dictionary<string, long> head,
            string clientPath, string serverPath)
        {
            string fullPath = FullPath(clientPath, serverPath);

            if (IsAt(rep, head, fullPath, serverPath))
                return true;

            if (!IsAt(rep, current, fullPath, serverPath))
                return false;

            if (!head.ContainsKey(serverPath))
            {
                DeleteFile(clientPath, serverPath);
                return true;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            File.WriteAllBytes(fullPath, ReadBlob(rep.Revisions.First(rev => rev.Id == head[serverPath])));
            return true;
        }

        bool IsAt(RepositoryData rep, Dictionary<string, long> tree, string fullPath, string serverPath)
        {
            if (!tree.ContainsKey(serverPath))
                return !File.Exists(fullPath);

            return File.Exists(fullPath) && File.ReadAllBytes(fullPath).SequenceEqual(
                ReadBlob(rep.Revisions.First(rev => rev.Id == tree[serverPath])));
        }

        static bool IsUnderAny(string fullPath, List<string> selected)
        {
            return selected.Any(path => fullPath == path || fullPath.StartsWith(path + Path.DirectorySeparatorChar));
        }

        static long RevisionAt(Dictionary<string, long> tree, string serverPath)
        {
            long revisionId;
            return tree.TryGetValue(serverPath, out revisionId) ? revisionId : -1;
        }
    }
}
