// Stand-in for PlasticGui's diff view logic: the tree of a diff, its differences grouped in categories (changed,
// moved, added, deleted) and filtered by the text of their columns.
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.CM.Common.Merge;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public class DiffViewDifferencesSet : List<ClientDiff>
    {
        public DiffViewDifferencesSet(IEnumerable<ClientDiff> diffs)
            : base(diffs)
        {
        }
    }

    public class DiffTree : IPlasticTree
    {
        public void BuildCategories(DiffViewDifferencesSet differencesSet, BranchResolver brResolver)
        {
            mCategories = differencesSet
                .GroupBy(diff => GetCategoryType(diff.DiffWithMount.Difference.DiffType))
                .OrderBy(group => group.Key)
                .Select(group => new ChangeCategory(group.Key, group))
                .ToList();
        }

        int IPlasticTree.GetNodesCount()
        {
            return mCategories.Sum(category => ((IPlasticTreeNode)category).GetChildrenCount());
        }

        IEnumerable<IPlasticTreeNode> IPlasticTree.GetNodes()
        {
            return mCategories.Where(category => ((IPlasticTreeNode)category).GetChildrenCount() > 0);
        }

        void IPlasticTree.Filter(Filter filter, List<string> columnNames)
        {
            foreach (ChangeCategory category in mCategories)
                category.Filter(filter, columnNames);
        }

        static ChangeCategoryType GetCategoryType(DifferenceType diffType)
        {
            switch (diffType)
            {
                case DifferenceType.Moved:
                    return ChangeCategoryType.Moved;
                case DifferenceType.Added:
                    return ChangeCategoryType.Added;
                case DifferenceType.Deleted:
                    return ChangeCategoryType.Deleted;
                default:
                    return ChangeCategoryType.Changed;
            }
        }

        List<ChangeCategory> mCategories = new List<ChangeCategory>();
    }

    public class ChangeCategory : IPlasticTreeNode, IPlasticTreeNodeKey
    {
        public ChangeCategoryType Type { get { return mType; } }

        public ChangeCategory(ChangeCategoryType type, IEnumerable<ClientDiff> diffs)
        {
            mType = type;
            mDiffs = diffs.Select(diff => new ClientDiffInfo(this, diff)).ToList();
            mShownDiffs = mDiffs;
        }

        public string GetHeaderText()
        {
            return string.Format("{0} ({1})", mType, mShownDiffs.Count);
        }

        internal void Filter(Filter filter, List<string> columnNames)
        {
            mShownDiffs = mDiffs.Where(diff => filter.IsEmpty || columnNames.Any(
                column => filter.MatchFull(((Filter.IFilterableRow)diff).GetColumnText(column)))).ToList();
        }

        int IPlasticTreeNode.GetChildrenCount()
        {
            return mShownDiffs.Count;
        }

        IPlasticTreeNode IPlasticTreeNode.GetParent()
        {
            return null;
        }

        IEnumerable<IPlasticTreeNode> IPlasticTreeNode.GetChildren()
        {
            return mShownDiffs;
        }

        string IPlasticTreeNodeKey.GetKey()
        {
            return mType.ToString();
        }

        readonly ChangeCategoryType mType;
        readonly List<ClientDiffInfo> mDiffs;
        List<ClientDiffInfo> mShownDiffs;
    }

    public class CategoryGroup : IPlasticTreeNode, IPlasticTreeNodeKey
    {
        public Type CategoryType { get { return mCategoryType; } }

        public CategoryGroup(Type categoryType, string name, List<ChangeCategory> categories)
        {
            mCategoryType = categoryType;
            mName = name;
            mCategories = categories;
        }

        public string GetHeaderText()
        {
            return mName;
        }

        int IPlasticTreeNode.GetChildrenCount()
        {
            return mCategories.Count;
        }

        IPlasticTreeNode IPlasticTreeNode.GetParent()
        {
            return null;
        }

        IEnumerable<IPlasticTreeNode> IPlasticTreeNode.GetChildren()
        {
            return mCategories;
        }

        string IPlasticTreeNodeKey.GetKey()
        {
            return mName;
        }

        public enum Type
        {
            Changes,
            Refactorings,
            RefactorsGroup = Refactorings
        }

        readonly Type mCategoryType;
        readonly string mName;
        readonly List<ChangeCategory> mCategories;
    }

    public class ViewedDiffs
    {
        public void Add(ClientDiffInfo diff)
        {
            if (diff != null)
                mKeys.Add(diff.GetPathString());
        }

        public bool Contains(ClientDiffInfo diff)
        {
            return diff != null && mKeys.Contains(diff.GetPathString());
        }

        public void Clean()
        {
            mKeys.Clear();
        }

        readonly HashSet<string> mKeys = new HashSet<string>();
    }
}
