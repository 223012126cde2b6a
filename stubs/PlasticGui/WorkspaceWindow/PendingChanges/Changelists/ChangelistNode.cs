// Stand-in for PlasticGui's pending changes tree: the node of a changelist, with its pending changes (or their groups)
// under it.
using System.Collections.Generic;

using Codice.Client.Commands;

namespace PlasticGui.WorkspaceWindow.PendingChanges.Changelists
{
    public class ChangelistNode : IPlasticTreeNode
    {
        public ChangeListInfo ChangelistInfo { get; }

        public ChangelistNode(ChangeListInfo changelistInfo, List<IPlasticTreeNode> children)
        {
            ChangelistInfo = changelistInfo;
            mChanges = children;
            PendingChangesGroupNode.SetParent(children, this);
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
            return mChanges;
        }

        readonly List<IPlasticTreeNode> mChanges;
    }
}
