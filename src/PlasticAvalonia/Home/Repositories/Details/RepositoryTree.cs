/*
 * Adapts a repository's directory tree to the generic tree grid, loading folder contents lazily
 * from the server. RepositoryTree holds a root RepositoryTreeNode and can locate a slash-separated
 * path among the nodes already loaded, expand its parent row, select it and scroll it into view.
 * RepositoryTreeDefinition supplies the grid's single column, the cell rendering, search text,
 * initial expansion and the path-based node equality. Each RepositoryTreeNode fills its children
 * either from the TreeNode it wraps or, on demand, through a background query. That query follows
 * the xlink of the nearest linked ancestor, if any.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;

using AppUiFramework;
using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.DataGrid.Tree;
using AppUiFramework.Threading;

using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.CM.Common.Tree;
using PlasticGui;
using PlasticGui.WorkspaceWindow.BrowseRepository;
using Codice.Client.Commands;

namespace PlasticAvalonia.Home.Repositories.Details
{
    internal class RepositoryTree : IPlasticTree
    {
        private readonly RepositoryTreeNode mRootNode;

        internal RepositoryTree(
            TreeNode node,
            RepositorySpec spec)
        {
            // The root's relative path is "/", which splits into no segments, so model index paths
            // are built starting from its children.
            mRootNode = new RepositoryTreeNode(node, spec, "/", null);
        }

        internal bool FindAndSelectPath(
            string pathToFind,
            PlasticTree<RepositoryTreeNode> itemsTree)
        {
            // Clearing first means a failed lookup leaves nothing selected.
            itemsTree.Tree.RowSelection.Clear();

            // Only the empty string counts as the root here, so "/" passes this check and is then
            // rejected by the search because it has no segments.
            if (RepositoryTreeNode.IsRootNode(pathToFind))
                return false;

            // The search walks only children that are already loaded, because GetChild returns
            // null for a node whose children have not been fetched.
            RepositoryTreeNode node = SearchChildByExpanding(
                mRootNode, pathToFind);

            if (node == null)
                return false;

            RepositoryTreeNode parentNode = (RepositoryTreeNode)((IPlasticTreeNode)node).GetParent();

            // The parent is expanded rather than the node itself so that the target row exists
            // before it is selected.
            if (parentNode != null)
                itemsTree.Source.Expand(GetModelIndexPath(parentNode, mRootNode));

            IndexPath modelIndex = TreeOperations.Select(
                itemsTree.Tree, node, RepositoryTreeDefinition.AreEqual);

            // Scrolling is queued at background priority so it runs after dispatcher work queued
            // at higher priority, once the expanded rows exist.
            PlasticDispatcher.InvokeAsync(
                () => itemsTree.Tree.RowsPresenter.BringIntoView(
                    itemsTree.Tree.Rows.ModelIndexToRowIndex(modelIndex)),
                DispatcherPriority.Background);
            return true;
        }

        internal int GetNodesCount()
        {
            // Counts only the root's direct children, not the whole tree.
            return mRootNode.Children.Count;
        }

        int IPlasticTree.GetNodesCount()
        {
            return GetNodesCount();
        }

        IEnumerable<IPlasticTreeNode> IPlasticTree.GetNodes()
        {
            return mRootNode.Children;
        }

        void IPlasticTree.Filter(Filter filter, List<string> columnNames) { }

        static IndexPath GetModelIndexPath(
            RepositoryTreeNode targetTreeNode,
            RepositoryTreeNode rootNode)
        {
            List<int> indexes = new List<int>();

            // For a parent whose path is "/src/lib", the segments are "src" and "lib". If "src" is
            // the root's third child and "lib" is the first child under it, the result is the
            // index path (2, 0).
            string[] directories = targetTreeNode.RelativePath.Split(
                '/', StringSplitOptions.RemoveEmptyEntries);
            if (directories.Length == 0)
                return new IndexPath(indexes);

            RepositoryTreeNode currentNode = rootNode;
            for (int d = 0; d < directories.Length; d++)
            {
                IList<IPlasticTreeNode> children = currentNode.Children;

                for (int i = 0; i < children.Count; i++)
                {
                    RepositoryTreeNode child = (RepositoryTreeNode)children[i];
                    string childName = child.Node.Name;

                    // If no child matches a segment, no index is added and the next segment is
                    // searched among the same children.
                    if (PathHelper.IsSameName(childName, directories[d]))
                    {
                        indexes.Add(i);
                        currentNode = child;
                        break;
                    }
                }
            }
            return new IndexPath(indexes);
        }

        static RepositoryTreeNode SearchChildByExpanding(
            RepositoryTreeNode currentTreeNode,
            string fullPath)
        {
            // Leading, trailing and doubled slashes are ignored, so "/a//b/" resolves the same way
            // as "a/b".
            string[] pathElems = fullPath.Split(
                '/',
                StringSplitOptions.RemoveEmptyEntries);
            if (pathElems.Length == 0)
                return null;

            for (int i = 0; i < pathElems.Length; i++)
            {
                currentTreeNode = currentTreeNode.GetChild(pathElems[i]);

                if (currentTreeNode == null)
                    return null;
            }

            return currentTreeNode;
        }
    }

    internal static class RepositoryTreeDefinition
    {
        internal const string NAME = "DetailsTree";

        internal static PlasticTableColumn[] BuildColumns()
        {
            return new PlasticTableColumn[]
            {
                new PlasticTableColumn(PlasticLocalization.GetString(
                    PlasticLocalization.Name.TreeHeaderName),
                    int.MaxValue,
                    new PlasticTableColumn.Render[]
                    {
                        PlasticTableColumn.Render.Icon_text_description
                    })
            };
        }

        internal static Dictionary<string, IComparer<RepositoryTreeNode>> BuildColumnComparers()
        {
            return new Dictionary<string, IComparer<RepositoryTreeNode>>
            {
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.TreeHeaderName),
                    new DetailsTreeNodeComparer(PlasticLocalization.GetString(PlasticLocalization.Name.TreeHeaderName))
                }
            };
        }

        internal static Func<string, IPlasticTreeNode, PlasticTableCell>
            BuildCellRenderFunction()
        {
            // The column name is ignored because every cell shows the node's name and icon.
            return (columnName, node) =>
            {
                return new PlasticTableCell(
                    GetNodeName(((RepositoryTreeNode)node).Node),
                    GetNodeIcon(((RepositoryTreeNode)node).Node),
                    PlasticTableCell.StyleType.Decorator);
            };
        }

        internal static Func<IPlasticTreeNode, string> BuildSearchValueFunction()
        {
            return (node) =>
            {
                return GetNodeName(((RepositoryTreeNode)node).Node);
            };
        }

        internal static Func<IPlasticTree, IPlasticTreeNode, bool> BuildExpandRootFunction(
            ExpandedPathsCache expandedPathsCache)
        {
            return (tree, node) =>
            {
                foreach (var expandedPath in expandedPathsCache.GetExpandedPaths())
                {
                    // This is an exact string comparison, so a cached path only matches a node
                    // whose RelativePath is spelled identically.
                    if (((RepositoryTreeNode)node).RelativePath.Equals(expandedPath))
                        return true;
                }

                return false;
            };
        }

        internal static bool AreEqual(IPlasticTreeNode x, IPlasticTreeNode y)
        {
            // Two nulls are equal and a single null is unequal. Otherwise nodes are the same when
            // their relative paths match, regardless of instance.
            if (x == null || y == null)
                return x == y;

            return ((RepositoryTreeNode)x).RelativePath.Equals(((RepositoryTreeNode)y).RelativePath);
        }

        static string GetNodeName(TreeNode node)
        {
            // A null TreeNode belongs to the placeholder row added while children load.
            if (node == null)
                return PlasticLocalization.GetString(PlasticLocalization.Name.EmptyRepository);

            // A node with an empty name is shown as "/".
            return string.IsNullOrEmpty(node.Name) ? "/" : node.Name;
        }

        static IImage GetNodeIcon(TreeNode node)
        {
            if (node == null)
                return PlasticImages.GetImage(PlasticImages.Name.ReplicaChProblem);

            // Xlinks are drawn with the directory icon because they can be expanded like folders.
            if (node.IsDirectory() || XlinkTreeNode.IsXlinkNode(node))
                return PlasticImages.GetDirectoryIcon();

            return PlasticImages.GetFileIcon(node.Name);
        }

        internal class EqualityComparer : IEqualityComparer<IPlasticTreeNode>
        {
            bool IEqualityComparer<IPlasticTreeNode>.Equals(IPlasticTreeNode x, IPlasticTreeNode y)
            {
                return RepositoryTreeDefinition.AreEqual(x, y);
            }

            int IEqualityComparer<IPlasticTreeNode>.GetHashCode(IPlasticTreeNode obj)
            {
                // Hashing the relative path keeps hash codes consistent with AreEqual. Other node
                // types fall back to their own hash.
                RepositoryTreeNode node = obj as RepositoryTreeNode;
                if (node == null)
                    return obj.GetHashCode();

                return node.RelativePath.GetHashCode();
            }

            public EqualityComparer()
            {
            }
        }
    }

    /// <summary>
    /// Wraps one repository item together with the repository spec it belongs to and its slash path
    /// from the browsed root.
    /// </summary>
    internal class RepositoryTreeNode : IPlasticTreeNode
    {
        internal readonly TreeNode Node;
        internal readonly RepositorySpec RepSpec;
        internal readonly string RelativePath;
        /// <summary>
        /// Children is observable so the grid reacts when the placeholder row is replaced by the
        /// fetched children.
        /// </summary>
        internal readonly ObservableCollection<IPlasticTreeNode> Children = new ObservableCollection<IPlasticTreeNode>();

        internal RepositoryTreeNode(
            TreeNode node,
            RepositorySpec repSpec,
            string relativePath,
            RepositoryTreeNode parent)
        {
            Node = node;
            RepSpec = repSpec;
            RelativePath = relativePath;
            mParent = parent;

            // When the wrapped TreeNode already carries children, they are added now and the node
            // counts as loaded. Otherwise children are fetched later by LoadChildrenIfNotLoaded.
            if (node?.Children == null)
            {
                return;
            }

            AddChildren(node.Children);
        }

        internal RepositoryTreeNode GetChild(string name)
        {
            // Returns null both for unloaded nodes and for loaded nodes without children. The
            // caller cannot tell these cases apart.
            if (!mbChildrenLoaded || Children.Count == 0)
                return null;

            foreach (RepositoryTreeNode child in Children)
            {
                if (PathHelper.IsSameName(child.Node.Name, name))
                    return child;
            }

            return null;
        }

        internal static bool IsRootNode(string relativePath)
        {
            return relativePath == "";
        }

        internal void LoadChildrenIfNotLoaded()
        {
            if (mbChildrenLoaded)
                return;

            // The placeholder row keeps the node expandable and shows loading text until the query
            // finishes.
            AddLoadingNode();

            TreeContent treeContent = null;
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                    {
                        // Nodes outside any xlink are read from the main branch of their
                        // repository, using their own relative path.
                        if (!IsUnderXlink(out RepositoryTreeNode parentXlinkNode))
                        {
                            BranchInfo main = PlasticGui.Plastic.API.GetMainBranch(RepSpec);

                            treeContent = PlasticGui.Plastic.API.GetTreeContent(
                                RepSpec,
                                RelativePath,
                                main.Name,
                                false);

                            return;
                        }

                        // Under an xlink, contents come from the linked repository at the linked
                        // changeset. The path is made relative to the xlink node, which acts as
                        // that repository's root.
                        Xlink xlink = XlinkTreeNode.GetXlink(parentXlinkNode.Node);
                        ChangesetInfo cs = PlasticGui.Plastic.API.GetChangesetInfo(xlink.RepSpec, xlink.ChangesetGuid);

                        treeContent = PlasticGui.Plastic.API.GetTreeContent(
                            xlink.RepSpec,
                            PathHelper.GetRelativePath(parentXlinkNode.RelativePath, RelativePath),
                            cs.ChangesetId,
                            false);
                    },
                /*afterOperationDelegate*/ delegate
                    {
                        // Clearing removes the placeholder whatever the outcome.
                        Children.Clear();

                        // On failure the flag stays false, so the node shows no children and a
                        // later call queries again.
                        if (waiter.Exception != null)
                        {
                            ExceptionsHandler.DisplayException(waiter.Exception);
                            return;
                        }

                        // A missing tree or child list still marks the node as loaded, leaving it
                        // empty so it is not queried again.
                        if (treeContent?.Tree?.Children == null)
                        {
                            mbChildrenLoaded = true;
                            return;
                        }

                        AddChildren(treeContent.Tree.Children);
                    });
        }

        int IPlasticTreeNode.GetChildrenCount()
        {
            // An unloaded directory reports one child so the grid shows an expander before
            // anything has been fetched. Unloaded files report none.
            if (!mbChildrenLoaded)
                return IsDirectory() ? 1 : 0;

            return Children.Count;
        }

        IPlasticTreeNode IPlasticTreeNode.GetParent()
        {
            return mParent;
        }

        IEnumerable<IPlasticTreeNode> IPlasticTreeNode.GetChildren()
        {
            return Children;
        }

        void AddNode(TreeNode node)
        {
            // Each child gets the parent's path joined with its name, and keeps this node as its
            // parent for xlink lookup and expansion.
            Children.Add(
                new RepositoryTreeNode(
                    node,
                    GetRepSpec(node, RepSpec),
                    WorkspacePath.ConcatWorkspacePath(RelativePath, node.Name, '/'),
                    this));
        }

        void AddChildren(IEnumerable children)
        {
            foreach (TreeNode child in children)
            {
                AddNode(child);
            }

            // Set after all children are added, including when the sequence is empty.
            mbChildrenLoaded = true;
        }

        bool IsDirectory()
        {
            if (Node is XlinkTreeNode)
                return true;

            // A null Node, as in the placeholder row, yields false because the null-conditional
            // result never equals enDirectory.
            return Node?.RevInfo.Type == EnumRevisionType.enDirectory;
        }

        void AddLoadingNode()
        {
            Children.Clear();
            Children.Add(new RepositoryTreeNode(null, null, null, null));
        }

        /// <summary>
        /// Walks upward and returns the nearest node that is itself an xlink, starting with this
        /// node, so nested xlinks resolve to the innermost one.
        /// </summary>
        bool IsUnderXlink(out RepositoryTreeNode parentXlinkNode)
        {
            if (XlinkTreeNode.IsXlinkNode(Node))
            {
                parentXlinkNode = this;
                return true;
            }

            if (mParent != null)
                return mParent.IsUnderXlink(out parentXlinkNode);

            parentXlinkNode = null;
            return false;
        }

        static RepositorySpec GetRepSpec(
            TreeNode node,
            RepositorySpec parentSpec)
        {
            // Children of an xlink belong to the linked repository, so they carry its spec, and
            // their descendants inherit it.
            if (XlinkTreeNode.IsXlinkNode(node))
                return XlinkTreeNode.GetXlink(node).RepSpec;

            return parentSpec;
        }

        bool mbChildrenLoaded;
        readonly RepositoryTreeNode mParent;
    }

    internal class DetailsTreeNodeComparer : IComparer<RepositoryTreeNode>
    {
        internal DetailsTreeNodeComparer(string key)
        {
            mComparer = new BrowseRepositoryViewComparer(key);
        }

        /// <summary>
        /// Sorting is delegated to the browse-repository comparer using the column key, with each
        /// node's TreeNode and repository spec passed through.
        /// </summary>
        int IComparer<RepositoryTreeNode>.Compare(
            RepositoryTreeNode x,
            RepositoryTreeNode y)
        {
            return mComparer.Compare(
                x.Node, x.RepSpec,
                y.Node, y.RepSpec);
        }

        BrowseRepositoryViewComparer mComparer;
    }
}
