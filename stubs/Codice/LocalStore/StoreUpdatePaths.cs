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
            BranchInfo branch = rep.Branches.First(data => data.Id == wk.BranchId);
            Dictionary<string, long> tree = WorkspaceTree(wk);
            Dictionary<string, long> head = rep.Trees[branch.Changeset];
            List<string> selected = paths.Select(FullPath).ToList();

            ApplyLocalChanges(wkInfo);
            UpdateItems(wkInfo, branch.Name, tree.Keys.Union(head.Keys)
                .Where(serverPath => RevisionAt(tree, serverPath) != RevisionAt(head, serverPath))
                .Where(serverPath => !IsLoaded(wk, tree, serverPath) ||
                    IsUnderAny(FullPath(wkInfo.ClientPath, serverPath), selected))
                .ToList());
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
