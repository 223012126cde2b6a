/*
 * Defines the columns, sorting, cell rendering and search text for the table of revision history.
 * Every function identifies a column by its localized title, so the titles in BuildColumns,
 * BuildColumnComparers and the cell renderer have to match. Cell text comes from
 * HistoryInfoView.GetColumnText, and sorting uses that text too, except on the date column, which
 * compares LocalTimeStamp. The repository spec comes through a delegate that is called on every
 * use rather than captured once. The cell renderer also marks the revision that is currently
 * loaded, using the id from getLoadedHistoryRevisionId.
 */
using System;
using System.Collections.Generic;

using PlasticGui;
using PlasticGui.WorkspaceWindow.History;

using Codice.CM.Common;

using AppUiFramework;
using AppUiFramework.DataGrid.CellPanels;

namespace GluonAvalonia.WorkspaceWindow.Views.History
{
    internal class HistoryTableDefinition
    {
        internal static PlasticGui.PlasticTableColumn[] BuildColumns()
        {
            // List order sets display order (changeset, date, owner, comment, branch), and the
            // widths come from the constants at the end of the class.
            List<PlasticGui.PlasticTableColumn> tableColumns =
                new System.Collections.Generic.List<PlasticGui.PlasticTableColumn>()
                {
                    new PlasticGui.PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetColumn),
                        CHANGESET_NUMBER_COLUMN_WIDTH,
                        new PlasticGui.PlasticTableColumn.Render[] {PlasticGui.PlasticTableColumn.Render.Number}),
                    new PlasticGui.PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.DateColumn),
                        CREATION_DATE_COLUMN_WIDTH,
                        new PlasticGui.PlasticTableColumn.Render[] {PlasticGui.PlasticTableColumn.Render.RightAligned}),
                    new PlasticGui.PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.OwnerColumn),
                        OWNER_COLUMN_WIDTH,
                        new PlasticGui.PlasticTableColumn.Render[] {PlasticGui.PlasticTableColumn.Render.RightAligned}),
                    new PlasticGui.PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.CommentColumn),
                        COMMENT_COLUMN_WIDTH,
                        new PlasticGui.PlasticTableColumn.Render[] {PlasticGui.PlasticTableColumn.Render.RightAligned}),
                    new PlasticGui.PlasticTableColumn(
                        PlasticLocalization.GetString(PlasticLocalization.Name.BranchColumn),
                        BRANCH_COLUMN_WIDTH,
                        new PlasticGui.PlasticTableColumn.Render[] {PlasticGui.PlasticTableColumn.Render.RightAligned})
                };

            return tableColumns.ToArray();
        }

        internal static Dictionary<string, IComparer<RepObjectInfo>> BuildColumnComparers(
            string wkClientPath, Func<RepositorySpec> repSpec)
        {
            // The keys are the same localized titles used in BuildColumns.
            return new Dictionary<string, IComparer<RepObjectInfo>>()
            {
                { PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetColumn),
                    PlasticGui.BuildPlasticTableComparer<RepObjectInfo>.Build(
                        PlasticTableColumn.Type.Number,
                        (r) => Convert.ToInt64(GetColumnText(wkClientPath, repSpec(), r,
                            PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetColumn)))) },
                { PlasticLocalization.GetString(PlasticLocalization.Name.DateColumn),
                    PlasticGui.BuildPlasticTableComparer<RepObjectInfo>.Build(
                        PlasticTableColumn.Type.Date,
                        (r) => r.LocalTimeStamp) },
                { PlasticLocalization.GetString(PlasticLocalization.Name.OwnerColumn),
                    PlasticGui.BuildPlasticTableComparer<RepObjectInfo>.Build(
                        PlasticTableColumn.Type.RightAligned,
                        (r) => GetColumnText(wkClientPath, repSpec(), r,
                            PlasticLocalization.GetString(PlasticLocalization.Name.OwnerColumn))) },
                { PlasticLocalization.GetString(PlasticLocalization.Name.CommentColumn),
                    PlasticGui.BuildPlasticTableComparer<RepObjectInfo>.Build(
                        PlasticTableColumn.Type.RightAligned,
                        (r) => GetColumnText(wkClientPath, repSpec(), r,
                            PlasticLocalization.GetString(PlasticLocalization.Name.CommentColumn))) },
                { PlasticLocalization.GetString(PlasticLocalization.Name.BranchColumn),
                    PlasticGui.BuildPlasticTableComparer<RepObjectInfo>.Build(
                        PlasticTableColumn.Type.RightAligned,
                        (r) => GetColumnText(wkClientPath, repSpec(), r,
                            PlasticLocalization.GetString(PlasticLocalization.Name.BranchColumn))) },
            };
        }

        internal static Func<string, RepObjectInfo, PlasticTableCell> BuildCellRenderFunction(
            string wkClientPath, Func<RepositorySpec> repSpec, Func<long> getLoadedHistoryRevisionId)
        {
            // Runs once per cell and calls repSpec and the loaded-revision delegate each time, so
            // every render uses their current values.
            return (columnName, revision) =>
            {
                bool isChangesetColumn =
                    columnName == PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetColumn);

                return new AppUiFramework.DataGrid.CellPanels.PlasticTableCell(
                        GetColumnText(wkClientPath, repSpec(), revision, columnName),
                        AppUiFramework.PlasticImages.GetImage(GetImage(columnName, revision)),
                        GetColumnCellTextStyle(isChangesetColumn, getLoadedHistoryRevisionId?.Invoke(), revision as HistoryRevision),
                        PlasticTableCell.ColorType.Normal);
            };
        }

        internal static Func<RepObjectInfo, string> BuildSearchValueFunction(
            string wkClientPath, Func<RepositorySpec> repSpec)
        {
            // The search value is the changeset column text only.
            return (revision) =>
                GetColumnText(wkClientPath, repSpec(), revision,
                    PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetColumn));
        }

        /// <summary>
        /// Only the changeset column shows an icon; every other column gets None. Moved and removed
        /// realizations get their own icons, checked in that order, and any other revision gets the
        /// plain revision icon.
        /// </summary>
        static PlasticImages.Name GetImage(string tableColumn, RepObjectInfo revision)
        {
            if (tableColumn != PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetColumn))
                return PlasticImages.Name.None;

            if (revision is MoveRealizationInfo)
                return PlasticImages.Name.HistoryRevisionMoved;

            if (revision is RemovedRealizationInfo)
                return PlasticImages.Name.HistoryRevisionDeleted;

            return PlasticImages.Name.HistoryRevision;
        }

        static string GetColumnText(
            string wkPath,
            RepositorySpec repSpec,
            RepObjectInfo revision,
            string columnIdentifier)
        {
            return HistoryInfoView.GetColumnText(wkPath, repSpec, revision, columnIdentifier);
        }

        /// <summary>
        /// Priority order: with no loaded id or a non-HistoryRevision row the style is Normal; the
        /// loaded revision is Highlighted in every column; other revisions underline only their
        /// changeset cell. For example, with loaded id 42, row 42 is highlighted throughout, while
        /// row 41 has an underlined changeset cell and normal text elsewhere.
        /// </summary>
        static PlasticTableCell.StyleType GetColumnCellTextStyle(
            bool isChangesetColumn, long? loadedRevisionId, HistoryRevision revision)
        {
            if (loadedRevisionId == null || revision == null)
                return PlasticTableCell.StyleType.Normal;

            if (loadedRevisionId == revision.Id)
                return PlasticTableCell.StyleType.Highlighted;

            if (isChangesetColumn)
                return PlasticTableCell.StyleType.Underlined;

            return PlasticTableCell.StyleType.Normal;
        }

        internal const string NAME = "HistoryTable";

        const int CHANGESET_NUMBER_COLUMN_WIDTH = 80;
        const int BRANCH_COLUMN_WIDTH = 110;
        const int COMMENT_COLUMN_WIDTH = 200;
        const int OWNER_COLUMN_WIDTH = 180;
        const int CREATION_DATE_COLUMN_WIDTH = 150;
    }
}
