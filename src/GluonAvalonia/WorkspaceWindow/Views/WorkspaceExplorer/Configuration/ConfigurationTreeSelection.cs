/*
 * Converts between the configuration TreeDataGrid's selection and workspace full paths.
 * GetPathsToFocus turns the current selection into distinct full paths, replacing each unchecked
 * node with the nearest checked row above it. SelectPaths and FindAndSelectPath go the other way:
 * they walk the node tree one path part at a time, expand the found node's parent in the grid,
 * select its row, and queue a scroll that brings the row into view. Grid index paths are rebuilt
 * from the node tree's child order under a root row at index 0, so they rely on the grid rows
 * following that same order.
 */
using System.Collections.Generic;
using System.IO;

using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Selection;
using Avalonia.Threading;

using Codice.Client.Common;
using Codice.CM.Common;

using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer;

using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.Tree;
using AppUiFramework.Threading;
using PlasticGui;

namespace GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Configuration
{
    internal static class ConfigurationTreeSelection
    {
        internal static List<ConfigurationTreeViewNode> GetSelectedNodes(Avalonia.Controls.TreeDataGrid configurationTree)
        {
            return TreeOperations.GetSelectedNodesOfType<ConfigurationTreeViewNode>(configurationTree);
        }

        internal static List<string> GetPathsToFocus(string wkPath, Avalonia.Controls.TreeDataGrid configurationTree)
        {
            List<string> focusPaths = new List<string>();

            foreach (ConfigurationTreeViewNode selectedNode in GetSelectedNodes(configurationTree))
            {
                // Unchecked nodes are replaced by a checked neighbour or ancestor, so the paths
                // saved for focus point at rows that are checked.
                ConfigurationTreeViewNode nodeToSelect =
                    GetCheckedSiblingOrParent(configurationTree, selectedNode);

                string focusPath = FullPath.Get(wkPath, nodeToSelect.RelativePath);

                // Several unchecked nodes can resolve to the same checked row, so each path is
                // kept only once, in first-seen order.
                if (!focusPaths.Contains(focusPath))
                    focusPaths.Add(focusPath);
            }

            return focusPaths;
        }

        internal static bool SelectPaths(
            string wkPath,
            List<string> pathsToSelect,
            Avalonia.Controls.TreeDataGrid configurationTree,
            ConfigurationTreeViewNode rootNode,
            System.Nullable<Avalonia.Vector> preferredScrollPosition = default(System.Nullable<Avalonia.Vector>))
        {
            // A null or empty list returns false and leaves the existing selection untouched.
            if(pathsToSelect == null || pathsToSelect.Count == 0)
                return false;

            // The selection is cleared once here, and each path is then selected with
            // bClearExistingSelection false, so the found rows add up into one multi-row
            // selection.
            configurationTree.RowSelection.Clear();

            bool bSelected = false;

            foreach(string pathToSelect in pathsToSelect)
            {
                if (FindAndSelectPath(
                    wkPath, configurationTree, rootNode, pathToSelect, false, preferredScrollPosition))
                {
                    // The result is true if at least one path was found, even when others were
                    // missing.
                    bSelected = true;
                }
            }

            return bSelected;
        }

        internal static bool FindAndSelectPath(
            string wkPath,
            Avalonia.Controls.TreeDataGrid configurationTree,
            ConfigurationTreeViewNode rootNode,
            string pathToFind,
            bool bClearExistingSelection,
            System.Nullable<Avalonia.Vector> preferredScrollPosition)
        {
            if(bClearExistingSelection)
                configurationTree.RowSelection.Clear();

            ConfigurationTreeViewNode nodeFound = rootNode;

            // The workspace root path itself selects the root node directly, without walking or
            // expanding.
            if(PathHelper.IsSamePath(wkPath, pathToFind))
            {
                TreeOperations.Select(
                    configurationTree, nodeFound, ConfigurationTreeDefinition.AreEqual);
                return true;
            }

            // The full path is made workspace-relative and then walked one part at a time from the
            // root.
            nodeFound = SearchChildByExpanding(nodeFound,
                WorkspacePath.GetWorkspaceRelativePath(wkPath, pathToFind));

            // When the path is not found, false is returned. If bClearExistingSelection was set,
            // the selection stays cleared.
            if (nodeFound == null)
                return false;

            ConfigurationTreeViewNode parentNodeFound = (ConfigurationTreeViewNode)nodeFound.GetParent();

            // The parent is expanded first so the node's row exists in the grid before Select
            // looks for it. A node with no parent needs no expansion.
            if (parentNodeFound != null)
                TreeOperations.Expand(configurationTree, GetModelIndexPath(rootNode, parentNodeFound));

            IndexPath modelIndex = TreeOperations.Select(configurationTree, nodeFound, ConfigurationTreeDefinition.AreEqual);

            // The scroll is queued at Render priority instead of done inline, so it runs after
            // this call returns. Any preferred offset is applied first, and BringIntoView then
            // moves to the selected row. When RowsPresenter is null, only the offset is applied.
            PlasticDispatcher.InvokeAsync(() =>
            {
                if(preferredScrollPosition.HasValue)
                    configurationTree.Scroll.Offset = preferredScrollPosition.Value;
                configurationTree.RowsPresenter?.BringIntoView(configurationTree.Rows.ModelIndexToRowIndex(modelIndex), null);
            }, DispatcherPriority.Render);
            return true;
        }

