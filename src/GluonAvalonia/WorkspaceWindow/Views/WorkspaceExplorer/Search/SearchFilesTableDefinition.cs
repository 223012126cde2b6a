/*
 * Defines a two-column search results table, with name and container folder columns, and how each
 * cell is drawn in one of two modes. The localized column titles act as shared keys: BuildColumns
 * names the columns with them, BuildColumnComparers maps them to sorters, and the render function
 * compares against the name title to pick out the name cell. In explorer mode a cell gets text
 * plus an icon chosen from the node's status or the item's flags. Otherwise it is a checkable cell
 * that mirrors the node's checked state and colors.
 */
using System;
using System.Collections.Generic;

using Codice.Client.GameUI.Status;
using Codice.Client.Common;
using Codice.ThemeImages;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Search;
using PlasticGui;
using GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Configuration;
using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework;
using Avalonia.Media;

namespace GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Search
{
    internal class SearchFilesTableDefinition
    {
        internal const string NAME = "SearchFilesTable";

        /// <summary>
        /// Initial widths passed to PlasticTableColumn for the name column and the container folder
        /// column.
        /// </summary>
        private const int SHORT_NAME_COLUMN_WIDTH = 275;
        private const int CONTAINER_FOLDER_COLUMN_WIDTH = 500;

        /// <summary>
        /// Returns the name column first and the container folder column second. Only the name
        /// column's renderer depends on the mode.
        /// </summary>
        internal static PlasticTableColumn[] BuildColumns(bool isInExplorerMode)
        {
            List<PlasticTableColumn> columns = new List<PlasticTableColumn>();

            columns.Add(new PlasticTableColumn(
                 PlasticLocalization.GetString(PlasticLocalization.Name.SearchNameColumn),
                 SHORT_NAME_COLUMN_WIDTH,
                 new  PlasticTableColumn.Render[] { isInExplorerMode ?
                     PlasticTableColumn.Render.FITTING_TEXT_WITH_FULLPATH_IN_TOOLTIP :
                     PlasticTableColumn.Render.PLASTIC_TABLE_CELL_WITH_IMAGE_AND_OVERLAY }));

            columns.Add(new PlasticTableColumn(
                PlasticLocalization.GetString(PlasticLocalization.Name.SearchContainerFolderColumn),
                CONTAINER_FOLDER_COLUMN_WIDTH,
                new[] { PlasticTableColumn.Render.NORMAL_TEXT }));

            return columns.ToArray();
        }

