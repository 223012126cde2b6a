// Stand-in for the version-control server: a workspace updated item by item to its branch head (its tree mixed until
// it matches the head), its local changes applied first so that the update keeps them, only its loaded items written.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.CM.Common;

namespace Codice.LocalStore
{
    public partial class Store
    {
        public void ApplyLocalChanges(WorkspaceInfo wkInfo)
        {
            WorkspaceData wk = GetWorkspace(wkInfo);
            Dictionary<string, long> head = GetWorkspaceRepository(wk).Trees[GetBranchHead(wkInfo).ChangesetId];

            wk.LocalChanges = WorkspaceTree(wk).Keys.Union(head.Keys)
                .Where(serverPath => HasLocalChange(wkInfo, serverPath))
                .ToList();
            Save();
        }

        public bool HasLocalChange(WorkspaceInfo wkInfo, string serverPath)
        {
            WorkspaceData wk = GetWorkspace(wkInfo);
            Dictionary<string, long> tree = WorkspaceTree(wk);
            string fullPath = FullPath(wkInfo.ClientPath, serverPath);

            if (!tree.TryGetValue(serverPath, out long revisionId))
                return File.Exists(fullPath);

            return IsLoaded(wk, tree, serverPath) && (!File.Exists(fullPath) || Hash(File.ReadAllBytes(fullPath)) !=
                GetWorkspaceRepository(wk).Revisions.First(rev => rev.Id == revisionId).Hash);
        }

        public void UpdateItems(WorkspaceInfo wkInfo, string branchName, List<string> serverPaths)
        {
            WorkspaceData wk = GetWorkspace(wkInfo);
            RepositoryData rep = GetWorkspaceRepository(wk);
            Dictionary<string, long> head = rep.Trees[rep.Branches.First(data => data.Name == branchName).Changeset];
            Dictionary<string, long> tree = WorkspaceTree(wk);
            List<string> paths = serverPaths
                .Where(path => wk.LocalChanges == null || !wk.LocalChanges.Contains(path))
                .ToList();

            foreach (string path in paths.Where(path => IsLoaded(wk, tree, path)))
                WriteItem(wk, rep, head, path);

            UpdateItemsBase(wkInfo, branchName, paths);
        }

        public void UpdateItemsBase(WorkspaceInfo wkInfo, string branchName, List<string> serverPaths)
        {
            WorkspaceData wk = GetWorkspace(wkInfo);
            BranchInfo branch = GetWorkspaceRepository(wk).Branches.First(data => data.Name == branchName);
            Dictionary<string, long> head = GetWorkspaceRepository(wk).Trees[branch.Changeset];
            Dictionary<string, long> tree = new Dictionary<string, long>(WorkspaceTree(wk));

            foreach (string path in serverPaths)
            {
                if (head.TryGetValue(path, out long revisionId))
                    tree[path] = revisionId;
                else
                    tree.Remove(path);
            }

            bool bAtHead = tree.Count == head.Count && !tree.Except(head).Any();
            wk.UpdatedTree = bAtHead ? null : tree;

            if (bAtHead)
                wk.ChangesetId = branch.Changeset;

            Save();
        }

        void WriteItem(WorkspaceData wk, RepositoryData rep, Dictionary<string, long> head, string serverPath)
        {
            if (!head.ContainsKey(serverPath))
            {
                DeleteFile(wk.Info.ClientPath, serverPath);
                return;
            }

            Download(rep, head.Where(entry => entry.Key == serverPath).ToDictionary(), wk.Info.ClientPath);

            if (wk.LoadedPaths != null && !wk.LoadedPaths.Contains(serverPath))
                wk.LoadedPaths.Add(serverPath);
        }

        Dictionary<string, long> WorkspaceTree(WorkspaceData wk)
        {
            return wk.UpdatedTree ?? GetWorkspaceRepository(wk).Trees[wk.ChangesetId];
        }

        static bool IsLoaded(WorkspaceData wk, Dictionary<string, long> tree, string serverPath)
        {
            if (wk.LoadedPaths == null || wk.LoadedPaths.Contains(serverPath))
                return true;

            string folder = serverPath.Substring(0, serverPath.LastIndexOf('/') + 1);
            return !tree.ContainsKey(serverPath) &&
                wk.LoadedPaths.Any(path => path.StartsWith(folder, StringComparison.Ordinal));
        }
    }
}
