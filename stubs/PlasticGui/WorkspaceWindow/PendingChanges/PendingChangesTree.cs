// Stand-in for PlasticGui's pending changes tree: the workspace status's changes as checkable nodes (their check state
// kept by path), grouped under the workspace's changelists when asked (the default one first), the checked ones with
// the added folders they depend on, and the change a move comes from.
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
        internal PendingChangesTree(List<PendingChangeInfo> changes, List<ChangeListInfo> changelists)
        {
            mChanges = changes;
            mChangelists = changelists;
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
                return changes.Cast<IPlasticTreeNode>().ToList();

            return mChangelists
                .Select(changelist => new ChangelistNode(
                    changelist, changes.Where(change => change.ChangelistInfo == changelist).ToList()))
                .Cast<IPlasticTreeNode>()
                .ToList();
        }

        static bool IsUnder(string path, string folder)
        {
            string prefix = folder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return path.StartsWith(prefix);
        }

        readonly List<PendingChangeInfo> mChanges;
        readonly List<ChangeListInfo> mChangelists;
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
                .ToList(), changelists);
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
            PendingChangeInfo result = new PendingChangeInfo(change, changelist);
            result.IsChecked = checkedStateManager == null ||
                checkedStateManager.IsChecked(change.Path, ChangeInfoType.IsControlled(change));
            return result;
        }

        const string DEFAULT_CHANGELIST = "Default";
    }
}
