/*
 * Defines the layout and behaviour of the repository-browsing tree grid: the column headers and
 * widths, a sort comparer per column, how each cell's text and icon are produced, what text search
 * matches, and which nodes start expanded. Columns, comparers and the cell renderer are all keyed
 * by the same localized header strings, so a column's header text is what links it to its comparer
 * and its rendering. Changing one of those lookups without the others breaks that link. Node
 * identity is the node's RelativePath, used alike by AreEqual, the expand check and the nested
 * EqualityComparer. Every callback casts IPlasticTreeNode to BrowseRepositoryTreeNode, so a node
 * of any other type throws InvalidCastException.
 */
using System.Collections.Generic;

using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.DataGrid.CellPanels;

using PlasticGui;
using PlasticGui.WorkspaceWindow.BrowseRepository;

using Codice.CM.Common;
using Codice.CM.Common.Tree;
using Codice.Client.Common;

namespace PlasticAvalonia.WorkspaceWindow.Views.BrowseRepository
{
    internal static class BrowseRepositoryTreeDefinition
    {
        internal const string NAME = "BrowseRepositoryTree";
        internal const string SINGLE_COLUMN_NAME = "BrowseRepositoryTreeSingleColumn";

        /// <summary>
        /// Position of the Branch column in the array from BuildColumns (Name 0, Size 1, Type 2,
        /// Branch 3), so reordering that array means updating this value.
        /// </summary>
        internal const int BRANCH_COLUMN_INDEX = 3;

        const int NAME_COLUMN_WIDTH = 300;
        const int SIZE_COLUMN_WIDTH = 80;
        const int TYPE_COLUMN_WIDTH = 80;
        const int CHANGESET_NUMBER_COLUMN_WIDTH = 90;
        const int OWNER_COLUMN_WIDTH = 200;
        const int CREATION_DATE_COLUMN_WIDTH = 170;
        const int BRANCH_COLUMN_WIDTH = 150;
        const int REPOSITORY_COLUMN_WIDTH = 200;

