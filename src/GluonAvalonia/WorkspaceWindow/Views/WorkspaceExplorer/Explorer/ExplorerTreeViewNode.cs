/*
 * Wraps a configuration tree node for a tree view, building child wrappers lazily and caching
 * them. Each node carries a path relative to the workspace root, made by joining its parent's path
 * and its own name with the separator for the workspace path. The interface members never build
 * children: they report the underlying count but return only children already cached by the
 * internal GetChildren.
 */
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using PlasticGui;

namespace GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    internal class ExplorerTreeViewNode : IPlasticTreeNode
    {
        internal readonly ConfigurationTreeNode Node;
        internal readonly string RelativePath;
        internal VfsFileState VfsFileState;

        internal static ExplorerTreeViewNode CreateRootNode(
            string wkPath,
            ExplorerTreeModel model,
            ConfigurationTreeNode rootNode,
            string relativePath)
        {
            return new ExplorerTreeViewNode(rootNode, null, relativePath);
        }

        public IPlasticTreeNode GetParent()
        {
            return mParent;
        }

        /// <summary>
        /// The first call builds and caches one wrapper per underlying child, and later calls
        /// return that same list, so changes to Node.Children afterwards are not picked up. Under
        /// the root, whose RelativePath is empty, a child's path is just its name. Deeper down, a
        /// parent at "src" and a child "lib" give "src" and "lib" joined by the workspace
        /// separator.
        /// </summary>
        internal List<ExplorerTreeViewNode> GetChildren(string wkPath, ExplorerTreeModel model)
        {
            if (mChildren != null)
                return mChildren;

            mChildren = new List<ExplorerTreeViewNode>();

            foreach (ConfigurationTreeNode child in Node.Children)
            {
                mChildren.Add(new ExplorerTreeViewNode(child, this, string.IsNullOrEmpty(RelativePath) ?
                    child.Name :
                    WorkspacePath.ConcatWorkspacePath(
                        RelativePath, child.Name, WorkspacePath.GetDirectorySeparator(wkPath))));
            }

            return mChildren;
        }

        /// <summary>
        /// Linear scan that forces the children to be built. Returns null when no child name
        /// matches under PathHelper.IsSameName.
        /// </summary>
        internal ExplorerTreeViewNode GetChild(string name, string wkPath, ExplorerTreeModel model)
        {
            foreach (ExplorerTreeViewNode child in GetChildren(wkPath, model))
            {
                if (PathHelper.IsSameName(child.Node.Name, name))
                    return child;
            }

            return null;
        }

        int IPlasticTreeNode.GetChildrenCount()
        {
            // Reports the underlying count even before any wrappers exist, so a count is available
            // without building children.
            return mChildren != null ? mChildren.Count : Node.Children.Count;
        }

        IEnumerable<IPlasticTreeNode> IPlasticTreeNode.GetChildren()
        {
            // Returns an empty list, not the underlying children, until the internal GetChildren
            // has run.
            return mChildren ?? new List<ExplorerTreeViewNode>();
        }

        ExplorerTreeViewNode(ConfigurationTreeNode node, ExplorerTreeViewNode parent, string relativePath)
        {
            Node = node;
            mParent = parent;
            RelativePath = relativePath;
        }

        List<ExplorerTreeViewNode> mChildren;

        readonly ExplorerTreeViewNode mParent;
    }
}
