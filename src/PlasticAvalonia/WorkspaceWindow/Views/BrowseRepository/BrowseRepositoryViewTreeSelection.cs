/*
 * Reads the current selection of the repository-browsing tree and moves the selection to a given
 * repository path. GetSelectedNodes and GetSelectedNode wrap PlasticTree and return an empty list
 * or null when no row is selected. FindAndSelectPath finds the target node by expanding the node
 * model. It then expands the target's parent in the TreeDataGrid, using a model index path that
 * GetModelIndexPath builds from the parent's RelativePath. Finally it selects the row and scrolls
 * to it on a later dispatcher pass.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Avalonia.Controls;
using PlasticGui;
using PlasticGui.WorkspaceWindow.BrowseRepository;

using Codice.CM.Common;
using Codice.CM.Common.Tree;

using AppUiFramework.DataGrid.Tree;

using DataGridTree = AppUiFramework.DataGrid.Tree.TreeOperations;

namespace PlasticAvalonia.WorkspaceWindow.Views.BrowseRepository
{
    internal static class BrowseRepositoryViewTreeSelection
    {
        internal static List<BrowseRepositoryTreeNode> GetSelectedNodes(PlasticTree<BrowseRepositoryTreeNode> itemsTree)
        {
            if (!itemsTree.HasSelectedRows())
                return new List<BrowseRepositoryTreeNode>();

            return itemsTree.GetSelectedNodes();
        }

        internal static BrowseRepositoryTreeNode GetSelectedNode(PlasticTree<BrowseRepositoryTreeNode> itemsTree)
        {
            if (!itemsTree.HasSelectedRows())
                return null;

            return itemsTree.GetSelectedNode();
        }

        /// <summary>
        /// Unlike GetSelectedNodes, this method and GetSelectedTreeNodes do not check
        /// HasSelectedRows first; they project each selected node to its RepSpec or TreeNode.
        /// </summary>
        internal static List<RepositorySpec> GetSelectedRepositorySpecs(PlasticTree<BrowseRepositoryTreeNode> itemsTree)
        {
            return itemsTree.GetSelectedNodes().Select(node => node.RepSpec).ToList();
        }

        internal static List<TreeNode> GetSelectedTreeNodes(PlasticTree<BrowseRepositoryTreeNode> itemsTree)
        {
            return itemsTree.GetSelectedNodes().Select(node => node.Node).ToList();
        }

        internal static bool FindAndSelectPath(
            string pathToFind,
            TreeDataGrid itemsTree,
            BrowseRepositoryTreeNode rootNode)
        {
            // Clearing first means that a path which cannot be found leaves no row selected.
            itemsTree.RowSelection.Clear();

            BrowseRepositoryTreeNode targetNode = rootNode;

            // The root path needs no search or expansion; the root row is found by comparing
            // RelativePath through AreEqual.
            if (BrowseRepositoryTreeNode.IsRootNode(pathToFind))
            {
                itemsTree.RowSelection.Select(
                    DataGridTree.FindModelIndex(
                        itemsTree,
                        targetNode,
                        BrowseRepositoryTreeDefinition.AreEqual));

                return true;
            }

            // Walks the node model, expanding as it goes, to find the node at pathToFind; null
            // means no such node.
            targetNode = BrowseRepositoryTree.SearchChildByExpanding(targetNode, pathToFind);

            if (targetNode == null)
                return false;

            BrowseRepositoryTreeNode parentNode = (BrowseRepositoryTreeNode)((IPlasticTreeNode)targetNode).GetParent();
            // The parent must be expanded in the grid before the target's row exists to be
            // selected. A node without a parent needs no expansion.
            if (parentNode != null)
                DataGridTree.Expand(itemsTree, GetModelIndexPath(parentNode, rootNode));

            IndexPath modelIndex = DataGridTree.Select(
                itemsTree,
                targetNode,
                BrowseRepositoryTreeDefinition.AreEqual);

            // Scrolling is queued at Background priority so it runs after the grid has created
            // rows for the newly expanded parent, and modelIndex is mapped to a row index only at
            // that point.
            AppUiFramework.Threading.PlasticDispatcher.InvokeAsync(
                () => itemsTree.RowsPresenter.BringIntoView(itemsTree.Rows.ModelIndexToRowIndex(modelIndex)),
                Avalonia.Threading.DispatcherPriority.Background);

            return true;
        }

        /// <summary>
        /// Builds a node's grid model index path by matching each segment of its RelativePath
        /// against child names from the root down, with a leading 0 for the root's top-level
        /// position. Example: if segments "src" and "lib" lead to root child 2 and then child 0 of
        /// src, the result is [0, 2, 0]. An empty path gives [0], the root itself.
        /// </summary>
        static IndexPath GetModelIndexPath(
            BrowseRepositoryTreeNode targetTreeNode,
            BrowseRepositoryTreeNode rootNode)
        {
            List<int> result = new List<int>();
            result.Add(0);

            string[] paths = targetTreeNode.RelativePath.Split(
                Path.DirectorySeparatorChar,
                System.StringSplitOptions.RemoveEmptyEntries);
            if (paths.Length == 0)
                return new IndexPath(result);

            BrowseRepositoryTreeNode currentNode = rootNode;

            for (int i = 0; i < paths.Length; i++)
            {
                var children = currentNode.Children;
                for (int j = 0; j < children.Count; j++)
                {
                    string currentItem = children[j].Node.Name;
                    // Names are compared with PathHelper.IsSameName rather than ==, and the first
                    // matching child wins.
                    if (Codice.Client.Common.PathHelper.IsSameName(currentItem, paths[i]))
                    {
                        result.Add(j);
                        currentNode = children[j];
                        break;
                    }
                }
            }

            return new IndexPath(result);
        }
    }
}
