using System;
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.Client.Common.VfsCommunication;
using Codice.CM.Common;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer;
using PlasticGui;

namespace GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    internal class ExplorerTree : IPlasticTree
    {
        internal ExplorerTree(
            ExplorerTreeViewNode rootNode,
            WorkspaceInfo wkInfo,
            ExplorerTreeModel explorerTreeModel,
            Action redrawStatusColumnAction)
        {
            mRootNode = rootNode;
            mWkInfo = wkInfo;
            mExplorerTreeModel = explorerTreeModel;
            // May be null; it is invoked with a null check.
            mRedrawStatusColumnAction = redrawStatusColumnAction;
        }

        internal ExplorerTreeViewNode GetRootNode()
        {
            return mRootNode;
        }

        internal void Expand(ExplorerTreeViewNode node)
        {
            List<ExplorerTreeViewNode> children =
                node.GetChildren(mWkInfo.ClientPath, mExplorerTreeModel);

            // Each child's own children are loaded too, one level below the expanded node; the
            // returned lists are discarded.
            foreach (ExplorerTreeViewNode child in children)
            {
                child.GetChildren(mWkInfo.ClientPath, mExplorerTreeModel);
            }

            // Every time a directory is expanded, its children are asked for
            // a "physical state" calculation. With VFS, this operation implies that
            // filesize must be calculated and that requires hydrating the file in
            // some cases. Doing these operations on the main thread would cause
            // blocked UI.  Make them on a background task instead

            CalculateVfsSizes(children);
        }

        void CalculateVfsSizes(List<ExplorerTreeViewNode> children)
        {
            // Only dynamic workspaces need this; otherwise no background work runs and the status
            // column is not redrawn.
            if (!mWkInfo.IsDynamic)
                return;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            // The first delegate runs off the UI thread and the second runs once it finishes, so
            // the redraw always sees every child's state.
            waiter.Execute(
                delegate ()
                {
                    foreach (ExplorerTreeViewNode child in children)
                    {
                        // Directories are skipped and keep whatever VfsFileState they already had.
                        if (child.Node.IsDirectory)
                            continue;

                        // A successful lookup writes the state straight into the child's field;
                        // Regular is only the fallback when no VFS state can be read.
                        if (GetVfsFileState.TryGet(
                            FullPath.Get(mWkInfo.ClientPath, child.RelativePath),
                            out child.VfsFileState))
                            continue;

                        child.VfsFileState = VfsFileState.Regular;
                    }
                },
                delegate ()
                {
                    // We don't paint a new file by file, we paint all at once, after all the calculations are made
                    mRedrawStatusColumnAction?.Invoke();
                });
        }

        internal List<ExplorerTreeViewNode> GetChildren(ExplorerTreeViewNode node)
        {
            return node.GetChildren(mWkInfo.ClientPath, mExplorerTreeModel);
        }

        internal ExplorerTreeViewNode GetChild(ExplorerTreeViewNode node, string name)
        {
            return node.GetChild(name, mWkInfo.ClientPath, mExplorerTreeModel);
        }

        void IPlasticTree.Filter(
            Filter filter,
            List<string> columnNames)
        {
        }

        IEnumerable<IPlasticTreeNode> IPlasticTree.GetNodes()
        {
            return new List<IPlasticTreeNode> { mRootNode };
        }

        /// <summary>
        /// Must stay 1 to match GetNodes, which exposes only the root regardless of expansion.
        /// </summary>
        int IPlasticTree.GetNodesCount()
        {
            return 1;
        }

        readonly WorkspaceInfo mWkInfo;
        readonly ExplorerTreeModel mExplorerTreeModel;
        readonly ExplorerTreeViewNode mRootNode;

        readonly Action mRedrawStatusColumnAction;
    }
}
