/*
 * Describes a two-column table of diff or merge tools for the preferences window, pairing a tool's
 * name with its command path, and supplies column definitions, sort comparers, cell text, search
 * text and filtering, all of which read text through ToolDataView.GetColumnText keyed by the
 * localized column title. BuildColumns stores the column names in a static field that
 * BuildFilterFunction later reads, so BuildColumns must run first for the filter to see the
 * current columns.
 */
using System;
using System.Collections.Generic;

using AppUiFramework.DataGrid.CellPanels;

using PlasticGui;
using PlasticGui.PreferencesWindow;

using Codice.Client.Common;

namespace PlasticAvalonia.Preferences
{
    internal class ToolsTableDefinition
    {
        internal static PlasticTableColumn[] BuildColumns(ToolsViewType viewType)
        {
            // The first column is the tool name, and the second column's title depends on the view
            // type, so a Diff view shows the diff tool path heading.
            PlasticTableColumn[] result = new PlasticTableColumn[]
            {
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.NameColumn),
                    SUFFIX_COLUMN_WIDTH,
                    PlasticTableColumn.Render.Visible),
                new PlasticTableColumn(
                    GetToolColumnName(viewType),
                    COMMAND_COLUMN_WIDTH,
                    PlasticTableColumn.Render.Visible),
            };

            // Kept for BuildFilterFunction; because the field is static, a later call for the
            // other view type replaces these names.
            mColumnNames = PlasticTableColumn.GetColumnNames(result);

            return result;
        }

        internal static Dictionary<string, IComparer<ToolData>> BuildColumnComparers()
        {
            // Holds comparers for both path columns regardless of view type, so either table finds
            // a comparer by its localized column title.
            return new Dictionary<string, IComparer<ToolData>>()
            {
                {
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.NameColumn),
                    BuildPlasticTableComparer<ToolData>.Build(PlasticTableColumn.Type.String,
                        toolData => ToolDataView.GetColumnText(
                            toolData, PlasticLocalization.GetString(PlasticLocalization.Name.NameColumn)))
                },
                {
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.MergeToolPath),
                    BuildPlasticTableComparer<ToolData>.Build(PlasticTableColumn.Type.String,
                        toolData => ToolDataView.GetColumnText(
                            toolData, PlasticLocalization.GetString(PlasticLocalization.Name.MergeToolPath)))
                },
                {
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.DiffToolPath),
                    BuildPlasticTableComparer<ToolData>.Build(PlasticTableColumn.Type.String,
                        toolData => ToolDataView.GetColumnText(
                            toolData, PlasticLocalization.GetString(PlasticLocalization.Name.DiffToolPath)))
                } 
            };
        }

        internal static Func<string, ToolData, PlasticTableCell> BuildCellRenderFunction()
        {
            // The column title itself selects which text of the tool is shown.
            return (columnName, toolData) =>
                new PlasticTableCell(ToolDataView.GetColumnText(toolData, columnName));
        }

        internal static Func<ToolData, string> BuildSearchValueFunction()
        {
            // Search matches only against the tool name, not its path.
            return toolData => ToolDataView.GetColumnText(
                toolData, PlasticLocalization.GetString(PlasticLocalization.Name.NameColumn));
        }

        internal static Func<string, IList<ToolData>, IList<ToolData>> BuildFilterFunction()
        {
            // Captures mColumnNames as it is at this call, not at filtering time.
            return new TableFilter<ToolData>(
                mColumnNames, GetColumnTextFunction()).Filter;
        }

        internal static string GetTableName(ToolsViewType viewType)
        {
            // Any view type other than Diff falls through to the merge table name.
            if (viewType == ToolsViewType.Diff)
                return "DiffToolsTable";

            return "MergeToolsTable";
        }

        static string GetToolColumnName(ToolsViewType viewType)
        {
            if (viewType == ToolsViewType.Diff)
                return PlasticLocalization.GetString(PlasticLocalization.Name.DiffToolPath);

            return PlasticLocalization.GetString(PlasticLocalization.Name.MergeToolPath);
        }

        static Func<string, ToolData, string> GetColumnTextFunction()
        {
            return (columnName, toolData) =>
                ToolDataView.GetColumnText(toolData, columnName);
        }

        static List<string> mColumnNames;

        /// <summary>
        /// Width of the name column, paired with 800 for the wider command path column.
        /// </summary>
        const int SUFFIX_COLUMN_WIDTH = 150;
        const int COMMAND_COLUMN_WIDTH = 800;
    }
}
