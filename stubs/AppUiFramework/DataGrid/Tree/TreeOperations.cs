// Stand-in for the AppUiFramework UI toolkit: finds the first shown row of a tree whose node matches, and finds,
// expands and selects a node by its model index (nodes equal by default).
using System;
using System.Collections.Generic;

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
            ((HierarchicalTreeDataGridSource<IPlasticTreeNode>)tree.Source).Expand(modelIndex);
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
