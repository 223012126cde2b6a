// Stand-in for PlasticGui: the check state of a tree's items; a category is checked when all its items are.
using System.Collections.Generic;
using System.Linq;

namespace PlasticGui
{
    public interface ICheckablePlasticTreeNode
    {
        bool IsChecked { get; set; }
    }

    public interface ICheckablePlasticTreeCategory : IPlasticTreeNode
    {
        string GetHeaderText();
    }

    public static class CheckableItems
    {
        public static bool? GetIsCheckedValue(IPlasticTreeNode node)
        {
            ICheckablePlasticTreeNode item = node as ICheckablePlasticTreeNode;

            if (item != null)
                return item.IsChecked;

            List<bool?> values = node.GetChildren().Select(GetIsCheckedValue).Distinct().ToList();

            return values.Count == 1 ? values[0] : values.Count == 0 ? false : null;
        }
    }
}
