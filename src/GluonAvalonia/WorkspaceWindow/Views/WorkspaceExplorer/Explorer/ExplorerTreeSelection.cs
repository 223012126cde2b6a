/*
 * Reads and changes the selection of the workspace explorer tree grid. It turns selected nodes
 * into full paths for rename, delete, move-destination and refocus actions, and selects paths
 * again after the tree changes. Reading goes through IWorkspaceExplorerTree.Tree, while selecting
 * works on the TreeDataGrid together with an ExplorerTree model that holds the nodes.
 * FindAndSelectPath walks the model one path segment at a time, expanding each level. It then
 * expands the target's parent in the grid by index path, selects the row, and scrolls to it later
 * on the dispatcher. GetPathsToFocus yields paths that still exist on disk, which SelectPaths can
 * select again.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Threading;

using AppUiFramework.DataGrid.Tree;
using AppUiFramework.Threading;

using Codice.Client.Common.GameUI;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Operations;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer;
using PlasticGui;
using Avalonia;

namespace GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    internal static class ExplorerTreeSelection
    {
        internal static List<ExplorerTreeViewNode> GetSelectedNodes(
            IWorkspaceExplorerTree explorerTree)
        {
            return AppUiFramework.DataGrid.Tree.TreeOperations.GetSelectedNodesOfType<
                ExplorerTreeViewNode>(explorerTree.Tree);
        }

        /// <summary>
        /// Wraps each selected node together with its relative path and the workspace path, in the
        /// order GetSelectedNodes returns them.
        /// </summary>
        internal static List<ConfigurationTreeNodeWithFullPath> GetSelectedTreeNodesWithFullPaths(
            string wkPath,
            IWorkspaceExplorerTree explorerTree)
        {
            List<ConfigurationTreeNodeWithFullPath> paths =
                new List<ConfigurationTreeNodeWithFullPath>();

            foreach (ExplorerTreeViewNode node in GetSelectedNodes(explorerTree))
            {
                paths.Add(new ConfigurationTreeNodeWithFullPath(
                    node.Node, node.RelativePath, wkPath));
            }

            return paths;
        }

        /// <summary>
        /// Uses only the first selected node. Controlled means its node is not a
        /// PrivateConfigurationTreeNode. Returns null, with both flags false, when nothing is
        /// selected or the selected entry wraps no node.
        /// </summary>
        internal static string GetSelectedPathToRename(
            string wkPath,
            IWorkspaceExplorerTree explorerTree,
            out bool bIsDirectory,
            out bool bIsControlled)
        {
            // Both out parameters get values before any return, as C# requires.
            bIsDirectory = false;
            bIsControlled = false;

            ExplorerTreeViewNode selectedNode = GetSelectedNode(explorerTree);

            if (selectedNode == null || selectedNode.Node == null)
                return null;

            bIsControlled = !(selectedNode.Node is PrivateConfigurationTreeNode);
            bIsDirectory = selectedNode.Node.IsDirectory;

            return FullPath.Get(wkPath, selectedNode.RelativePath);
        }

        /// <summary>
        /// Sorts the selection into full-path lists: anything that is not private counts as
        /// controlled, and private items are split into directories and files. Returns false with
        /// three empty lists when no rows are selected, and true otherwise, even if a list stays
        /// empty.
        /// </summary>
        internal static bool GetSelectedPathsToDelete(
            string wkPath,
            IWorkspaceExplorerTree explorerTree,
            out List<string> controlled,
            out List<string> privateDirectories,
            out List<string> privateFiles)
        {
            controlled = new List<string>();
            privateDirectories = new List<string>();
            privateFiles = new List<string>();

            if (!TreeOperations.HasSelectedRows(explorerTree.Tree))
                return false;

            foreach (ExplorerTreeViewNode node in GetSelectedNodes(explorerTree))
            {
                if (!(node.Node is PrivateConfigurationTreeNode))
                {
                    controlled.Add(FullPath.Get(wkPath, node.RelativePath));
                    continue;
                } 

                if (node.Node.IsDirectory)
                {
                    privateDirectories.Add(FullPath.Get(wkPath, node.RelativePath));
                    continue;
                }

                privateFiles.Add(FullPath.Get(wkPath, node.RelativePath));
            }

            return true;
        }

        /// <summary>
        /// Only a controlled directory can be a destination. The first selected node gives null if
        /// it is missing, is private, or is a file.
        /// </summary>
        internal static string GetSelectedDestinationPath(
            string wkPath, IWorkspaceExplorerTree explorerTree)
        {
            ExplorerTreeViewNode selectedNode = GetSelectedNode(explorerTree);

            if (selectedNode == null || selectedNode.Node == null)
                return null;

            if (selectedNode.Node is PrivateConfigurationTreeNode)
                return null;

            if (!selectedNode.Node.IsDirectory)
                return null;

            return FullPath.Get(wkPath, selectedNode.RelativePath);
        }

        /// <summary>
        /// Keeps the selected full paths that still exist on disk as a directory or a file. If none
        /// remain, for example because every selected item was deleted, the result is a single
        /// fallback from FindNearestOlderSibling instead. An empty selection returns the empty list
        /// unchanged.
        /// </summary>
        internal static List<string> GetPathsToFocus(
            string wkPath,
            IWorkspaceExplorerTree explorerTree,
            ExplorerTree expandedTree)
        {
            List<string> previouslySelectedPaths = GetSelectedPaths(wkPath, explorerTree);

            if (previouslySelectedPaths.Count == 0)
                return previouslySelectedPaths;

            List<string> existingPaths = new List<string>();

            foreach (string path in previouslySelectedPaths)
            {
                if (System.IO.Directory.Exists(path) || System.IO.File.Exists(path))
                    existingPaths.Add(path);
            }

            if (existingPaths.Count == 0)
                existingPaths.Add(FindNearestOlderSibling(wkPath, explorerTree, expandedTree));

            return existingPaths;
        }

        /// <summary>
        /// Clears the selection once up front. Each path is then selected without clearing and
        /// without reloading, so every path that is found ends up selected together. Returns true
        /// if at least one path was found. Null or empty input returns false and leaves the
        /// selection as it was.
        /// </summary>
        internal static bool SelectPaths(
            string wkPath,
            List<string> pathsToSelect,
            TreeDataGrid explorerTree,
            ExplorerTree expandedTree,
            Vector? preferredScrollPosition)
        {
            if (pathsToSelect == null || pathsToSelect.Count == 0)
                return false;

            explorerTree.RowSelection.Clear();

            bool bIsSelected = false;

            foreach (string pathToSelect in pathsToSelect)
            {
                if (FindAndSelectPath(
                        wkPath,
                        pathToSelect,
                        explorerTree,
                        expandedTree,
                        false,
                        false,
                        preferredScrollPosition))
                {
                    bIsSelected = true;
                }
            }

            return bIsSelected;
        }

        internal static bool FindAndSelectPath(
            string wkPath,
            string pathToFind,
            TreeDataGrid explorerTree,
            ExplorerTree expandedTree,
            bool bReloadParentIfNotFound,
            bool bClearExistingSelection,
            Vector? preferredScrollPosition)
        {
            if (bClearExistingSelection)
                explorerTree.RowSelection.Clear();

            ExplorerTreeViewNode parentNode = expandedTree.GetRootNode();

            // The workspace root path selects the root node directly, without walking the model.
            if (Codice.Client.Common.PathHelper.IsSamePath(wkPath, pathToFind))
            {
                TreeOperations.Select(
                    explorerTree,
                    parentNode,
                    ExplorerTreeDefinition.AreEqual);
                return true;
            }

            // Converts to a workspace-relative path and walks the model. parentNode then holds the
            // target node itself, or null if some segment is missing.
            parentNode = SearchChildByExpanding(
                expandedTree,
                parentNode,
                Codice.Client.Common.WorkspacePath.GetWorkspaceRelativePath(wkPath, pathToFind),
                bReloadParentIfNotFound);

            if (parentNode == null)
                return false;

            // The target's parent is expanded in the grid, located by its index path, so the
            // target's row exists before it is selected.
            ExplorerTreeViewNode parentNodeOfParentNode =
                (ExplorerTreeViewNode)parentNode.GetParent();

            if (parentNodeOfParentNode != null)
            {
                TreeOperations.Expand(
                    explorerTree,
                    GetModelIndexPath(expandedTree, parentNodeOfParentNode));
            }

            var modelIndex = TreeOperations.Select(
                explorerTree,
                parentNode,
                ExplorerTreeDefinition.AreEqual);
            // Deferred at render priority so that it runs after layout has realized the rows. The
            // preferred scroll offset is restored first, then the selected row is brought into
            // view; a grid without a rows presenter skips this step.
            PlasticDispatcher.InvokeAsync(() =>
            {
                if (preferredScrollPosition.HasValue && explorerTree.Scroll != null)
                    explorerTree.Scroll.Offset = preferredScrollPosition.Value;

                explorerTree.RowsPresenter?.BringIntoView(
                    explorerTree.Rows.ModelIndexToRowIndex(modelIndex));
            }, DispatcherPriority.Render);

            return true;
        }

        /// <summary>
        /// Full paths come out in the order GetSelectedNodes returns the nodes.
        /// </summary>
        internal static List<string> GetSelectedPaths(
            string wkPath, IWorkspaceExplorerTree explorerTree)
        {
            List<string> paths = new List<string>();

            foreach (ExplorerTreeViewNode node in GetSelectedNodes(explorerTree))
            {
                paths.Add(FullPath.Get(wkPath, node.RelativePath));
            }

            return paths;
        }

        internal static string GetSelectedPath(
            string wkPath, IWorkspaceExplorerTree explorerTree)
        {
            List<string> selectedPaths = GetSelectedPaths(wkPath, explorerTree);

            if (selectedPaths.Count == 0)
                return null;

            return selectedPaths[0];
        }

        /// <summary>
        /// Splits the path on the platform separator and drops empty segments; with '/' as the
        /// separator, "src/lib/a.cs" becomes ["src", "lib", "a.cs"]. It descends one child per
        /// segment and expands each node it finds in the model, the last one included. Returns null
        /// for an empty path or at the first segment that is missing.
        /// </summary>
        internal static ExplorerTreeViewNode SearchChildByExpanding(
            ExplorerTree expandedTree,
            ExplorerTreeViewNode currentNode,
            string relativePath,
            bool bReloadParentIfNotFound)
        {
            string[] dirs = relativePath.Split(
                new char[] { System.IO.Path.DirectorySeparatorChar },
                StringSplitOptions.RemoveEmptyEntries);

            if (dirs.Length == 0)
                return null;

            for (int i = 0; i < dirs.Length; i++)
            {
                currentNode = GetChildNode(
                    expandedTree,
                    currentNode,
                    dirs[i],
                    bReloadParentIfNotFound);

                if (currentNode == null)
                    return null;

                expandedTree.Expand(currentNode);
            }

            return currentNode;
        }

        /// <summary>
        /// Looks up the child by name. Only on a miss does bReloadParentIfNotFound matter: if it is
        /// set, GetChild is called once more; otherwise null is returned at once.
        /// </summary>
        static ExplorerTreeViewNode GetChildNode(
            ExplorerTree expandedTree,
            ExplorerTreeViewNode parentNode,
            string name,
            bool bReloadParentIfNotFound)
        {
            ExplorerTreeViewNode childNode = expandedTree.GetChild(parentNode, name);

            if (childNode != null)
                return childNode;

            if (!bReloadParentIfNotFound)
                return childNode;

            return expandedTree.GetChild(parentNode, name);
        }

        /// <summary>
        /// Builds the grid index path. It starts with 0 for the single root row, then adds, for
        /// each segment, the position of the matching child among the model's children, compared
        /// with PathHelper.IsSameName. For example, "src/lib", where src is root child 2 and lib is
        /// src's child 0, gives [0, 2, 0]. This relies on the model's child order matching the
        /// grid's row order.
        /// </summary>
        static IndexPath GetModelIndexPath(
            ExplorerTree expandedTree,
            ExplorerTreeViewNode targetNode)
        {
            List<int> indexes = new List<int>();

            indexes.Add(0);

            string[] dirs = targetNode.RelativePath.Split(
                new char[] { System.IO.Path.DirectorySeparatorChar },
                StringSplitOptions.RemoveEmptyEntries);

            if (dirs.Length == 0)
                return new IndexPath(indexes);

            ExplorerTreeViewNode parentNode = expandedTree.GetRootNode();

            for (int i = 0; i < dirs.Length; i++)
            {
                List<ExplorerTreeViewNode> children = expandedTree.GetChildren(parentNode);

                for (int k = 0; k < children.Count; k++)
                {
                    string nodeName = children[k].Node.Name;

                    if (Codice.Client.Common.PathHelper.IsSameName(nodeName, dirs[i]))
                    {
                        indexes.Add(k);
                        parentNode = children[k];
                        break;
                    }
                }
            }

            return new IndexPath(indexes);
        }

        /// <summary>
        /// Scans the children of the first selected node's parent in model order, stopping at that
        /// node (compared by reference). It remembers the last earlier sibling that exists on disk
        /// and returns its full path; with no such sibling, it returns the parent's full path.
        /// Returns null when no rows are selected.
        /// </summary>
        static string FindNearestOlderSibling(
            string wkPath, IWorkspaceExplorerTree explorerTree, ExplorerTree expandedTree)
        {
            if (!TreeOperations.HasSelectedRows(explorerTree.Tree))
                return null;

            IPlasticTreeNode selectedNode = GetSelectedNode(explorerTree);
            ExplorerTreeViewNode parentNode = (ExplorerTreeViewNode)selectedNode.GetParent();

            string previousExistingNode = null;

            foreach (ExplorerTreeViewNode child in expandedTree.GetChildren(parentNode))
            {
                if (child == selectedNode)
                    break;

                string path = FullPath.Get(wkPath, child.RelativePath);
                bool bExists = child.Node.IsDirectory ?
                    System.IO.Directory.Exists(path) :
                    System.IO.File.Exists(path);

                if (bExists)
                    previousExistingNode = path;
            }

            if(!string.IsNullOrEmpty(previousExistingNode))
                return previousExistingNode;

            return FullPath.Get(wkPath, parentNode.RelativePath);
        }

        /// <summary>
        /// Returns the first of the selected nodes, or null when the selection is empty.
        /// </summary>
        static ExplorerTreeViewNode GetSelectedNode(IWorkspaceExplorerTree explorerTree)
        {
            List<ExplorerTreeViewNode> selectedNodes = GetSelectedNodes(explorerTree);

            if (selectedNodes.Count == 0)
                return null;

            return selectedNodes[0];
        }
    }
}
