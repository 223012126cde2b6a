/*
 * Defines a one-column changeset table headed by the localized Date label. BuildColumns must run
 * before BuildFilterFunction, because it fills the static column-name list that the filter is
 * built from. Sorting uses each changeset's local timestamp. The text that is shown, searched and
 * filtered is the changeset comment with line breaks flattened, whatever the column name. Each
 * cell also receives the owner's name through the caller's resolver and a light gray style.
 */
using System;
using System.Collections.Generic;

using PlasticGui;

using Codice.CM.Common;

using AppUiFramework.DataGrid.CellPanels;

namespace PlasticAvalonia.WorkspaceWindow.Views.Diff.Type
{
    internal static class ChangesetTableDefinition
    {
        /// <summary>
        /// This static field is replaced on every BuildColumns call and is null until the first
        /// one.
        /// </summary>
        static List<string> mColumnNames;

        internal static PlasticTableColumn[] BuildColumns()
        {
            PlasticTableColumn[] result = new PlasticTableColumn[]
            {
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.Date),
                    int.MaxValue,
                    PlasticTableColumn.Render.Fixed)
            };
            mColumnNames = PlasticTableColumn.GetColumnNames(result);
            return result;
        }

        internal static Dictionary<
            string,
            IComparer<ChangesetInfo>> BuildColumnComparers()
        {
            return new Dictionary<string, IComparer<ChangesetInfo>> {
                {   PlasticLocalization.GetString(PlasticLocalization.Name.Date),
                    BuildPlasticTableComparer<ChangesetInfo>.Build(
                        PlasticTableColumn.Type.Date,
                        c => c.LocalTimeStamp)
                }
            };
        }

        internal static Func<
            string,
            ChangesetInfo,
            PlasticTableCell> BuildCellRenderFunction(Func<SEID, string> resolveUserName)
        {
            return (columnName, changeset) =>
            {
                // The owner id is wrapped in a new SEID and passed through the caller's resolver;
                // the result becomes the cell's second argument.
                return new PlasticTableCell(
                    GetColumnText(columnName, changeset),
                    resolveUserName(new SEID(changeset.Owner, false, null)),
                    PlasticTableCell.StyleType.LightGray);
            };
        }

        internal static Func<
            ChangesetInfo,
            string> BuildSearchValueFunction()
        {
            return (changeset) =>
            {
                return GetColumnText(
                    PlasticLocalization.GetString(PlasticLocalization.Name.Date),
                    changeset);
            };
        }

        internal static Func<
            string,
            IList<ChangesetInfo>,
            IList<ChangesetInfo>> BuildFilterFunction()
        {
            return new TableFilter<ChangesetInfo>(
                mColumnNames, GetColumnText)
                .Filter;
        }

        static string GetColumnText(string columnName, ChangesetInfo changeset)
        {
            // columnName is ignored, so the column headed Date displays, searches and filters on
            // comment text.
            return $"{SanitizeText(changeset.Comment)}";
        }

        static string SanitizeText(string text)
        {
            if (text == null)
                return string.Empty;

            // Carriage returns are dropped, each newline becomes a space, then the ends are
            // trimmed; "Fix\r\nbug " becomes "Fix bug".
            return text.Replace("\r", "").Replace("\n", " ").Trim();
        }
    }
}
