// Stand-in for the UI toolkit's tree helpers: the selected nodes of a tree of a given type, and whether bounds are empty.
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;

namespace AppUiFramework.DataGrid.Tree
{
    public static class TreeDataGridExtensions
    {
        public static List<T> GetSelectedNodesOfType<T>(this TreeDataGrid tree)
        {
            return TreeOperations.GetSelectedNodesOfType<T>(tree);
        }
    }
}

namespace AppUiFramework
{
    public static class RectExtensions
    {
        public static bool IsEmpty(this Rect rect)
        {
            return rect.Width <= 0 || rect.Height <= 0;
        }
    }
}
