/*
 * Builds an in-memory tree of repository contents for the browse view and finds paths within it.
 * The constructor walks the whole TreeNode hierarchy at once, creating one
 * BrowseRepositoryTreeNode per node and queuing each node's branch in BranchInfoCache.
 * FindAndSelectPath resolves a '/'-separated path against that tree, expands the parent's rows in
 * the TreeDataGrid, selects the match and scrolls it into view. Through IPlasticTree the grid sees
 * a single top-level node, the root.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Threading;

using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.BrowseRepository;

using AppUiFramework.DataGrid.Tree;
using AppUiFramework.Threading;

using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Tree;

namespace PlasticAvalonia.WorkspaceWindow.Views.BrowseRepository
{
    internal class BrowseRepositoryTree : IPlasticTree
    {
        readonly BrowseRepositoryTreeNode mRootNode;

        internal BrowseRepositoryTree(
            TreeNode node, RepositorySpec spec, string nodePath,
            NodeRelativePath clientPath)
        {
            mRootNode = BuildTree(node, spec, nodePath, clientPath, null);
        }

        internal BrowseRepositoryTreeNode GetRootNode()
        {
            return mRootNode;
        }

        internal bool FindAndSelectPath(string pathToFind, TreeDataGrid itemsTree)
        {
            // Selection is cleared up front, so a failed lookup leaves nothing selected.
            itemsTree.RowSelection.Clear();

            BrowseRepositoryTreeNode treeNode = mRootNode;

            if (BrowseRepositoryTreeNode.IsRootNode(pathToFind))
            {
                itemsTree.RowSelection.Select(AppUiFramework.DataGrid.Tree.TreeOperations.FindModelIndex(
                    itemsTree, treeNode, BrowseRepositoryTreeDefinition.AreEqual));

                return true;
            }

            // For "/src/app" this walks root, then "src", then "app"; a missing segment yields
            // null and the method returns false.
            treeNode = SearchChildByExpanding(treeNode, pathToFind);

            if (treeNode == null)
                return false;

            BrowseRepositoryTreeNode parent = (BrowseRepositoryTreeNode)((IPlasticTreeNode)treeNode).GetParent();

            if (parent != null)
            {
                // Expanding along the parent's index path puts the target among the grid's visible
                // rows before Select looks it up.
                TreeOperations.Expand(
                    itemsTree,
                    GetModelIndexPath(parent, mRootNode));
            }

            var itemPath = TreeOperations.Select(itemsTree, treeNode, BrowseRepositoryTreeDefinition.AreEqual);

            // Deferred at Background priority so the scroll runs after higher-priority dispatcher
            // work, such as the layout caused by expanding and selecting.
            PlasticDispatcher.InvokeAsync(
                () => itemsTree.RowsPresenter.BringIntoView(itemsTree.Rows.ModelIndexToRowIndex(itemPath)),
                DispatcherPriority.Background);

            return true;
        }

        internal static void QueueBranchLoadIfNecessary(
            BrowseRepositoryTreeNode node)
        {
            if (node == null || node.Node == null)
                return;

            // A node without an underlying TreeNode has no revision to read, so nothing is queued.
            BranchInfoCache.QueueBranchToLoad(node.RepSpec, node.Node.RevInfo.BranchId);
        }

        internal static BrowseRepositoryTreeNode SearchChildByExpanding(
            BrowseRepositoryTreeNode currentTreeNode, string fullPath)
        {
            // RemoveEmptyEntries drops leading, trailing and doubled slashes, so "/a//b/" yields
            // ["a", "b"], and "/" yields no tokens.
            string[] toks = fullPath.Split('/', StringSplitOptions.RemoveEmptyEntries);

            if (toks.Length == 0)
                return null;

            for (int i = 0; i < toks.Length; i++)
            {
                currentTreeNode = GetChild(
                    currentTreeNode, toks[i]);

                if (currentTreeNode == null)
                    return null;
            }

            return currentTreeNode;
        }

        static BrowseRepositoryTreeNode GetChild(
            BrowseRepositoryTreeNode parent, string name)
        {
            BrowseRepositoryTreeNode brtn = parent.GetChild(name);

            // Every node visited along the path is queued, not only the final one.
            QueueBranchLoadIfNecessary(brtn);

            return brtn;
        }

        static BrowseRepositoryTreeNode BuildTree(
            TreeNode node, RepositorySpec spec, string nodePath, NodeRelativePath relativePath,
            BrowseRepositoryTreeNode parent)
        {
            BrowseRepositoryTreeNode result = new BrowseRepositoryTreeNode(
                    node,
                    spec,
                    nodePath,
                    parent);

            // Queued for every node, files included, before checking whether there are children to
            // recurse into.
            BranchInfoCache.QueueBranchToLoad(spec, node.RevInfo.BranchId);

            if (!BrowseRepositoryInfoView.IsDirectory(node) || !node.HasChildren)
                return result;

            foreach (TreeNode child in node.Children)
            {
                // An xlink child switches to the xlink's repository spec, and because that spec is
                // passed down the recursion, every node beneath it uses it too.
                RepositorySpec childSpec = GetRepSpec(child, spec);

                // Each child's path is derived from its parent's path and its own name.
                string childPath = relativePath.Get(nodePath, child.Name);

                result.Children.Add(
                    BuildTree(child, childSpec, childPath,
                        relativePath, result));
            }

            return result;
        }

        static RepositorySpec GetRepSpec(TreeNode node, RepositorySpec parentSpec)
        {
            if (XlinkTreeNode.IsXlinkNode(node))
                return XlinkTreeNode.GetXlink(node).RepSpec;

            return parentSpec;
        }

        int IPlasticTree.GetNodesCount()
        {
            // Matches GetNodes, which exposes only the root; children are reached through the root
            // node.
            return 1;
        }

        IEnumerable<IPlasticTreeNode> IPlasticTree.GetNodes()
        {
            return new List<IPlasticTreeNode> { mRootNode };
        }

        void IPlasticTree.Filter(Filter filter, List<string> columnNames)
        {
        }

        static IndexPath GetModelIndexPath(BrowseRepositoryTreeNode targetTreeNode, BrowseRepositoryTreeNode rootNode)
        {
            List<int> tokens = new List<int>();
            // The leading 0 addresses the single root row, as the grid has exactly one top-level
            // item.
            tokens.Add(0);
            // Example: with RelativePath "src/app" on a '/' separator platform, "src" at index 2
            // under the root and "app" at index 0 under it, the result is [0, 2, 0]; an empty
            // relative path gives [0].
            var relativeTokens = targetTreeNode.RelativePath.Split(new char[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);

            if (relativeTokens.Length == 0)
                return new IndexPath(tokens);

            BrowseRepositoryTreeNode current = rootNode;

            for (int i = 0; i < relativeTokens.Length; i++)
            {
                var brtnChildren = current.Children;

                for (int j = 0; j < brtnChildren.Count; j++)
                {
                    if (PathHelper.IsSameName(brtnChildren[j].Node.Name, relativeTokens[i]))
                    {
                        tokens.Add(j);
                        current = brtnChildren[j];
                        break;
                    }
                }
            }
            return new IndexPath(tokens);
        }
    }
}
