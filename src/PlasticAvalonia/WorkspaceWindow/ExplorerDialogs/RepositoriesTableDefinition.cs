/*
 * Defines the repositories table: a name column with an icon and a server column, plus comparers,
 * cell rendering, search text and a filter for RepositoryInfo rows. Columns and comparer keys are
 * the localized header strings. BuildColumns must run before BuildFilterFunction, because it
 * stores the column names that the filter reads from the static mColumnNames.
 */
using System;
using System.Collections.Generic;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Home.Repositories;

using Codice.CM.Common;

using AppUiFramework;
using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.Theme;

using Avalonia.Media;

namespace PlasticAvalonia.WorkspaceWindow.ExplorerDialogs
{
    internal static class RepositoriesTableDefinition
    {
        internal const string NAME = "RepositoriesTable";
        internal const string EXPLORER_NAME = "RepositoriesExplorerTable";

        internal static PlasticTableColumn[] BuildColumns()
        {
            PlasticTableColumn[] result = new PlasticTableColumn[]
            {
                new PlasticTableColumn(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.RepositoryNameHeader),
                    NAME_COLUMN_WIDTH,
                    new PlasticTableColumn.Render[] { PlasticTableColumn.Render.Icon }),
                new PlasticTableColumn(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.ServerHeader),
                    SERVER_COLUMN_WIDTH,
                    new PlasticTableColumn.Render[] { PlasticTableColumn.Render.Text })
            };

            // Stored in a static field shared by every table built from this class, so the most
            // recent call wins.
            mColumnNames = PlasticTableColumn.GetColumnNames(result);

            return result;
        }

        internal static Dictionary<string, IComparer<RepositoryInfo>> BuildColumnComparers()
        {
            // The keys must equal the column headers from BuildColumns. The name column compares
            // the RepositoryInfo objects themselves as Object, and the server column compares the
            // Server string.
            return new Dictionary<string, IComparer<RepositoryInfo>>
            {
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryNameHeader),
                    BuildPlasticTableComparer<RepositoryInfo>.Build(
                        PlasticTableColumn.Type.Object,
                        r => r)
                },
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.ServerHeader),
                    BuildPlasticTableComparer<RepositoryInfo>.Build(
                        PlasticTableColumn.Type.String,
                        r => r.Server)
                }
            };
        }

        /// <summary>
        /// The name column gets an icon and italic text, while the server column gets no icon and
        /// normal text. A deleted repository is drawn in the secondary color in both columns and
        /// uses a different icon.
        /// </summary>
        internal static Func<string, RepositoryInfo, PlasticTableCell> BuildCellRenderFunction()
        {
            return delegate (
                string columnName,
                RepositoryInfo repInfo)
            {
                bool isNameColumn = columnName ==
                    PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryNameHeader);

                bool isDeletedRepository = RepositoryInfo.IsDeleted(repInfo);

                return new PlasticTableCell(
                    RepositoryInfoView.GetColumnText(columnName, repInfo),
                    GetImageType(isNameColumn, isDeletedRepository),
                    isNameColumn ? PlasticTableCell.StyleType.Italic : 
                        PlasticTableCell.StyleType.Normal,
                    isDeletedRepository ? PlasticTableCell.ColorType.Secondary : 
                        PlasticTableCell.ColorType.Default);
            };
        }

        /// <summary>
        /// Search matches only the name column's text, never the server.
        /// </summary>
        internal static Func<RepositoryInfo, string> BuildSearchValueFunction()
        {
            return delegate (RepositoryInfo repInfo)
            {
                return RepositoryInfoView.GetColumnText(
                    PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryNameHeader),
                    repInfo);
            };
        }

        /// <summary>
        /// mColumnNames is read when this method runs, so it is null if BuildColumns has not been
        /// called yet.
        /// </summary>
        internal static Func<string, IList<RepositoryInfo>, IList<RepositoryInfo>> BuildFilterFunction()
        {
            return new TableFilter<RepositoryInfo>(
            mColumnNames, GetColumnTextFunction()).Filter;
        }

        static Func<string, RepositoryInfo, string> GetColumnTextFunction()
        {
            return delegate (
                string columnName,
                RepositoryInfo repInfo)
            {
                return RepositoryInfoView.GetColumnText(columnName, repInfo);
            };
        }

        /// <summary>
        /// Returns null for any column except the name column, so server cells have no image.
        /// </summary>
        static IImage GetImageType(bool isNameColumn, bool isDeletedRepository)
        {
            if (!isNameColumn)
                return null;

            return isDeletedRepository ?
                PlasticImages.GetImage(
                    PlasticImages.Name.ReviewBranch16, ThemeBrushes.Name.Secondary) :
                PlasticImages.GetImage(
                    PlasticImages.Name.ReviewRepository16, ThemeBrushes.Name.Secondary);
        }

        static List<string> mColumnNames;
        const int NAME_COLUMN_WIDTH = 600;
        const int SERVER_COLUMN_WIDTH = 170;
    }
}
