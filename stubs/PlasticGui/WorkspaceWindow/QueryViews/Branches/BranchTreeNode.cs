// Stand-in for PlasticGui's branches view: a branch of a repository as a node of the branches tree, with the child
// branches named under it.
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.QueryViews.Branches
{
    public class BranchTreeNode : IPlasticTreeNode
    {
        public BranchInfo BranchInfo { get { return mBranchInfo; } }
        public RepositorySpec RepositorySpec { get { return mRepSpec; } }
        public string ShortBranchName
        {
            get { return mBranchInfo.Name.Substring(mBranchInfo.Name.LastIndexOf('/') + 1); }
        }

        internal List<BranchTreeNode> Children { get { return mChildren; } }
        internal List<BranchTreeNode> ShownChildren { get; set; } = new List<BranchTreeNode>();
        internal BranchTreeNode Parent { get; set; }

        internal BranchTreeNode(RepositorySpec repSpec, BranchInfo branchInfo)
        {
            mRepSpec = repSpec;
            mBranchInfo = branchInfo;
        }

        int IPlasticTreeNode.GetChildrenCount()
        {
            return ShownChildren.Count;
        }

        IPlasticTreeNode IPlasticTreeNode.GetParent()
        {
            return Parent;
        }

        IEnumerable<IPlasticTreeNode> IPlasticTreeNode.GetChildren()
        {
            return ShownChildren;
        }

        readonly List<BranchTreeNode> mChildren = new List<BranchTreeNode>();
        readonly RepositorySpec mRepSpec;
        readonly BranchInfo mBranchInfo;
    }
}
