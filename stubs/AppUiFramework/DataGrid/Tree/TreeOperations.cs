// Stand-in for the AppUiFramework UI toolkit: finds the first shown row of a tree whose node matches.
using System;

using Avalonia.Controls;

using PlasticGui;

namespace AppUiFramework.DataGrid.Tree
{
    public static class TreeOperations
    {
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
    }
}
