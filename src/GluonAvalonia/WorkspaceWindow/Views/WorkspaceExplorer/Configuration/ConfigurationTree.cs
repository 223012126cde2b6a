/*
 * Adapts a workspace configuration hierarchy, whose nodes carry checked and loaded flags, to a
 * generic table-tree control. ConfigurationTreeViewNode.BuildTree wraps the source hierarchy
 * recursively, giving each wrapper a parent link and a workspace-relative path, and
 * ConfigurationTree exposes only the wrapped root as the single top-level node.
 * ConfigurationTreeDefinition supplies the columns, sort comparers, cell rendering, search text
 * and initial expansion, all keyed by localized column header strings. The comparer keys and the
 * render checks must therefore match the strings BuildColumns uses. Node identity across these
 * helpers is the relative path, and cell colors and styles come from the checked and loaded flags.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using AppUiFramework.DataGrid.CellPanels;
using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using Codice.CM.Common;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Configuration;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using PlasticGui;


namespace GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Configuration
{
    /// <summary>
    /// Tree model handed to the table control; it holds one wrapped root and leaves all nesting to
    /// each node's own Children list.
    /// </summary>
    internal class ConfigurationTree : IPlasticTree
    {
        internal ConfigurationTree(
            ConfigurationTreeViewNode rootNode)
        {
            mRootNode = rootNode;
        }
        
        /// <summary>
        /// Filtering does nothing here, so every node stays visible whatever filter or columns are
        /// passed in.
        /// </summary>
        void IPlasticTree.Filter(
            Filter filter,
            List<string> columnNames)
        {
        }

        IEnumerable<IPlasticTreeNode> IPlasticTree.GetNodes()
        {
            // Only the root is returned; descendants are reached through GetChildren on each node.
            return new List<IPlasticTreeNode> { mRootNode };
        }

        int IPlasticTree.GetNodesCount()
        {
            // Matches GetNodes, which always yields exactly one node.
            return 1;
        }

        readonly ConfigurationTreeViewNode mRootNode;
    }

    
    internal static class ConfigurationTreeDefinition
    {
        /// <summary>
        /// Array order matters: ITEM_COLUMN_INDEX 0 and SIZE_COLUMN_INDEX 2 index into it, so
        /// reordering entries means updating those constants. The localized headers also act as the
        /// keys used by the comparers and by the render function.
        /// </summary>
        internal static PlasticTableColumn[] BuildColumns()
        {
            return new PlasticTableColumn[]
            {
                new PlasticTableColumn(PlasticLocalization.GetString(
                    PlasticLocalization.Name.PendingChangesItemColumn),
                    ITEM_COLUMN_WIDTH, PlasticTableColumn.Render.ImageAndText),
                new PlasticTableColumn(PlasticLocalization.GetString(
                    PlasticLocalization.Name.StatusColumn),
                    STATUS_COLUMN_WIDTH, PlasticTableColumn.Render.Text),
                new PlasticTableColumn(PlasticLocalization.GetString(
                    PlasticLocalization.Name.SizeColumn),
                    SIZE_COLUMN_WIDTH, PlasticTableColumn.Render.Text),
                new PlasticTableColumn(PlasticLocalization.GetString(
                    PlasticLocalization.Name.DateModifiedColumn),
                    DATE_MODIFIED_COLUMN_WIDTH, PlasticTableColumn.Render.Text),
                new PlasticTableColumn(PlasticLocalization.GetString(
                    PlasticLocalization.Name.OWNER_VERSION_COLUMN),
                    CHANGESET_NUMBER_COLUMN_WIDTH, PlasticTableColumn.Render.Text),
                new PlasticTableColumn(PlasticLocalization.GetString(
                    PlasticLocalization.Name.LastEditedByColumn),
                    LAST_EDITED_BY_COLUMN_WIDTH, PlasticTableColumn.Render.Text),
            };
        }

        /// <summary>
        /// Each comparer is keyed by the same localized header that BuildColumns uses, so a sort by
        /// column name finds its rule. Nodes without revision info sort by their own Timestamp in
        /// the date column and by -1 in the changeset column.
        /// </summary>
        internal static Dictionary<string, IComparer<ConfigurationTreeViewNode>> BuildColumnComparers(
            Func<WkExplorerCalculatedFields> getCalculatedFields)
        {
            return new Dictionary<string, IComparer<ConfigurationTreeViewNode>>
            {
                { PlasticLocalization.GetString(
                        PlasticLocalization.Name.PendingChangesItemColumn), 
                  BuildPlasticTableComparer<ConfigurationTreeViewNode>.Build(
                        PlasticTableColumn.Type.ImageAndText,
                        // Cast to object because of ambiguity when compiling since
                        // it CAN match the string item column, that's not desired
                        (c => (object)c.Node)) },
                { PlasticLocalization.GetString(
                        PlasticLocalization.Name.StatusColumn),
                  BuildPlasticTableComparer<ConfigurationTreeViewNode>.Build(
                        PlasticTableColumn.Type.Status,
                        (c => c.Node)) },
                { PlasticLocalization.GetString(
                        PlasticLocalization.Name.SizeColumn),
                  BuildPlasticTableComparer<ConfigurationTreeViewNode>.Build(
                        PlasticTableColumn.Type.Double,
                        (c =>
                            {
                                // getCalculatedFields is called on every size lookup, not captured
                                // once, so sorting uses whatever calculated sizes exist at
                                // comparison time.
                                CalculatedSizes calculatedSizes =
                                    getCalculatedFields().GetCalculatedSizes();

                                // With no calculated sizes, the comparer falls back to the node's
                                // own size.
                                if (calculatedSizes == null)
                                    return c.Node.GetSize();

                                return calculatedSizes.GetSize(c.Node);
                            })) },
                { PlasticLocalization.GetString(
                        PlasticLocalization.Name.DateModifiedColumn),
                  BuildPlasticTableComparer<ConfigurationTreeViewNode>.Build(
                        PlasticTableColumn.Type.Date,
                        (c => c.Node.RevInfo != null ?
                            c.Node.RevInfo.UtcTimeStamp :
                            c.Node.Timestamp)) },
                { PlasticLocalization.GetString(
                        PlasticLocalization.Name.OWNER_VERSION_COLUMN),
                  BuildPlasticTableComparer<ConfigurationTreeViewNode>.Build(
                        PlasticTableColumn.Type.Double,
                        (c => c.Node.RevInfo != null ?
                            c.Node.RevInfo.Changeset : -1)) },
                { PlasticLocalization.GetString(
                        PlasticLocalization.Name.LastEditedByColumn),
                  BuildPlasticTableComparer<ConfigurationTreeViewNode>.Build(
                        PlasticTableColumn.Type.String,
                        (c => ConfigurationTreeInfoView.GetNodeOwner(c.Node))) },
            };    
        }

        /// <summary>
        /// Returns the renderer the table calls for each column name and node pair. Every node is
        /// cast to ConfigurationTreeViewNode, so only trees built by these types can be rendered.
        /// The item column gets a checkable cell with an icon, color and style; every other column
        /// gets a plain text cell.
        /// </summary>
        internal static Func<string, IPlasticTreeNode, PlasticTableCell> BuildCellRenderFunction(
            WorkspaceInfo wkInfo,
            Func<WkExplorerCalculatedFields> getCalculatedFields,
            CheckablePlasticTableCell<IPlasticTreeNode>.OnCheckBoxClicked onCheckBoxClickedDelegate)
        {
            return (columnName, node) =>
            {
                ConfigurationTreeViewNode convertedNode = (ConfigurationTreeViewNode)node;

                bool isItemColumn = columnName ==
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.PendingChangesItemColumn);

                // Fetched per cell, so the text reflects the current calculated fields.
                WkExplorerCalculatedFields wkExplorerCalculatedFields =
                    getCalculatedFields();
     
                string columnText = ConfigurationTreeInfoView.GetColumnText(
                    convertedNode.Node, wkExplorerCalculatedFields, columnName);

                if (isItemColumn)
                {
                    // Computed once and used for both the text color and the checkbox classes,
                    // which keeps the two consistent.
                    PlasticTableCell.ColorType actualTextColor =
                        ConfigurationTreeNodeColor.GetNodeForeColor(convertedNode.Node);

                    return new CheckablePlasticTableCell<IPlasticTreeNode>(
                        convertedNode.Node.IsChecked,
                        columnText,
                        GetNodeIcon(wkInfo, convertedNode),
                        ConfigurationTreeNodeColor.GetNodeStyleType(convertedNode.Node),
                        actualTextColor,
                        onCheckBoxClickedDelegate,
                        null,
                        GetCheckboxClasses.ForNode(
                            convertedNode.Node,
                            actualTextColor));
                }

                // The size column is right-aligned and all other text columns are left-aligned;
                // the check compares against the localized header text.
                return new PlasticTableCell(columnText,
                    PlasticTableCell.StyleType.Normal,
                    columnName == PlasticLocalization.GetString(
                        PlasticLocalization.Name.SizeColumn) ?
                            PlasticTableCell.Alignment.Right :
                            PlasticTableCell.Alignment.Left);
            };
        }

        /// <summary>
        /// Search text is the item column text only, so values shown in other columns cannot be
        /// matched by search.
        /// </summary>
        internal static Func<IPlasticTreeNode, string> BuildSearchValueFunction(
            Func<WkExplorerCalculatedFields> getCalculatedFields)
        {
            return (node) =>
            {
                ConfigurationTreeViewNode convertedNode = (ConfigurationTreeViewNode)node;
                
                WkExplorerCalculatedFields wkExplorerCalculatedFields =
                    getCalculatedFields();
     
                return ConfigurationTreeInfoView.GetColumnText(
                    convertedNode.Node, wkExplorerCalculatedFields,
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.PendingChangesItemColumn));
            };
        }

        /// <summary>
        /// Decides which nodes start expanded. The root, which has no parent, always does. Any
        /// other node expands only when its RelativePath equals a cached expanded path exactly,
        /// using ordinal, case-sensitive string equality. Each call scans the whole cache.
        /// </summary>
        internal static Func<IPlasticTree, IPlasticTreeNode, bool> BuildExpandRootFunction(
            ExpandedPathsCache expandedPathsCache)
        {
            return (IPlasticTree tree, IPlasticTreeNode node) =>
            {
                if (node.GetParent() == null)
                    return true;

                foreach (string expandedPath in expandedPathsCache.GetExpandedPaths())
                {
                    if (((ConfigurationTreeViewNode)node).RelativePath.Equals(expandedPath))
                        return true;
                }

                return false;
            };
        }

        internal const string NAME = "ConfigurationTree";

        internal const int ITEM_COLUMN_INDEX = 0;
        internal const int SIZE_COLUMN_INDEX = 2;

        /// <summary>
        /// Equals and GetHashCode both use RelativePath, which keeps them consistent for hash-based
        /// collections; a non-ConfigurationTreeViewNode argument fails the cast.
        /// </summary>
        internal class EqualityComparer : IEqualityComparer<IPlasticTreeNode>
        {
            bool IEqualityComparer<IPlasticTreeNode>.Equals(IPlasticTreeNode x, IPlasticTreeNode y)
            {
                return AreEqual(x, y);
            }

            int IEqualityComparer<IPlasticTreeNode>.GetHashCode(IPlasticTreeNode obj)
            {
                return ((ConfigurationTreeViewNode)obj).RelativePath.GetHashCode();
            }
        }

        /// <summary>
        /// Two nulls are equal, and one null with one non-null is not. Otherwise wrappers match on
        /// relative path alone, so nodes from separate BuildTree calls compare equal for the same
        /// path.
        /// </summary>
        internal static bool AreEqual(IPlasticTreeNode x, IPlasticTreeNode y)
        {
            if (x == null || y == null)
                return x == y;

            return ((ConfigurationTreeViewNode)x).RelativePath.Equals(
                ((ConfigurationTreeViewNode)y).RelativePath);
        }

        /// <summary>
        /// The icon lookup needs an absolute path, built by joining the workspace client path with
        /// the node's relative path; for the root, that relative path is empty.
        /// </summary>
        static Avalonia.Media.IImage GetNodeIcon(
            WorkspaceInfo wkInfo,
            ConfigurationTreeViewNode node)
        {
            string absolutePath = WorkspacePath.ConcatWorkspacePath(
                wkInfo.ClientPath, node.RelativePath);

            return ConfigurationTreeNodeIcon.GetIcon(node.Node, absolutePath, null);
        }

        /// <summary>
        /// Default column widths, in the same order as the entries in BuildColumns.
        /// </summary>
        const int ITEM_COLUMN_WIDTH = 400;
        const int STATUS_COLUMN_WIDTH = 250;
        const int SIZE_COLUMN_WIDTH = 100;
        const int DATE_MODIFIED_COLUMN_WIDTH = 160;
        const int LAST_EDITED_BY_COLUMN_WIDTH = 200;
        const int CHANGESET_NUMBER_COLUMN_WIDTH = 90;
    }

    internal class ConfigurationTreeNodeColor
    {
        /// <summary>
        /// Loaded and checked gives Normal, loaded and unchecked gives Disabled, not loaded and
        /// checked gives Color, and not loaded and unchecked gives Normal.
        /// </summary>
        internal static PlasticTableCell.ColorType GetNodeForeColor(Codice.Client.Common.GameUI.ConfigurationTreeNode node)
        {
            if (node.IsLoaded)
                return node.IsChecked ? PlasticTableCell.ColorType.Normal : PlasticTableCell.ColorType.Disabled;

            return node.IsChecked ? PlasticTableCell.ColorType.Color : PlasticTableCell.ColorType.Normal;
        }

        internal static PlasticTableCell.StyleType GetNodeStyleType(Codice.Client.Common.GameUI.ConfigurationTreeNode node)
        {
            // Unchecked nodes are shown in italics whether or not they are loaded.
            return node.IsChecked ? PlasticTableCell.StyleType.Normal : PlasticTableCell.StyleType.Italic;
        }
    }

    /// <summary>
    /// Wraps a source node with a parent link and a workspace-relative path; Children is filled
    /// only during BuildTree.
    /// </summary>
    internal class ConfigurationTreeViewNode : IPlasticTreeNode
    {
        internal readonly Codice.Client.Common.GameUI.ConfigurationTreeNode Node;
        internal readonly string RelativePath;

        internal readonly List<ConfigurationTreeViewNode> Children =
            new List<ConfigurationTreeViewNode>();

        public IPlasticTreeNode GetParent()
        {
            return mParent;
        }

        int IPlasticTreeNode.GetChildrenCount()
        {
            return Children == null ? 0 : Children.Count;
        }

        IEnumerable<IPlasticTreeNode> IPlasticTreeNode.GetChildren()
        {
            return Children;
        }

        /// <summary>
        /// Public entry point. It passes a null parent, so the root gets an empty RelativePath.
        /// </summary>
        internal static ConfigurationTreeViewNode BuildTree(
            string wkPath,
            Codice.Client.Common.GameUI.ConfigurationTreeNode node)
        {
            return BuildTree(wkPath, node, null);
        }

        /// <summary>
        /// Searches direct children only, comparing names with PathHelper.IsSameName. The first
        /// match wins, and it returns null when nothing matches.
        /// </summary>
        internal ConfigurationTreeViewNode FindChild(string name)
        {
            if (Children == null)
                return null;

            foreach (ConfigurationTreeViewNode childNode in Children)
            {
                if (PathHelper.IsSameName(childNode.Node.Name, name))
                    return childNode;
            }

            return null;
        }

        private static ConfigurationTreeViewNode BuildTree(
            string wkPath,
            Codice.Client.Common.GameUI.ConfigurationTreeNode node,
            ConfigurationTreeViewNode parent)
        {
            // The path is computed from the parent before any children are built, because the
            // recursive calls read result.RelativePath. For example, the root gets "", a root
            // child "Assets" gets "Assets", and its child "Textures" gets "Assets" plus the
            // separator plus "Textures".
            ConfigurationTreeViewNode result = new ConfigurationTreeViewNode(
                node, parent, GetRelativePath(wkPath, parent, node.Name));

            // Files and directories without children become leaves; recursion depth equals the
            // depth of the source tree.
            if (!node.IsDirectory || !node.HasChildren)
                return result;

            foreach (Codice.Client.Common.GameUI.ConfigurationTreeNode childNode in node.Children)
            {
                // Children keep the source order, and each receives this wrapper as its parent.
                result.Children.Add(BuildTree(wkPath, childNode, result));
            }

            return result;
        }

        ConfigurationTreeViewNode(
            Codice.Client.Common.GameUI.ConfigurationTreeNode node,
            IPlasticTreeNode parent,
            string relativePath)
        {
            Node = node;
            mParent = parent;
            RelativePath = relativePath;
        }

        private static string GetRelativePath(
            string wkPath, ConfigurationTreeViewNode node, string name)
        {
            // A null parent marks the root, which gets an empty path, so the root's own name never
            // appears in any descendant path.
            if (node == null)
                return string.Empty;

            // Children of the root use their bare name, which avoids a leading separator.
            if (string.IsNullOrEmpty(node.RelativePath))
                return name;

            // The separator comes from wkPath via GetDirectorySeparator, so every path in one tree
            // uses the same separator.
            return WorkspacePath.ConcatWorkspacePath(
                node.RelativePath, name, WorkspacePath.GetDirectorySeparator(wkPath));
        }

        readonly IPlasticTreeNode mParent;
    }
}
