/*
 * Flat root collection for the secured-paths tree. It holds the given PathNode list by reference
 * and returns it as the tree's nodes. Filter leaves the list untouched.
 */
using System.Collections.Generic;

using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Security
{
    internal class PathsTree : IPlasticTree
    {
        internal PathsTree(List<PathNode> paths)
        {
            mPaths = paths;
        }

        int IPlasticTree.GetNodesCount()
        {
            return mPaths.Count;
        }

        IEnumerable<IPlasticTreeNode> IPlasticTree.GetNodes()
        {
            return mPaths;
        }

        /// <summary>
        /// Does nothing, so the node list stays the same whatever filter is applied.
        /// </summary>
        void IPlasticTree.Filter(Filter filter, List<string> columnNames)
        {
        }

        readonly List<PathNode> mPaths;
    }
}
