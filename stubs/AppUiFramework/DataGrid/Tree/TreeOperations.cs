// Stand-in for the AppUiFramework UI toolkit: finds the first shown row of a tree whose node matches, finds, expands
// and selects a node by its model index, and gives the selected nodes (nodes equal by default).
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;

using PlasticGui;

namespace AppUiFramework.DataGrid.Tree
{
    public static class TreeOperations
    {
        public static Func<IPlasticTree, IPlasticTreeNode, bool> BuildExpandAllFunction()
        {
            return (tree, node) => true;
        }

        public static int GetFirstIndexThatMatches(TreeDataGrid tree, Func<IPlasticTreeNode, bool> match)
        {
            for (int i = 0; i < tree.Rows.Count; i++)
            {
                if (tree.Rows[i].Model is IPlasticTreeNode node && match(node))
                    return i;
            }

            return -1;
        }

        public static IPlasticTreeNode GetFirstItemThatMatches(TreeDataGrid tree, Func<IPlasticTreeNode, bool> match)
        {
            int index = GetFirstIndexThatMatches(tree, match);
            return index == -1 ? null : (IPlasticTreeNode)tree.Rows[index].Model;
        }

        public static IPlasticTreeNode GetFirstNode(TreeDataGrid tree)
        {
            return tree.Rows.Count == 0 ? null : (IPlasticTreeNode)tree.Rows[0].Model;
        }

        public static IndexPath FindModelIndex(
            TreeDataGrid tree, IPlasticTreeNode node, Func<IPlasticTreeNode, IPlasticTreeNode, bool> areEqual)
        {
            return FindModelIndex(
                ((HierarchicalTreeDataGridSource<IPlasticTreeNode>)tree.Source).Items,
                node,
                areEqual ?? ((x, y) => x.Equals(y)),
                default);
        }

        public static void Expand(TreeDataGrid tree, IndexPath modelIndex)
        {
            for (int i = 1; i <= modelIndex.Count; i++)
                ((HierarchicalTreeDataGridSource<IPlasticTreeNode>)tree.Source).Expand(modelIndex.Slice(0, i));
        }

        public static bool IsExpanded(TreeDataGrid tree, IPlasticTreeNode node)
        {
            IndexPath modelIndex = FindModelIndex(tree, node, null);
            int rowIndex = modelIndex == default ? -1 : tree.Rows.ModelIndexToRowIndex(modelIndex);

            return rowIndex >= 0 && tree.Rows[rowIndex] is IExpander expander && expander.IsExpanded;
        }

        public static void Collapse(
            TreeDataGrid tree, IPlasticTreeNode node, Func<IPlasticTreeNode, IPlasticTreeNode, bool> areEqual)
        {
            IndexPath modelIndex = FindModelIndex(tree, node, areEqual);

            if (modelIndex != default)
                ((HierarchicalTreeDataGridSource<IPlasticTreeNode>)tree.Source).Collapse(modelIndex);
        }

        public static bool HasSelectedRows(TreeDataGrid tree)
        {
            return tree.RowSelection.Count > 0;
        }

        public static List<T> GetSelectedNodesOfType<T>(TreeDataGrid tree)
        {
            return tree.RowSelection.SelectedItems.OfType<T>().ToList();
        }

        public static void ClearSelectionIfSenderOutside(TreeDataGrid tree, IPlasticTreeNode sender)
        {
            if (tree.RowSelection.SelectedItems.Contains(sender))
                return;

            tree.RowSelection.Clear();
            Select(tree, sender, (x, y) => x == y);
        }

        public static int FindRowIndex(
            TreeDataGrid tree, IPlasticTreeNode node, Func<IPlasticTreeNode, IPlasticTreeNode, bool> areEqual)
        {
            return GetFirstIndexThatMatches(tree, other => areEqual == null ? other == node : areEqual(other, node));
        }

        public static void Expand(
            TreeDataGrid tree, IPlasticTreeNode node, Func<IPlasticTreeNode, IPlasticTreeNode, bool> areEqual)
        {
            if (node != null)
                Expand(tree, FindModelIndex(tree, node, areEqual));
        }

        public static IndexPath Select(
            TreeDataGrid tree, IPlasticTreeNode node, Func<IPlasticTreeNode, IPlasticTreeNode, bool> areEqual)
        {
            IndexPath result = FindModelIndex(tree, node, areEqual);
            tree.RowSelection.Select(result);
            return result;
        }

        static IndexPath FindModelIndex(
            IEnumerable<IPlasticTreeNode> nodes,
            IPlasticTreeNode node,
            Func<IPlasticTreeNode, IPlasticTreeNode, bool> areEqual,
            IndexPath parentIndex)
        {
            int i = 0;

            foreach (IPlasticTreeNode candidate in nodes)
            {
                IndexPath index = parentIndex.Append(i++);

                if (areEqual(candidate, node))
                    return index;

                IndexPath childIndex = FindModelIndex(candidate.GetChildren(), node, areEqual, index);

                if (childIndex != default)
                    return childIndex;
            }

            return default;
        }
    }
}
