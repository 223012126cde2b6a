/*
 * Defines the single checkable path column of the update report table, along with the functions
 * the table uses to compare, render, search and filter ReportLine rows. Every function keys the
 * column by the localized path column name. Cell text comes from ReportLineInfoView.GetColumnText.
 * BuildColumns must run before BuildFilterFunction, because it stores the column names that the
 * filter is built from.
 */
using System;
using System.Collections.Generic;

using Avalonia.Media;

using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.Theme;

using Codice.Client.Commands;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Update;

namespace PlasticAvalonia.WorkspaceWindow.Views.Update
{
    internal class ReportTableDefinition
    {
        internal const string NAME = "ReportTable";

        internal static PlasticTableColumn[] BuildColumns()
        {
            PlasticTableColumn[] result = new PlasticTableColumn[]
            {
                new (GetColumnName(),
                     PATH_COLUMN_WIDTH,
                     PlasticTableColumn.Render.CheckBox)
            };

            // Caches the names for BuildFilterFunction; until this runs, mColumnNames is null.
            mColumnNames = PlasticTableColumn.GetColumnNames(result);

            return result;
        }

        internal static Dictionary<string, IComparer<ReportLine>>
            BuildColumnComparers()
        {
            // The key must equal the column name from BuildColumns, which holds because both read
            // the same localized string. Rows sort by ItemPath compared as text.
            return new Dictionary<string, IComparer<ReportLine>>
            {
                {
                    GetColumnName(),
                    BuildPlasticTableComparer<ReportLine>.Build(
                        PlasticTableColumn.Type.Text, r => r.ItemPath)
                }
            };
        }

        internal static Func<string, ReportLine, PlasticTableCell> BuildCellRenderFunction(
            WorkspaceInfo wkInfo,
            Func<ReportLine, bool> isCheckedFunc,
            CheckablePlasticTableCell<ReportLine>.OnCheckBoxClicked onCheckBoxClickedDelegate)
        {
            // The checkbox state is read from isCheckedFunc each time a cell is built, so the
            // check marks follow whatever the caller's function reports.
            return (columnName, reportLine) => new CheckablePlasticTableCell<ReportLine>(
                isCheckedFunc(reportLine),
                ReportLineInfoView.GetColumnText(wkInfo, reportLine, columnName),
                null,
                PlasticTableCell.StyleType.Default,
                PlasticTableCell.ColorType.Normal,
                onCheckBoxClickedDelegate,
                null,
                null);
        }

        internal static Func<ReportLine, string>
            BuildSearchValueFunction(WorkspaceInfo wkInfo)
        {
            return reportLine => ReportLineInfoView.GetColumnText(
                wkInfo, reportLine, GetColumnName());
        }

        internal static Func<string, IList<ReportLine>, IList<ReportLine>>
            BuildFilterFunction(WorkspaceInfo wkInfo)
        {
            // Filters over the names cached by BuildColumns and reads each column's text through
            // the same GetColumnText call used for cells.
            TableFilter<ReportLine> filter = new(
                mColumnNames, GetColumnTextFunction(wkInfo));
            return filter.Filter;
        }

        static Func<string, ReportLine, string>
            GetColumnTextFunction(WorkspaceInfo wkInfo)
        {
            return (columnName, reportLine) =>
                    ReportLineInfoView.GetColumnText(wkInfo, reportLine, columnName);
        }

        static string GetColumnName()
        {
            return PlasticLocalization.GetString(PlasticLocalization.Name.PathColumn);
        }

        static List<string> mColumnNames;
        const int PATH_COLUMN_WIDTH = 575;
    }
}
