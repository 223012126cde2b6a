// Stand-in for Gluon's incoming changes logic: the changes of the branch head newer than the workspace's items,
// grouped as file conflicts (changed both in the workspace and on the branch), new, changed, moved and deleted.
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.LocalStore;

using PlasticGui.Diff;

namespace PlasticGui.Gluon.WorkspaceWindow.Views.IncomingChanges
{
    public class IncomingChangesTree : IPlasticTree
    {
        public static IncomingChangesTree Calculate(WorkspaceInfo wkInfo)
        {
            Store store = Store.Open();
            RepositorySpec repSpec = store.GetRepositorySpec(wkInfo);
            ChangesetInfo wkChangeset = store.GetWorkspaceChangeset(wkInfo);
            ChangesetInfo head = store.GetChangeset(repSpec, store.GetWorkingBranch(wkInfo).Changeset);

            if (head.ChangesetId == wkChangeset.ChangesetId)
                return new IncomingChangesTree(new List<IncomingChangeCategory>());

            List<ClientDiff> diffs = new GetDifferences().ForRevisions(
                repSpec, store.GetWorkspaceRevisions(wkInfo), store.GetRevisions(repSpec, head.ChangesetId));

            return new IncomingChangesTree(diffs
                .GroupBy(diff => GetCategoryType(store, wkInfo, diff))
                .OrderBy(group => group.Key)
                .Select(group => new IncomingChangeCategory(group.Key, group, store, repSpec))
                .ToList());
        }

        IncomingChangesTree(List<IncomingChangeCategory> categories)
        {
            mCategories = categories;
        }

        public bool IsEmpty()
        {
            return mCategories.All(category => category.GetChildrenCount() == 0);
        }

        public List<IncomingChangeInfo> GetChanges()
        {
            return mCategories.SelectMany(category => category.GetChanges()).ToList();
        }

        int IPlasticTree.GetNodesCount()
        {
            return mCategories.Sum(category => category.GetChildrenCount());
        }

        IEnumerable<IPlasticTreeNode> IPlasticTree.GetNodes()
        {
            return mCategories.Where(category => category.GetChildrenCount() > 0);
        }

        void IPlasticTree.Filter(Filter filter, List<string> columnNames)
        {
            foreach (IncomingChangeCategory category in mCategories)
                category.Filter(filter, columnNames);
        }

        static IncomingChangeCategory.Type GetCategoryType(Store store, WorkspaceInfo wkInfo, ClientDiff diff)
        {
            Difference difference = diff.DiffWithMount.Difference;

            switch (difference.DiffType)
            {
                case DifferenceType.Added:
                    return IncomingChangeCategory.Type.New;
                case DifferenceType.Moved:
                    return IncomingChangeCategory.Type.Moved;
            }

            if (store.HasLocalChange(wkInfo, difference.Path))
                return IncomingChangeCategory.Type.FileConflicts;

            return difference.DiffType == DifferenceType.Deleted ?
                IncomingChangeCategory.Type.Deleted : IncomingChangeCategory.Type.Changed;
        }

        readonly List<IncomingChangeCategory> mCategories;
    }

    public class IncomingChangeCategory : ICheckablePlasticTreeCategory, IPlasticTreeNodeKey
    {
        public Type CategoryType { get { return mType; } }

        public IncomingChangeCategory(Type type, IEnumerable<ClientDiff> diffs, Store store, RepositorySpec repSpec)
        {
            mType = type;
            mChanges = diffs.Select(diff => new IncomingChangeInfo(
                this, diff, store.GetChangeset(repSpec, diff.DiffWithMount.Difference.RevInfo.Changeset).Comment))
                .ToList();
            mShownChanges = mChanges;
        }

        public int GetChildrenCount()
        {
            return mShownChanges.Count;
        }

        public List<IncomingChangeInfo> GetChanges()
        {
            return mChanges;
        }

        public string GetHeaderText()
        {
            return string.Format("{0} ({1})", TextFromName.Build(mType.ToString()), mShownChanges.Count);
        }

        internal void Filter(Filter filter, List<string> columnNames)
        {
            mShownChanges = mChanges.Where(change => filter.IsEmpty || columnNames.Any(
                column => filter.MatchFull(change.GetColumnText(column)))).ToList();
        }

        IPlasticTreeNode IPlasticTreeNode.GetParent()
        {
            return null;
        }

        IEnumerable<IPlasticTreeNode> IPlasticTreeNode.GetChildren()
        {
            return mShownChanges;
        }

        string IPlasticTreeNodeKey.GetKey()
        {
            return mType.ToString();
        }

        public enum Type
        {
            FileConflicts,
            FilesInConflict = FileConflicts,
            New,
            Changed,
            Moved,
            Deleted
        }

        readonly Type mType;
        readonly List<IncomingChangeInfo> mChanges;
        List<IncomingChangeInfo> mShownChanges;
    }
}
