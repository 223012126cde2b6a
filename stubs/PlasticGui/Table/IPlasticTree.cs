// Stand-in for PlasticGui: a tree of nodes that a tree view shows and filters, and the key that tells its nodes apart.
using System.Collections.Generic;

namespace PlasticGui
{
    public interface IPlasticTree
    {
        int GetNodesCount();
        IEnumerable<IPlasticTreeNode> GetNodes();
        void Filter(Filter filter, List<string> columnNames);
    }

    public interface IPlasticTree<T>
    {
        void FillItemsAndSelectRows(IPlasticTree tree, List<IPlasticTreeNode> nodesToSelect, Filter filter);
    }

    public interface IPlasticTreeNode
    {
        int GetChildrenCount();
        IPlasticTreeNode GetParent();
        IEnumerable<IPlasticTreeNode> GetChildren();
    }

    public interface IPlasticTreeNodeKey
    {
        string GetKey();
    }
}
