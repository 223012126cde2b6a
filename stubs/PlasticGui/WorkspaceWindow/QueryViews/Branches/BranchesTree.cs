// Stand-in for PlasticGui's branches view: the branches tree a view shows, filtered by branches and owners and by
// the text typed in the filter box; a branch shows when it matches or a branch under it does.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.QueryViews.Branches
{
    public class BranchesTree : IPlasticTree
    {
        public BranchesTree(List<BranchTreeNode> roots)
        {
            mRoots = roots;
            Refresh();
        }

        public void ApplyDisplayFilter(List<long> branchIds, List<SEID> owners)
        {
            mDisplayFilter = node =>
                (branchIds == null || branchIds.Contains(node.BranchInfo.Id)) &&
                (owners == null || owners.Contains(new SEID(node.BranchInfo.Owner, false, null)));
            Refresh();
        }

        int IPlasticTree.GetNodesCount()
        {
            return mShownRoots.Count;
        }

        IEnumerable<IPlasticTreeNode> IPlasticTree.GetNodes()
        {
            return mShownRoots;
        }

        void IPlasticTree.Filter(Filter filter, List<string> columnNames)
        {
            mTextFilter = node => filter.IsEmpty || columnNames.Any(column => filter.MatchFull(
                RepObjectInfoView.GetColumnText(node.RepositorySpec, node.BranchInfo, column)));
            Refresh();
        }

        void Refresh()
        {
            mShownRoots = ShownOf(mRoots);
        }

        List<BranchTreeNode> ShownOf(List<BranchTreeNode> nodes)
        {
            foreach (BranchTreeNode node in nodes)
                node.ShownChildren = ShownOf(node.Children);

            return nodes.Where(node => node.ShownChildren.Count > 0 || (mDisplayFilter(node) && mTextFilter(node)))
                .ToList();
        }

        List<BranchTreeNode> mShownRoots;
        Func<BranchTreeNode, bool> mDisplayFilter = node => true;
        Func<BranchTreeNode, bool> mTextFilter = node => true;

        readonly List<BranchTreeNode> mRoots;
    }
}
