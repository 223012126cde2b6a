// Stand-in for PlasticGui's pending changes tree: the node of a kind of change or of a folder, with the pending changes
// (or the folders) under it.
using System.Collections.Generic;
using System.Linq;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public class PendingChangesGroupNode : IPlasticTreeNode
    {
        public IPlasticTreeNode Parent { get; set; }

        public PendingChangesGroupNode(string name, List<IPlasticTreeNode> children)
        {
            mName = name;
            mChildren = children;
            SetParent(children, this);
        }

        public override string ToString()
        {
            return mName;
        }

        internal static void SetParent(List<IPlasticTreeNode> children, IPlasticTreeNode parent)
        {
            foreach (PendingChangeInfo change in children.OfType<PendingChangeInfo>())
                change.Parent = parent;

            foreach (PendingChangesGroupNode group in children.OfType<PendingChangesGroupNode>())
                group.Parent = parent;
        }

        int IPlasticTreeNode.GetChildrenCount()
        {
            return mChildren.Count;
        }

        IPlasticTreeNode IPlasticTreeNode.GetParent()
        {
            return Parent;
        }

        IEnumerable<IPlasticTreeNode> IPlasticTreeNode.GetChildren()
        {
            return mChildren;
        }

        readonly string mName;
        readonly List<IPlasticTreeNode> mChildren;
    }
}