        internal static Dictionary<string, IComparer<ConfigurationTreeSearchResult>> BuildColumnComparers()
        {
            // Both sorters compare strings. The container folder sorter reads Parameters[0], so
            // every result sorted by that column needs at least one parameter.
            return new Dictionary<string, IComparer<ConfigurationTreeSearchResult>>
            {
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.SearchNameColumn),
                    BuildPlasticTableComparer<ConfigurationTreeSearchResult>.Build(
                        PlasticTableColumn.Type.String,
                        result => result.Name)
                },
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.SearchContainerFolderColumn),
                    BuildPlasticTableComparer<ConfigurationTreeSearchResult>.Build(
                        PlasticTableColumn.Type.String,
                        result => result.Parameters[0])
                }
            };
        }

        /// <summary>
        /// getCalculatedFields is called only in explorer mode, and only when a cell is rendered,
        /// so the status loader used is whichever one exists at that moment rather than at build
        /// time. The checkbox delegate is used only in configure mode.
        /// </summary>
        internal static Func<string, ConfigurationTreeSearchResult, PlasticTableCell> BuildCellRenderFunction(
            Func<WkExplorerCalculatedFields> getCalculatedFields,
            CheckablePlasticTableCell<ConfigurationTreeSearchResult>.OnCheckBoxClicked onCheckBoxClickedDelegate,
            bool isInExplorerMode)
        {
            return (columnName, result)  =>
            {
                string columnText = SearchResultsInfoView.GetColumnText(result, columnName);

                // Any column whose title differs from the localized name title, including the
                // container folder column, is treated as a secondary column.
                bool isNameColumn = columnName == PlasticLocalization.GetString(PlasticLocalization.Name.SearchNameColumn);

                if (isInExplorerMode)
                {
                    return BuildCellForExplorerMode(
                        result,
                        getCalculatedFields().GetStatusLoader(),
                        columnText,
                        isNameColumn);
                }

                return BuildCellForConfigureMode(
                    result,
                    onCheckBoxClickedDelegate,
                    columnText,
                    isNameColumn);
            };
        }

        /// <summary>
        /// Searching within the table matches only the name column's text, not the container
        /// folder.
        /// </summary>
        internal static Func<ConfigurationTreeSearchResult, string> BuildSearchValueFunction()
        {
            return delegate(ConfigurationTreeSearchResult result)
            {
                return SearchResultsInfoView.GetColumnText(result, 
                    PlasticLocalization.GetString(PlasticLocalization.Name.SearchNameColumn));
            };
        }

        /// <summary>
        /// Name cells get the standard style and an icon, while other columns get no image and the
        /// lighter style. The icon height is still worked out from the node's status for every
        /// column.
        /// </summary>
        static PlasticTableCell BuildCellForExplorerMode(
            ConfigurationTreeSearchResult result,
            StatusLoader statusLoader,
            string columnText,
            bool isNameColumn)
        {
            Avalonia.Media.IImage image = isNameColumn ? GetIcon(result, statusLoader) : null;
            PlasticTableCell.StyleType style = isNameColumn ? PlasticTableCell.StyleType.Standard : PlasticTableCell.StyleType.Lighter;
            return new PlasticTableCell(columnText, image, GetNodeIconHeight(result, statusLoader), style);
        }

        static PlasticTableCell BuildCellForConfigureMode(
            ConfigurationTreeSearchResult result,
            CheckablePlasticTableCell<ConfigurationTreeSearchResult>.OnCheckBoxClicked
                onCheckBoxClickedDelegate,
            string columnText,
            bool isNameColumn)
        {
            // Only the name column takes its foreground color from the node. That same color also
            // decides the checkbox classes.
            PlasticTableCell.ColorType color = isNameColumn ?
                ConfigurationTreeNodeColor.GetNodeForeColor(result.Node) :
                PlasticTableCell.ColorType.Standard;

            return new CheckablePlasticTableCell<ConfigurationTreeSearchResult>(
                result.Node.IsChecked,
                columnText,
                ConfigurationTreeNodeIcon.GetIcon(result.Node, result.FullPath, null),
                ConfigurationTreeNodeColor.GetNodeStyleType(result.Node),
                color,
                onCheckBoxClickedDelegate,
                null,
                GetCheckboxClasses.ForNode(result.Node, color)
                );
        }

        /// <summary>
        /// A lock takes priority over retained, so a node that is both gets the lock image. With no
        /// status loader, or no status for the node, the icon comes from the search result's own
        /// flags.
        /// </summary>
        static IImage GetIcon(
            ConfigurationTreeSearchResult searchResult,
            StatusLoader statusLoader)
        {
            LocalConfigurationNodeStatus status = statusLoader == null ?
                null : statusLoader.GetStatus(searchResult.Node);

            if (status == null)
                return GetIconFromSearchResult(searchResult);

            if (status.IsLocked)
                return PlasticImages.GetImage(PlasticImages.Name.Lock);

            if (status.IsRetained)
                return PlasticImages.GetImage(PlasticImages.Name.Star);

            return GetIconFromSearchResult(searchResult);
        }

        /// <summary>
        /// Mirrors the choice made in GetIcon: lock and star images get height 14 and every other
        /// icon gets 16. For example, a retained, unlocked node gives 14, and a null loader gives
        /// 16.
        /// </summary>
        static double GetNodeIconHeight(
            ConfigurationTreeSearchResult searchResult,
            StatusLoader statusLoader)
        {
            LocalConfigurationNodeStatus status = statusLoader == null ?
                null : statusLoader.GetStatus(searchResult.Node);

            if (status == null)
                return 16;

            return (status.IsLocked || status.IsRetained) ? 14 : 16;
        }

        static IImage GetIconFromSearchResult(
            ConfigurationTreeSearchResult searchResult)
        {
            if (searchResult.IsDirectory)
                return GetDirectoryIcon(searchResult.IconImageFlags);

            return GetFileIcon(searchResult.IconImageFlags, searchResult.FullPath);
        }

        /// <summary>
        /// Flags are checked in a fixed order and the first match wins: Hidden, then Private, then
        /// CheckedOut, then Deleted. A directory flagged both CheckedOut and Deleted shows the
        /// checked-out icon. Changed is not tested here, so a directory with only Changed shows the
        /// plain directory icon.
        /// </summary>
        static IImage GetDirectoryIcon(ItemIconImageType imageType)
        {
            if (imageType.HasFlag(ItemIconImageType.Hidden))
                return PlasticImages.GetIgnoredDirectoryIcon();

            if (imageType.HasFlag(ItemIconImageType.Private))
                return PlasticImages.GetControlledDirectoryIcon();

            if (imageType.HasFlag(ItemIconImageType.CheckedOut))
                return PlasticImages.GetCheckedOutDirectoryIcon();

            if (imageType.HasFlag(ItemIconImageType.Deleted))
                return PlasticImages.GetDeletedDirectoryIcon();

            return PlasticImages.GetDirectoryIcon();
        }

        /// <summary>
        /// Uses the same order as for directories, with Changed placed between CheckedOut and
        /// Deleted. Every icon call also receives the full path.
        /// </summary>
        static IImage GetFileIcon(ItemIconImageType imageType, string fullPath)
        {
            if (imageType.HasFlag(ItemIconImageType.Hidden))
                return PlasticImages.GetIgnoredFileIcon(fullPath);

            if (imageType.HasFlag(ItemIconImageType.Private))
                return PlasticImages.GetControlledFileIcon(fullPath);

            if (imageType.HasFlag(ItemIconImageType.CheckedOut))
                return PlasticImages.GetCheckedOutFileIcon(fullPath);

            if (imageType.HasFlag(ItemIconImageType.Changed))
                return PlasticImages.GetChangedFileIcon(fullPath);

            if (imageType.HasFlag(ItemIconImageType.Deleted))
                return PlasticImages.GetDeletedFileIcon(fullPath);

            return PlasticImages.GetFileIcon(fullPath);
        }
    }
}