        /// <summary>
        /// Builds the eight columns of the full grid in display order, and only Name renders with
        /// an icon. The Repository column takes its width, 200, from OWNER_COLUMN_WIDTH.
        /// </summary>
        internal static PlasticTableColumn[] BuildColumns()
        {
            return new[]
            {
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ColumnName),
                    NAME_COLUMN_WIDTH,
                    PlasticTableColumn.Render.Icon),

                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ColumnSize),
                    SIZE_COLUMN_WIDTH,
                    PlasticTableColumn.Render.Right),

                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ColumnType),
                    TYPE_COLUMN_WIDTH,
                    PlasticTableColumn.Render.Right),

                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ColumnBranch),
                    BRANCH_COLUMN_WIDTH,
                    PlasticTableColumn.Render.Right),

                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ColumnChangeset),
                    CHANGESET_NUMBER_COLUMN_WIDTH,
                    PlasticTableColumn.Render.Right),

                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.Owner),
                    OWNER_COLUMN_WIDTH,
                    PlasticTableColumn.Render.Right),

                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ColumnDate),
                    CREATION_DATE_COLUMN_WIDTH,
                    PlasticTableColumn.Render.Right),

                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ColumnRepository),
                    OWNER_COLUMN_WIDTH,
                    PlasticTableColumn.Render.Right),
            };
        }

        /// <summary>
        /// Builds the one-column variant, which has the same header, width and icon rendering as
        /// the first column of BuildColumns.
        /// </summary>
        internal static PlasticTableColumn[] BuildSinglePathColumn()
        {
            return new[]
            {
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ColumnName),
                    NAME_COLUMN_WIDTH,
                    PlasticTableColumn.Render.Icon),
            };
        }

        /// <summary>
        /// Maps each header text to a comparer created with that same text, so the grid can find a
        /// comparer from the header of the clicked column. Keys must match the headers from
        /// BuildColumns exactly, and because both come from the same localization calls they stay
        /// in step in any language.
        /// </summary>
        internal static Dictionary<string, IComparer<BrowseRepositoryTreeNode>> BuildColumnComparers()
        {
            return new Dictionary<string, IComparer<BrowseRepositoryTreeNode>>()
            {
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.ColumnName),
                    new BrowseRepositoryTreeNodeComparer(PlasticLocalization.GetString(PlasticLocalization.Name.ColumnName))
                },
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.ColumnSize),
                    new BrowseRepositoryTreeNodeComparer(PlasticLocalization.GetString(PlasticLocalization.Name.ColumnSize))
                },
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.ColumnType),
                    new BrowseRepositoryTreeNodeComparer(PlasticLocalization.GetString(PlasticLocalization.Name.ColumnType))
                },
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.ColumnBranch),
                    new BrowseRepositoryTreeNodeComparer(PlasticLocalization.GetString(PlasticLocalization.Name.ColumnBranch))
                },
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.ColumnChangeset),
                    new BrowseRepositoryTreeNodeComparer(PlasticLocalization.GetString(PlasticLocalization.Name.ColumnChangeset))
                },
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.Owner),
                    new BrowseRepositoryTreeNodeComparer(PlasticLocalization.GetString(PlasticLocalization.Name.Owner))
                },
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.ColumnDate),
                    new BrowseRepositoryTreeNodeComparer(PlasticLocalization.GetString(PlasticLocalization.Name.ColumnDate))
                },
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.ColumnRepository),
                    new BrowseRepositoryTreeNodeComparer(PlasticLocalization.GetString(PlasticLocalization.Name.ColumnRepository))
                }
            };
        }

        /// <summary>
        /// Returns the callback that turns a column header and a node into a cell, taking the text
        /// from BrowseRepositoryInfoView.GetColumnText for the node's TreeNode and repository spec.
        /// </summary>
        internal static System.Func<string, IPlasticTreeNode, PlasticTableCell> BuildCellRenderFunction()
        {
            return (string columnName, IPlasticTreeNode node) =>
            {
                // The Name column is the only one that gets an icon, a directory or file icon as
                // chosen by GetNodeIcon.
                if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.ColumnName))
                    return new PlasticTableCell(BrowseRepositoryInfoView.GetColumnText(((BrowseRepositoryTreeNode)node).Node, ((BrowseRepositoryTreeNode)node).RepSpec, columnName),
                        GetNodeIcon(((BrowseRepositoryTreeNode)node).Node));

                // Every other column is a plain text cell. Only Size is right aligned, so Branch
                // or Owner text, for example, aligns left.
                return new PlasticTableCell(BrowseRepositoryInfoView.GetColumnText(((BrowseRepositoryTreeNode)node).Node, ((BrowseRepositoryTreeNode)node).RepSpec, columnName),
                    PlasticTableCell.StyleType.Normal, columnName == PlasticLocalization.GetString(PlasticLocalization.Name.ColumnSize) ? PlasticTableCell.Alignment.Right : PlasticTableCell.Alignment.Left);
            };
        }

        /// <summary>
        /// Search matches against the Name column text only, so typing a branch or owner finds
        /// nothing unless it also appears in the name.
        /// </summary>
        internal static System.Func<IPlasticTreeNode, string> BuildSearchValueFunction()
        {
            return (node) =>
            {
                return BrowseRepositoryInfoView.GetColumnText(((BrowseRepositoryTreeNode)node).Node, ((BrowseRepositoryTreeNode)node).RepSpec, PlasticLocalization.GetString(PlasticLocalization.Name.ColumnName));
            };
        }

        /// <summary>
        /// Decides whether a node starts expanded. The root always does, and any other node does
        /// only when its RelativePath equals one of the paths held in expandedPathsCache at the
        /// time of the call, using ordinal case-sensitive string.Equals.
        /// </summary>
        internal static System.Func<IPlasticTree, IPlasticTreeNode, bool> BuildExpandRootFunction(
            PlasticGui.ExpandedPathsCache expandedPathsCache)
        {
            return (tree, node) =>
            {
                if (AreEqual(((BrowseRepositoryTree)tree).GetRootNode(), node))
                    return true;

                // Linear scan over the cached paths on each call; the first exact match ends it.
                foreach (string pathElem in expandedPathsCache.GetExpandedPaths())
                {
                    if (((BrowseRepositoryTreeNode)node).RelativePath.Equals(pathElem))
                        return true;
                }

                return false;
            };
        }

        /// <summary>
        /// Two nulls are equal, and a null and a non-null are not. Otherwise nodes are equal when
        /// their RelativePath strings match exactly; this serves as the lookup predicate when rows
        /// are found and selected.
        /// </summary>
        internal static bool AreEqual(IPlasticTreeNode x, IPlasticTreeNode y)
        {
            if (x == null || y == null)
                return x == y;

            return ((BrowseRepositoryTreeNode)x).RelativePath.Equals(((BrowseRepositoryTreeNode)y).RelativePath);
        }

        /// <summary>
        /// Directories all get one shared icon, while files get an icon chosen from the file name.
        /// </summary>
        static IImage GetNodeIcon(TreeNode node)
        {
            return BrowseRepositoryInfoView.IsDirectory(node)
                ? AppUiFramework.PlasticImages.GetBrowseRepositoryDirectoryIcon()
                : AppUiFramework.PlasticImages.GetBrowseRepositoryFileIcon(node.Name);
        }

        /// <summary>
        /// Applies the same equality rule as AreEqual, in a form that collections such as
        /// dictionaries and hash sets can use.
        /// </summary>
        internal class EqualityComparer : IEqualityComparer<IPlasticTreeNode>
        {
            public bool Equals(IPlasticTreeNode x, IPlasticTreeNode y)
            {
                if (x == null || y == null)
                    return x == y;

                return ((BrowseRepositoryTreeNode)x).RelativePath.Equals(((BrowseRepositoryTreeNode)y).RelativePath);
            }

            /// <summary>
            /// Hashes RelativePath so that nodes Equals treats as equal share a hash. Unlike
            /// Equals, a null obj throws NullReferenceException here.
            /// </summary>
            public int GetHashCode(IPlasticTreeNode obj)
            {
                return ((BrowseRepositoryTreeNode)obj).RelativePath.GetHashCode();
            }
        }
    }
}
