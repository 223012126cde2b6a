// Stand-in for PlasticGui's pending changes tree: the workspace status's changes as checkable nodes (their check state
// kept by path), grouped under the workspace's changelists when asked (the default one first), then by kind of change
// and under their folders when asked, the checked ones with the added folders they depend on, and the change a move
// comes from.
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.CM.Common;

using PlasticGui.WorkspaceWindow.PendingChanges.Changelists;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public class PendingChangesTree : IPlasticTree
    {
        internal PendingChangesTree(
            List<PendingChangeInfo> changes,
            List<ChangeListInfo> changelists,
            string wkPath,
            bool bGroupInCategories,
            bool bViewAsATree)
        {
            mChanges = changes;
            mChangelists = changelists;
            mWkPath = Path.TrimEndingDirectorySeparator(wkPath);
            mbGroupInCategories = bGroupInCategories;
            mbViewAsATree = bViewAsATree;
            mShownNodes = BuildNodes(changes);
        }

        public bool HasPendingChanges()
        {
            return mChanges.Count > 0;
        }

        public int GetChangesCount()
        {
            return mChanges.Count;
        }

        public ChangeInfo GetChangedForMoved(ChangeInfo sourceChange)
        {
            if (sourceChange == null || sourceChange.Type != ChangeType.Moved)
                return null;

            return mChanges.Select(change => change.ChangeInfo).FirstOrDefault(change =>
                change != sourceChange && change.Type == ChangeType.Changed && change.Path == sourceChange.Path);
        }

        public void GetCheckedChanges(
            List<ChangelistNode> selectedChangelists,
            bool bExcludePrivates,
            out List<ChangeInfo> changes,
            out List<ChangeInfo> dependenciesCandidates)
        {
            IEnumerable<PendingChangeInfo> candidates = selectedChangelists != null && selectedChangelists.Count > 0 ?
                mChanges.Where(change => selectedChangelists.Any(node => node.ChangelistInfo == change.ChangelistInfo)) :
                mChanges.Where(change => change.IsChecked);

            changes = candidates
                .Select(change => change.ChangeInfo)
                .Where(change => !bExcludePrivates || ChangeInfoType.IsControlled(change))
                .ToList();
            dependenciesCandidates = GetDependenciesCandidates(new HashSet<ChangeInfo>(changes), bExcludePrivates);
        }

        public List<ChangeInfo> GetDependenciesCandidates(HashSet<ChangeInfo> selectedChanges, bool bExcludePrivates)
        {
            return mChanges
                .Select(change => change.ChangeInfo)
                .Where(change => !selectedChanges.Contains(change) && change.IsDirectory)
                .Where(change => !bExcludePrivates || ChangeInfoType.IsControlled(change))
                .Where(folder => selectedChanges.Any(selected => IsUnder(selected.Path, folder.Path)))
                .ToList();
        }

        int IPlasticTree.GetNodesCount()
        {
            return mShownNodes.Count;
        }

        IEnumerable<IPlasticTreeNode> IPlasticTree.GetNodes()
        {
            return mShownNodes;
        }

        void IPlasticTree.Filter(Filter filter, List<string> columnNames)
        {
            mShownNodes = BuildNodes(mChanges.Where(change => filter.IsEmpty ||
                filter.MatchFull(change.ChangeInfo.Path)).ToList());
        }

        List<IPlasticTreeNode> BuildNodes(List<PendingChangeInfo> changes)
        {
            if (mChangelists == null)
                return BuildCategories(changes);

            return mChangelists
                .Select(changelist => new ChangelistNode(
                    changelist, BuildCategories(changes.Where(change => change.ChangelistInfo == changelist).ToList())))
                .Cast<IPlasticTreeNode>()
                .ToList();
        }

        List<IPlasticTreeNode> BuildCategories(List<PendingChangeInfo> changes)
        {
            if (!mbGroupInCategories)
                return BuildFolders(mWkPath, changes);

            return changes
                .GroupBy(change => change.ChangeInfo.Type)
                .OrderBy(category => category.Key)
                .Select(category => new PendingChangesGroupNode(
                    category.Key.ToString(), BuildFolders(mWkPath, category.ToList())))
                .Cast<IPlasticTreeNode>()
                .ToList();
        }

        List<IPlasticTreeNode> BuildFolders(string folder, List<PendingChangeInfo> changes)
        {
            if (!mbViewAsATree)
                return changes.Cast<IPlasticTreeNode>().ToList();

            List<PendingChangeInfo> inFolder = changes
                .Where(change => Path.GetDirectoryName(change.ChangeInfo.Path) == folder)
                .ToList();

            return changes
                .Except(inFolder)
                .GroupBy(change => Path.Combine(folder, Path.GetRelativePath(folder, change.ChangeInfo.Path)
                    .Split(Path.DirectorySeparatorChar)[0]))
                .Select(subfolder => new PendingChangesGroupNode(
                    Path.GetRelativePath(mWkPath, subfolder.Key), BuildFolders(subfolder.Key, subfolder.ToList())))
                .Cast<IPlasticTreeNode>()
                .Concat(inFolder)
                .ToList();
        }

        static bool IsUnder(string path, string folder)
        {
            string prefix = folder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return path.StartsWith(prefix);
        }

        readonly List<PendingChangeInfo> mChanges;
        readonly List<ChangeListInfo> mChangelists;
        readonly string mWkPath;
        readonly bool mbGroupInCategories;
        readonly bool mbViewAsATree;
        List<IPlasticTreeNode> mShownNodes;
    }

    public static class BuildPendingChangesTree
    {
        public static PendingChangesTree FromChanges(
            WorkspaceInfo wkInfo,
            List<ChangeInfo> changes,
            PendingChangesViewCheckedStateManager checkedStateManager,
            bool bUseChangelists,
            bool bGroupInCategories,
            bool bViewAsATree)
        {
            List<ChangeListInfo> changelists = bUseChangelists ? LoadChangelists(wkInfo) : null;

            return new PendingChangesTree(changes
                .OrderBy(change => change.Path)
                .Select(change => BuildNode(change, changelists, checkedStateManager))
                .ToList(), changelists, wkInfo.ClientPath, bGroupInCategories, bViewAsATree);
        }

        static List<ChangeListInfo> LoadChangelists(WorkspaceInfo wkInfo)
        {
            List<ChangeListInfo> result = ChangeLists.Load(wkInfo);
            result.Insert(0, new ChangeListInfo { Name = DEFAULT_CHANGELIST, Type = ChangeListType.Default });
            return result;
        }

        static PendingChangeInfo BuildNode(
            ChangeInfo change,
            List<ChangeListInfo> changelists,
            PendingChangesViewCheckedStateManager checkedStateManager)
        {
            ChangeListInfo changelist = changelists?.Skip(1).FirstOrDefault(
                c => c.Paths.Contains(change.Path)) ?? changelists?[0];
            return new PendingChangeInfo(change, changelist, checkedStateManager);
        }

        const string DEFAULT_CHANGELIST = "Default";
    }
}
