// Stand-in for PlasticGui's repository browser model: a node of the browsed tree, its item, repository and path relative to the tree's root.
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Tree;

namespace PlasticGui.WorkspaceWindow.BrowseRepository
{
    public class BrowseRepositoryTreeNode : IPlasticTreeNode
    {
        public BrowseRepositoryTreeNode(
            TreeNode node, RepositorySpec repSpec, string relativePath, BrowseRepositoryTreeNode parent)
        {
            Node = node;
            RepSpec = repSpec;
            RelativePath = relativePath;
            mParent = parent;
        }

        public TreeNode Node { get; }
        public RepositorySpec RepSpec { get; }
        public string RelativePath { get; }
        public List<BrowseRepositoryTreeNode> Children { get; } = new List<BrowseRepositoryTreeNode>();

        public static bool IsRootNode(string path)
        {
            return string.IsNullOrEmpty(path) || path == "/";
        }

        public BrowseRepositoryTreeNode GetChild(string name)
        {
            return Children.FirstOrDefault(child => PathHelper.IsSameName(child.Node.Name, name));
        }

        int IPlasticTreeNode.GetChildrenCount()
        {
            return Children.Count;
        }

        IPlasticTreeNode IPlasticTreeNode.GetParent()
        {
            return mParent;
        }

        IEnumerable<IPlasticTreeNode> IPlasticTreeNode.GetChildren()
        {
            return Children;
        }

        readonly BrowseRepositoryTreeNode mParent;
    }
}
