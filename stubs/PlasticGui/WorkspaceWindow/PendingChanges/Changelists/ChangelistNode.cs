// Stand-in for PlasticGui's pending changes tree: the node of a changelist, with its pending changes under it.
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Commands;

namespace PlasticGui.WorkspaceWindow.PendingChanges.Changelists
{
    public class ChangelistNode : IPlasticTreeNode
    {
        public ChangeListInfo ChangelistInfo { get; }

        public ChangelistNode(ChangeListInfo changelistInfo, List<PendingChangeInfo> changes)
        {
            ChangelistInfo = changelistInfo;
            mChanges = changes;

            foreach (PendingChangeInfo change in changes)
                change.Parent = this;
        }

        int IPlasticTreeNode.GetChildrenCount()
        {
            return mChanges.Count;
        }

        IPlasticTreeNode IPlasticTreeNode.GetParent()
        {
            return null;
        }

        IEnumerable<IPlasticTreeNode> IPlasticTreeNode.GetChildren()
        {
            return mChanges.Cast<IPlasticTreeNode>();
        }

        readonly List<PendingChangeInfo> mChanges;
    }
}
