/*
 * Supplies the path and error columns, their comparers, cell rendering, search text and filter for
 * the errors table. Cell, search and filter text all come from GetColumnTextFunction, which maps
 * the path column title to Path and any other column name to Error. BuildColumns also stores the
 * column titles in a static field that BuildFilterFunction reads, so BuildColumns has to be called
 * first; otherwise the filter gets whatever list the field holds, which is null until BuildColumns
 * runs.
 */
using System.Collections.Generic;

using PlasticGui;

using Codice.CM.Common;

using AppUiFramework.DataGrid.CellPanels;

namespace GluonAvalonia.WorkspaceWindow.Views.UpdateErrors
{
    internal static class ErrorsTableDefinition
    {
        internal static PlasticGui.PlasticTableColumn[] BuildColumns()
        {
            PlasticGui.PlasticTableColumn[] result = new PlasticGui.PlasticTableColumn[]
            {
                new PlasticGui.PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.PathColumn),
                    PATH_COLUMN_WIDTH,
                    new PlasticGui.PlasticTableColumn.Render[] {PlasticGui.PlasticTableColumn.Render.RightAligned}),
                new PlasticGui.PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ErrorColumn),
                    int.MaxValue,
                    new PlasticGui.PlasticTableColumn.Render[] {PlasticGui.PlasticTableColumn.Render.RightAligned})
            };

            // This is overwritten on every call, so each filter built afterwards uses the titles
            // from the latest BuildColumns call.
            mColumnNames = PlasticGui.PlasticTableColumn.GetColumnNames(result);
            return result;
        }

        internal static Dictionary<string, IComparer<ErrorMessage>> BuildColumnComparers()
        {
            // Both columns sort by their raw string values from the ErrorMessage.
            return new Dictionary<string, IComparer<ErrorMessage>>()
            {
                { PlasticLocalization.GetString(PlasticLocalization.Name.PathColumn),
                    PlasticGui.BuildPlasticTableComparer<ErrorMessage>.Build(
                        PlasticTableColumn.Type.RightAligned,
                        (r) => r.Path) },
                { PlasticLocalization.GetString(PlasticLocalization.Name.ErrorColumn),
                    PlasticGui.BuildPlasticTableComparer<ErrorMessage>.Build(
                        PlasticTableColumn.Type.RightAligned,
                        (r) => r.Error) },
            };
        }

        internal static System.Func<string, ErrorMessage, PlasticTableCell> BuildCellRenderFunction()
        {
            // The text comes from the shared column mapping; error cells have no icon and always
            // use the normal style and color.
            return (columnName, errorMessage) =>
                new PlasticTableCell(
                    GetColumnTextFunction().Invoke(columnName, errorMessage),
                    PlasticTableCell.StyleType.Normal,
                    PlasticTableCell.ColorType.Normal);
        }

        internal static System.Func<ErrorMessage, string> BuildSearchValueFunction()
        {
            // Search looks only at the path, in line with the path-column placeholder that
            // ErrorsPanel sets.
            return (errorMessage) =>
                GetColumnTextFunction().Invoke(
                    PlasticLocalization.GetString(PlasticLocalization.Name.PathColumn),
                    errorMessage);
        }

        internal static System.Func<string, System.Collections.Generic.IList<ErrorMessage>, System.Collections.Generic.IList<ErrorMessage>> BuildFilterFunction()
        {
            // The filter takes the list mColumnNames refers to at this moment; a later
            // BuildColumns call assigns a new list and does not change this filter.
            return new PlasticGui.TableFilter<ErrorMessage>(
                mColumnNames, GetColumnTextFunction()).Filter;
        }

        static System.Func<string, ErrorMessage, string> GetColumnTextFunction()
        {
            return (columnName, errorMessage) =>
            {
                // This is an exact title comparison, so any other name, including an unknown one,
                // returns the error text.
                if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.PathColumn))
                    return errorMessage.Path;

                return errorMessage.Error;
            };
        }

        // not readonly!
        static List<string> mColumnNames;
        internal const string NAME = "ErrorsTable";

        const int PATH_COLUMN_WIDTH = 400;
    }
}
