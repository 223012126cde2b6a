// Stand-in for the XDiffGui semantic outline: the differences grouped in categories (added, deleted, modified, moved,
// renamed) as tree nodes in the order of the file, and the description of each difference.
using System.Collections.Generic;
using System.Linq;

using Codice.CM.SemanticMerge;
using Codice.Tree;

using PlasticGui;

namespace XDiffGui.Semantic
{
    public enum DifferenceCategoryType
    {
        Added,
        MultifileMove,
        Moved,
        Modified,
        Renamed,
        Deleted
    }

    public interface ITreeViewNode
    {
        int GetChildrenCount();
    }

    public class DifferenceNode : ITreeViewNode
    {
        public DifferenceCategory Category { get; }
        public Difference Difference { get; }

        public DifferenceNode(DifferenceCategory category, Difference difference)
        {
            Category = category;
            Difference = difference;
        }

        int ITreeViewNode.GetChildrenCount()
        {
            return 0;
        }
    }

    public class DifferenceCategory : ITreeViewNode
    {
        public DifferenceCategoryType Type { get; }
        public List<DifferenceNode> Differences { get; private set; } = new List<DifferenceNode>();

        public DifferenceCategory(DifferenceCategoryType type)
        {
            Type = type;
        }

        public void SetDifferences(List<DifferenceNode> differences)
        {
            Differences = differences;
        }

        public List<ITreeViewNode> GetChildren()
        {
            return Differences.Cast<ITreeViewNode>().ToList();
        }

        int ITreeViewNode.GetChildrenCount()
        {
            return Differences.Count;
        }

        public static string GetCategoryName(DifferenceCategoryType type)
        {
            return TextFromName.Build(type.ToString());
        }
    }

    public static class DifferencesTreeBuilder
    {
        public static List<DifferenceCategory> BuildDifferencesCategories(DiffResult diffResult)
        {
            List<DifferenceCategory> result = new List<DifferenceCategory>();

            foreach (IGrouping<DifferenceCategoryType, Difference> group in diffResult.Differences
                .OrderBy(d => d, new DifferencesByLocationComparer())
                .GroupBy(GetCategoryType).OrderBy(g => g.Key))
            {
                DifferenceCategory category = new DifferenceCategory(group.Key);
                category.SetDifferences(group.Select(d => new DifferenceNode(category, d)).ToList());
                result.Add(category);
            }

            return result;
        }

        static DifferenceCategoryType GetCategoryType(Difference difference)
        {
            switch (difference.Type)
            {
                case DifferenceType.ADDED:
                    return DifferenceCategoryType.Added;
                case DifferenceType.DELETED:
                    return DifferenceCategoryType.Deleted;
                case DifferenceType.CHANGED:
                    return DifferenceCategoryType.Modified;
                default:
                    return GetMovedCategoryType((DiffMoved)difference);
            }
        }

        static DifferenceCategoryType GetMovedCategoryType(DiffMoved moved)
        {
            return MovedTypesOperator.ContainsAny(moved.MovedType, MovedType.RENAMED) ?
                DifferenceCategoryType.Renamed : DifferenceCategoryType.Moved;
        }
    }

    public class DifferencesByLocationComparer : IComparer<Difference>
    {
        int IComparer<Difference>.Compare(Difference x, Difference y)
        {
            return x.Declaration.LocationSpan.Start.CompareTo(y.Declaration.LocationSpan.Start);
        }
    }

    public class DifferenceDescriptionResolver
    {
        public DifferenceDescriptionResolver(TreeNode srcTree, TreeNode dstTree)
        {
            AddParents(srcTree);
            AddParents(dstTree);
        }

        public string GetDescription(Difference difference)
        {
            if (!(difference is DiffMoved moved))
                return string.Empty;

            List<string> result = new List<string>();

            if (MovedTypesOperator.ContainsAny(moved.MovedType, MovedType.RENAMED))
                result.Add(string.Format(
                    "Renamed from {0} to {1}", moved.BaseDeclaration.Name, moved.Declaration.Name));

            if (MovedTypesOperator.ContainsAny(moved.MovedType, MovedType.MOVED))
                result.Add(DescribeMove(moved));

            return string.Join(", ", result);
        }

        string DescribeMove(DiffMoved moved)
        {
            string from = GetParentName(moved.BaseDeclaration);
            string to = GetParentName(moved.Declaration);

            return from == to ? "Moved inside " + to : string.Format("Moved from {0} to {1}", from, to);
        }

        string GetParentName(Declaration declaration)
        {
            return mParents.TryGetValue(declaration, out Declaration parent) ?
                parent.Alias + " " + parent.Name : string.Empty;
        }

        void AddParents(TreeNode tree)
        {
            foreach (TreeNode node in tree.GetDescendants())
                mParents[node.Declaration] = node.Parent.Declaration;
        }

        readonly Dictionary<Declaration, Declaration> mParents = new Dictionary<Declaration, Declaration>();
    }

    public static class DeclarationBuilder
    {
        public static Declaration GetDeclaration(Difference difference)
        {
            return difference.Declaration;
        }

        public static string GenerateDescription(Difference difference, DifferenceDescriptionResolver resolver)
        {
            return resolver.GetDescription(difference);
        }
    }
}