        private static ConfigurationTreeViewNode SearchChildByExpanding(ConfigurationTreeViewNode currentNode, string relativePath)
        {
            // Splitting uses the platform separator and drops empty entries, so "src//lib/" yields
            // ["src", "lib"]. An empty relative path returns null.
            string[] pathParts = relativePath.Split(Path.DirectorySeparatorChar, System.StringSplitOptions.RemoveEmptyEntries);
            if (pathParts.Length == 0)
                return null;

            for (int i = 0; i < pathParts.Length; i++)
            {
                // Each part must match a child of the node found so far; the first missing part
                // ends the search with null.
                currentNode = currentNode.FindChild(pathParts[i]);
                if (currentNode == null)
                    return null;
            }

            return currentNode;
        }

        private static IndexPath GetModelIndexPath(ConfigurationTreeViewNode rootNode, ConfigurationTreeViewNode targetNode)
        {
            List<int> modelIndexPath = new List<int>();
            // The leading 0 is the root row. For "src/lib", where src is the root's third child
            // and lib is src's first, the path becomes [0, 2, 0].
            modelIndexPath.Add(0);

            string[] pathParts = targetNode.RelativePath.Split(Path.DirectorySeparatorChar, System.StringSplitOptions.RemoveEmptyEntries);
            if(pathParts.Length == 0)
                return new IndexPath(modelIndexPath);

            ConfigurationTreeViewNode currentNode = rootNode;
            for (int i = 0; i < pathParts.Length; i++)
            {
                List<ConfigurationTreeViewNode> children = currentNode.Children;
                for (int j = 0; j < children.Count; j++)
                {
                    string nodeName = children[j].Node.Name;
                    // If no child matches a part, nothing is added for that level and the walk
                    // continues from the same node, so the index path comes out shorter than the
                    // relative path.
                    if (PathHelper.IsSameName(nodeName, pathParts[i]))
                    {
                        modelIndexPath.Add(j);
                        currentNode = children[j];
                        break;
                    }
                }
            }

            return new IndexPath(modelIndexPath);
        }

        private static ConfigurationTreeViewNode GetCheckedSiblingOrParent(
            Avalonia.Controls.TreeDataGrid tree,
            ConfigurationTreeViewNode node)
        {
            // A checked node is its own focus target.
            if (node.Node.IsChecked)
                return node;

            ConfigurationTreeViewNode parentNode = (ConfigurationTreeViewNode)node.GetParent();
            // An unchecked root has nothing above it, so the root itself is returned.
            if (parentNode == null)
                return node;

            int nodeRowIndex = TreeOperations.FindRowIndex(
                tree, node, null);

            int parentRowIndex = TreeOperations.FindRowIndex(
                tree, parentNode, null);

            // The scan moves upward through the rows between the node and its parent, nearest
            // first. These are earlier siblings and their visible descendants. For example, with
            // the parent at row 3 and the node at row 7, rows 6, 5 and 4 are checked in that
            // order.
            for (int i = nodeRowIndex - 1; i > parentRowIndex; i--)
            {
                ConfigurationTreeViewNode checkedNode = (ConfigurationTreeViewNode)
                    DataGridOperations.GetNodeAtRow<IPlasticTreeNode>(tree, i);

                if (checkedNode.Node.IsChecked)
                    return checkedNode;
            }

            // When no checked row lies between them, the search repeats from the parent. It climbs
            // until a checked node or the root is reached.
            return GetCheckedSiblingOrParent(tree, parentNode);
        }
    }
}
