/*
 * Records tree node collapse state by storing only the collapsed nodes, so any node never
 * collapsed counts as expanded. Every access locks the set, and node identity follows the comparer
 * passed in.
 */
using System.Collections.Generic;

using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches
{
    public class ExpandedNodesCache
    {
        public ExpandedNodesCache(IEqualityComparer<IPlasticTreeNode> equalityComaprer)
        {
            mCollapsedNodes = new HashSet<IPlasticTreeNode>(equalityComaprer);
        }

        public bool IsNodeExpanded(IPlasticTreeNode node)
        {
            lock (mCollapsedNodes)
            {
                return !mCollapsedNodes.Contains(node);
            }
        }

        public void ExpandNode(IPlasticTreeNode node)
        {
            lock (mCollapsedNodes)
            {
                // Removing a node that is not in the set leaves it unchanged.
                mCollapsedNodes.Remove(node);
            }
        }

        public void CollapseNode(IPlasticTreeNode node)
        {
            lock (mCollapsedNodes)
            {
                // Adding an already collapsed node has no effect.
                mCollapsedNodes.Add(node);
            }
        }

        readonly HashSet<IPlasticTreeNode> mCollapsedNodes;
    }
}
