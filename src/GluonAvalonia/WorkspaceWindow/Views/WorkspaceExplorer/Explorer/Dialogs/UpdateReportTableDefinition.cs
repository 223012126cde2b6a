/*
 * Supplies what a table needs to list update errors: a path column and an error column, a cell
 * factory, search and filter functions, and per-column sorters. Paths are shown, searched and
 * filtered relative to the workspace root. Columns are identified by their localized titles, so
 * the same strings must match across every function here.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;

using AppUiFramework.DataGrid.CellPanels;
using PlasticGui;

namespace GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Dialogs
{
    internal static class UpdateReportTableDefinition
    {
        internal static PlasticTableColumn[] BuildColumns()
        {
            // The path column has a fixed width of 400, while the error column is given
            // int.MaxValue as its width.
            return new PlasticTableColumn[]
            {
                new PlasticTableColumn(PathColumn, PATH_COLUMN_WIDTH, PlasticTableColumn.Render.Text),
                new PlasticTableColumn(ErrorColumn, int.MaxValue, PlasticTableColumn.Render.Text)
            };
        }

        internal static Func<string, ErrorMessage, PlasticTableCell> BuildCellRenderFunction(
            WorkspaceInfo wkInfo,
            Func<ErrorMessage, bool> isCheckedFunc,
            CheckablePlasticTableCell<ErrorMessage>.OnCheckBoxClicked onCheckBoxClickedDelegate)
        {
            // Column names are compared with the localized titles. Any column other than the error
            // one, including the path column, gets a checkable cell. Its checked state is read
            // from isCheckedFunc each time the cell is built, and its clicks go to the given
            // delegate.
            return (columnName, message) =>
            {
                if (columnName == ErrorColumn)
                    return new PlasticTableCell(message.Error);

                return new CheckablePlasticTableCell<ErrorMessage>(
                    isCheckedFunc(message),
                    GetRelativePath(wkInfo, message),
                    null,
                    PlasticTableCell.StyleType.Normal,
                    PlasticTableCell.ColorType.Normal,
                    onCheckBoxClickedDelegate,
                    null,
                    null);
            };
        }

        internal static Func<ErrorMessage, string> BuildSearchValueFunction(WorkspaceInfo wkInfo)
        {
            // Search matches against the same relative path text that the path column shows.
            return message => GetRelativePath(wkInfo, message);
        }

        internal static Dictionary<string, IComparer<ErrorMessage>> BuildColumnComparers()
        {
            // The path column sorts on message.Path as stored, not on the relative text displayed.
            // Both comparers come from BuildStringComparer.
            return new Dictionary<string, IComparer<ErrorMessage>>
            {
                { PathColumn, BuildPlasticTableComparer<ErrorMessage>.BuildStringComparer(m => m.Path) },
                { ErrorColumn, BuildPlasticTableComparer<ErrorMessage>.BuildStringComparer(m => m.Error) }
            };
        }

        internal static Func<string, IList<ErrorMessage>, IList<ErrorMessage>> BuildFilterFunction(
            WorkspaceInfo wkInfo)
        {
            // Keeps messages whose relative path or error text contains the filter, ignoring case,
            // and returns a new list. An empty filter keeps every message because any string
            // contains the empty string. Example: filter "A.CS" keeps a message whose relative
            // path is "src/a.cs".
            return (filterText, messages) => messages.Where(message =>
                GetRelativePath(wkInfo, message).Contains(filterText, StringComparison.OrdinalIgnoreCase) ||
                message.Error.Contains(filterText, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        static string GetRelativePath(WorkspaceInfo wkInfo, ErrorMessage message)
        {
            // Example: ClientPath "/wk" and Path "/wk/src/a.cs" give "src/a.cs". A Path outside
            // the workspace yields a result starting with ".." segments, or the Path itself when
            // it is on another root.
            return System.IO.Path.GetRelativePath(wkInfo.ClientPath, message.Path);
        }

        /// <summary>
        /// Read from localization on every access, so each comparison against a column name fetches
        /// the string again.
        /// </summary>
        static string PathColumn
        {
            get { return PlasticLocalization.GetString(PlasticLocalization.Name.PathColumn); }
        }

        static string ErrorColumn
        {
            get { return PlasticLocalization.GetString(PlasticLocalization.Name.ErrorColumn); }
        }

        const int PATH_COLUMN_WIDTH = 400;
    }
}
