/*
 * Two-level tree nodes for a secured-paths view. A PathNode is a root with no parent, and its
 * children are the SecuredPathNode entries appended to it. Each SecuredPathNode is a leaf with no
 * children, and it reports as its parent whatever PathNode was passed to its constructor. Both
 * types expose their tree shape only through the explicit IPlasticTreeNode methods.
 */
using System.Collections.Generic;

using Codice.CM.Common;

using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Security
{
    internal class PathNode : IPlasticTreeNode
    {
        internal string Path { get { return mPath; } }
        internal List<SecuredPathNode> SecuredPaths { get { return mSecuredPaths; } }

        internal PathNode(string path)
        {
            mPath = path;
            mSecuredPaths = new List<SecuredPathNode>();
        }

        /// <summary>
        /// Appends in the given order, with no check for duplicates and no check that each entry's
        /// parent is this node.
        /// </summary>
        internal void AddSecuredPaths(List<SecuredPathNode> securedPaths)
        {
            mSecuredPaths.AddRange(securedPaths);
        }

        int IPlasticTreeNode.GetChildrenCount()
        {
            return mSecuredPaths.Count;
        }

        IPlasticTreeNode IPlasticTreeNode.GetParent()
        {
            return null;
        }

        IEnumerable<IPlasticTreeNode> IPlasticTreeNode.GetChildren()
        {
            // Returns the backing list itself, not a copy, so later AddSecuredPaths calls change
            // what callers enumerate.
            return mSecuredPaths;
        }

        readonly string mPath;
        readonly List<SecuredPathNode> mSecuredPaths;
    }

    internal class SecuredPathNode : IPlasticTreeNode
    {
        internal SecuredPathInfo SecuredPath { get { return mSecuredPath; } }

        internal SecuredPathNode(PathNode parent, SecuredPathInfo securedPath)
        {
            mParent = parent;
            mSecuredPath = securedPath;
        }

        int IPlasticTreeNode.GetChildrenCount()
        {
            return 0;
        }

        IPlasticTreeNode IPlasticTreeNode.GetParent()
        {
            return mParent;
        }

        IEnumerable<IPlasticTreeNode> IPlasticTreeNode.GetChildren()
        {
            // A new empty list on each call, so a leaf never reports children.
            return new List<IPlasticTreeNode>();
        }

        readonly PathNode mParent;
        readonly SecuredPathInfo mSecuredPath;
    }
}
