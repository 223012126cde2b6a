/*
 * Defines the results table: five column headers and widths, a sort comparer for each column, a
 * cell renderer and a filter that matches only on the contributor column. Every lookup uses the
 * localized header text as its key, so headers, comparers and GetColumnText must use the same
 * localization names. BuildColumns stores the column names in a static field that
 * BuildFilterFunction reads, so columns must be built first; the panel meets this because C#
 * evaluates the constructor arguments from left to right.
 */
using System;
using System.Collections.Generic;

using PlasticGui;
using PlasticGui.WorkspaceWindow.FindInFiles;

using AppUiFramework.DataGrid.CellPanels;

namespace PlasticAvalonia.WorkspaceWindow.FindInFiles
{
    internal class FindInFilesResultsTableDefinition
    {
        internal const string NAME = "FindInFilesResultsTable";

        /// <summary>
        /// The matched-text column takes int.MaxValue as its width, while the other four columns
        /// get the fixed widths declared below.
        /// </summary>
        internal static PlasticTableColumn[] BuildColumns()
        {
            var columns = new PlasticTableColumn[]
            {
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.PathColumn),
                    PATH_COLUMN_WIDTH,
                    PlasticTableColumn.Render.Custom
                ),
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.LineColumn),
                    LINE_COLUMN_WIDTH,
                    PlasticTableColumn.Render.Custom
                ),
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ColumnColumn),
                    COLUMN_COLUMN_WIDTH,
                    PlasticTableColumn.Render.Custom
                ),
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.FindInFilesResultsContributorColumn),
                    CONTRIBUTOR_COLUMN_WIDTH,
                    PlasticTableColumn.Render.Custom
                ),
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.FindInFilesMatchedTextColumn),
                    int.MaxValue,
                    PlasticTableColumn.Render.Custom
                )
            };
            // Cached for BuildFilterFunction; calling the filter builder before this runs would
            // dereference a null list.
            mColumnNames = PlasticTableColumn.GetColumnNames(columns);
            return columns;
        }

        /// <summary>
        /// The line and column sorts compare the numeric Match values instead of the display
        /// strings, so 10 sorts after 9. The contributor sort uses the enum name, not the localized
        /// text.
        /// </summary>
        internal static Dictionary<string, IComparer<FindInFileResult>> BuildColumnComparers()
        {
            return new Dictionary<string, IComparer<FindInFileResult>>()
            {
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.PathColumn),
                    BuildPlasticTableComparer<FindInFileResult>.Build(
                        PlasticTableColumn.Type.Text,
                        r => r.Path)
                },
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.LineColumn),
                    BuildPlasticTableComparer<FindInFileResult>.Build(
                        PlasticTableColumn.Type.Numerical,
                        r => Convert.ToInt64(r.Match.Line))
                },
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.ColumnColumn),
                    BuildPlasticTableComparer<FindInFileResult>.Build(
                        PlasticTableColumn.Type.Numerical,
                        r => Convert.ToInt64(r.Match.StartColumn))
                },
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.FindInFilesResultsContributorColumn),
                    BuildPlasticTableComparer<FindInFileResult>.Build(
                        PlasticTableColumn.Type.Text,
                        r => r.Type.ToString())
                },
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.FindInFilesMatchedTextColumn),
                    BuildPlasticTableComparer<FindInFileResult>.Build(
                        PlasticTableColumn.Type.Text,
                        r => r.Line)
                }
            };
        }

        internal static Func<string, FindInFileResult, PlasticTableCell>
            BuildCellRenderFunction()
        {
            return (columnName, findInFileResult) =>
            {
                return new PlasticTableCell(GetColumnText(
                    columnName, findInFileResult));
            };
        }

        /// <summary>
        /// Only the contributor column (index 3) is searched, so a filter string from the panel's
        /// segments matches rows by their Outgoing or Incoming text.
        /// </summary>
        internal static Func<string, IList<FindInFileResult>, IList<FindInFileResult>>
            BuildFilterFunction()
        {
            var filter = new PlasticGui.TableFilter<FindInFileResult>(
                mColumnNames.GetRange(CONTRIBUTOR_COLUMN_INDEX, 1),
                GetColumnText);

            return new Func<string, IList<FindInFileResult>, IList<FindInFileResult>>(filter.Filter);
        }

        /// <summary>
        /// A header that matches no column yields an empty string. The matched line is trimmed at
        /// its end so trailing whitespace does not appear in the cell or affect filtering.
        /// </summary>
        static string GetColumnText(string columnName, FindInFileResult findInFilesResult)
        {
            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.PathColumn))
                return findInFilesResult.Path;

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.LineColumn))
                return findInFilesResult.DisplayLineNumber;

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.ColumnColumn))
                return findInFilesResult.DisplayColumnNumber;

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.FindInFilesResultsContributorColumn))
                return GetContributorDisplayString(findInFilesResult.Type);

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.FindInFilesMatchedTextColumn))
                return findInFilesResult.Line.TrimEnd();

            return string.Empty;
        }

        /// <summary>
        /// Only SourceChange maps to the outgoing text, and every other result type falls through
        /// to the incoming text.
        /// </summary>
        static string GetContributorDisplayString(FindResultType contributor)
        {
            if (contributor == FindResultType.SourceChange)
                return PlasticLocalization.GetString(PlasticLocalization.Name.OutgoingRevision);

            return PlasticLocalization.GetString(PlasticLocalization.Name.IncomingRevision);
        }

        static List<string> mColumnNames;
        /// <summary>
        /// Position of the contributor column in BuildColumns; it must change if the column order
        /// changes.
        /// </summary>
        const int CONTRIBUTOR_COLUMN_INDEX = 3;

        const int PATH_COLUMN_WIDTH = 575;
        const int LINE_COLUMN_WIDTH = 65;
        const int COLUMN_COLUMN_WIDTH = 65;
        const int CONTRIBUTOR_COLUMN_WIDTH = 100;
    }
}
