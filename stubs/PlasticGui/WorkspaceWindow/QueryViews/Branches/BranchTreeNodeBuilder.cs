// Stand-in for PlasticGui's branches view: the nodes of a query's branches, as a flat list or as a tree where each
// branch hangs from its nearest ancestor found (/main/task/fix under /main/task, else under /main).
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.QueryViews.Branches
{
    public static class BranchTreeNodeBuilder
    {
        public static List<BranchTreeNode> GenerateList(RepositorySpec repSpec, List<object> branches)
        {
            return branches.Select(branch => BuildNode(repSpec, branch)).ToList();
        }

        public static List<BranchTreeNode> GenerateTree(RepositorySpec repSpec, List<object> branches)
        {
            List<BranchTreeNode> nodes = GenerateList(repSpec, branches);
            List<BranchTreeNode> result = new List<BranchTreeNode>();

            foreach (BranchTreeNode node in nodes)
            {
                node.Parent = FindParent(nodes, node);

                if (node.Parent == null)
                    result.Add(node);
                else
                    node.Parent.Children.Add(node);
            }

            return result;
        }

        static BranchTreeNode FindParent(List<BranchTreeNode> nodes, BranchTreeNode node)
        {
            string name = node.BranchInfo.Name;

            for (int separator = name.LastIndexOf('/'); separator > 0; separator = name.LastIndexOf('/', separator - 1))
            {
                BranchTreeNode parent = nodes.FirstOrDefault(candidate =>
                    candidate.BranchInfo.Name == name.Substring(0, separator) &&
                    Equals(candidate.RepositorySpec, node.RepositorySpec));

                if (parent != null)
                    return parent;
            }

            return null;
        }

        static BranchTreeNode BuildNode(RepositorySpec repSpec, object branch)
        {
            ViewQueryResult.ExtendedRepObjectInfo extended = branch as ViewQueryResult.ExtendedRepObjectInfo;

            return extended != null ?
                new BranchTreeNode(extended.RepSpec, (BranchInfo)extended.RepObjectInfo) :
                new BranchTreeNode(repSpec, (BranchInfo)branch);
        }
    }
}
