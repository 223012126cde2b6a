// Stand-in for PlasticGui's dependencies tree: each change with, below it, the changes it depends on.
using System.Collections.Generic;
using System.Linq;

using Codice.Client.BaseCommands;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public class DependencyNode : IPlasticTreeNode
    {
        public ChangeInfo ChangeInfo { get; }

        DependencyNode(ChangeInfo changeInfo, DependencyNode parent)
        {
            ChangeInfo = changeInfo;
            mParent = parent;
        }

        internal static DependencyNode Build(ChangeDependencies dependencies)
        {
            DependencyNode result = new DependencyNode(dependencies.Change, null);
            result.mChildren.AddRange(dependencies.Dependencies.Select(change => new DependencyNode(change, result)));
            return result;
        }

        int IPlasticTreeNode.GetChildrenCount()
        {
            return mChildren.Count;
        }

        IPlasticTreeNode IPlasticTreeNode.GetParent()
        {
            return mParent;
        }

        IEnumerable<IPlasticTreeNode> IPlasticTreeNode.GetChildren()
        {
            return mChildren;
        }

        readonly DependencyNode mParent;
        readonly List<DependencyNode> mChildren = new List<DependencyNode>();
    }

    public class DependencyTree : IPlasticTree
    {
        public static DependencyTree Build(IList<ChangeDependencies> dependencies)
        {
            DependencyTree result = new DependencyTree();
            result.mNodes.AddRange(dependencies.Select(DependencyNode.Build));
            return result;
        }

        int IPlasticTree.GetNodesCount()
        {
            return mNodes.Count;
        }

        IEnumerable<IPlasticTreeNode> IPlasticTree.GetNodes()
        {
            return mNodes;
        }

        void IPlasticTree.Filter(Filter filter, List<string> columnNames)
        {
        }

        readonly List<DependencyNode> mNodes = new List<DependencyNode>();
    }
}
