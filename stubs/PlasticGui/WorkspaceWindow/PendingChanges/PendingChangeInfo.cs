// Stand-in for PlasticGui's pending changes tree: a node of a pending change, the changelist it is in, the selected
// changes and the changelists they involve, and a change's path as the views show it.
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public class PendingChangeInfo : IPlasticTreeNode, ICheckablePlasticTreeNode
    {
        public ChangeInfo ChangeInfo { get; }
        public bool IsChecked
        {
            get { return mbIsChecked; }
            set
            {
                mbIsChecked = value;
                mCheckedStateManager?.SetChecked(ChangeInfo.Path, value);
            }
        }
        public ChangeListInfo ChangelistInfo { get; }
        public IPlasticTreeNode Parent { get; set; }

        public PendingChangeInfo(
            ChangeInfo changeInfo,
            ChangeListInfo changelistInfo,
            PendingChangesViewCheckedStateManager checkedStateManager = null)
        {
            ChangeInfo = changeInfo;
            ChangelistInfo = changelistInfo;
            mCheckedStateManager = checkedStateManager;
            mbIsChecked = checkedStateManager == null ||
                checkedStateManager.IsChecked(changeInfo.Path, ChangeInfoType.IsControlled(changeInfo));
        }

        public bool IsChangedNode()
        {
            return ChangeInfo != null;
        }

        int IPlasticTreeNode.GetChildrenCount()
        {
            return 0;
        }

        IPlasticTreeNode IPlasticTreeNode.GetParent()
        {
            return Parent;
        }

        IEnumerable<IPlasticTreeNode> IPlasticTreeNode.GetChildren()
        {
            return Enumerable.Empty<IPlasticTreeNode>();
        }

        bool mbIsChecked;
        readonly PendingChangesViewCheckedStateManager mCheckedStateManager;
    }

    public class SelectedChangesGroupInfo
    {
        public int SelectedCount { get; }
        public int InvolvedChangelistsCount { get; }
        public string WorkspacePath { get; }
        public List<ChangeInfo> SelectedChanges { get; }
        public List<ChangeListInfo> ChangelistsWithSelectedChanges { get; }
        public bool IsApplicableDiffWorkspaceContent { get; set; }

        SelectedChangesGroupInfo(string wkPath, List<ChangeInfo> changes, List<ChangeListInfo> involvedChangelists)
        {
            SelectedCount = changes.Count;
            InvolvedChangelistsCount = involvedChangelists.Count;
            WorkspacePath = wkPath;
            SelectedChanges = changes;
            ChangelistsWithSelectedChanges = involvedChangelists;
        }

        public static SelectedChangesGroupInfo BuildFromChangeInfos(
            string wkPath, List<ChangeInfo> changes, List<ChangeListInfo> involvedChangelists)
        {
            return new SelectedChangesGroupInfo(wkPath, changes, involvedChangelists);
        }
    }

    public static class PendingChangesSelectionOperations
    {
        public static List<ChangeListInfo> GetInvolvedChangelists(List<PendingChangeInfo> selectedChanges)
        {
            return selectedChanges
                .Where(change => change.ChangelistInfo != null)
                .Select(change => change.ChangelistInfo)
                .Distinct()
                .ToList();
        }

        public static List<ChangeInfo> BuildChangeInfos(List<PendingChangeInfo> selectedChanges, bool bExcludePrivates)
        {
            return selectedChanges
                .Where(change => change.IsChangedNode())
                .Select(change => change.ChangeInfo)
                .Where(change => !bExcludePrivates || ChangeInfoType.IsControlled(change))
                .ToList();
        }
    }

    public static class ChangeInfoView
    {
        public static string GetPathDescription(string wkPath, ChangeInfo changeInfo)
        {
            string path = Path.GetRelativePath(wkPath, changeInfo.Path);

            if (changeInfo.OldPath == null)
                return path;

            return string.Format("{0} -> {1}", Path.GetRelativePath(wkPath, changeInfo.OldPath), path);
        }
    }
}
