/*
 * Builds the changeset browser: a filter entry, a three-column changeset table and an empty
 * content border. The localized column headers also serve as keys. The same header string selects
 * a cell's text, the sorter for the changeset column and the text searched by the filter.
 * Selection and layout events are hooked through the exception catcher.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;

using AppUiFramework;
using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.DataGrid.Table;
using Codice.CM.Common;
using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.Diff.Type
{
    internal partial class ExploreChangesetsPanel
    {
        void BuildComponents(
            out FilterEntry filterEntry,
            out PlasticTable<ChangesetInfo> changesetsTable,
            out Border contentPanel)
        {
            changesetsTable = new PlasticTable<ChangesetInfo>(
                new PlasticTableColumn[]
                {
                    new PlasticTableColumn(CHANGESET_COLUMN, 80, PlasticTableColumn.Render.Text),
                    new PlasticTableColumn(COMMENT_COLUMN, int.MaxValue, PlasticTableColumn.Render.Text),
                    new PlasticTableColumn(OWNER_COLUMN, 120, PlasticTableColumn.Render.Text)
                },
                (column, changeset) => new PlasticTableCell(GetColumnText(column, changeset)),
                changeset => string.Join(" ", GetColumnTexts(changeset)),
                null,
                new Dictionary<string, IComparer<ChangesetInfo>>
                {
                    { CHANGESET_COLUMN, Comparer<ChangesetInfo>.Create((a, b) => b.ChangesetId.CompareTo(a.ChangesetId)) }
                },
                (filter, changesets) => changesets.Where(changeset => GetColumnTexts(changeset).Any(
                    text => text.Contains(filter, System.StringComparison.OrdinalIgnoreCase))).ToList(),
                0,
                string.Empty,
                false,
                "ExploreChangesetsTable");

            filterEntry = new FilterEntry(changesetsTable, this);
            contentPanel = new Border();

            // Selection changes drive SelectionDidChange, and every layout pass reapplies cell
            // styles.
            mEventExceptionsCatcher.SetSelectionChangedEvent(changesetsTable.Table.RowSelection, SelectionDidChange);
            mEventExceptionsCatcher.SetLayoutUpdatedEvent(changesetsTable.Table, UpdateCellsStyle);

            this.AddChildren(new Control[] { filterEntry }, contentPanel);
        }

        IEnumerable<string> GetColumnTexts(ChangesetInfo changeset)
        {
            // This is used both for the joined row text and for filtering. The owner is resolved
            // again on each call.
            return new string[] { CHANGESET_COLUMN, COMMENT_COLUMN, OWNER_COLUMN }
                .Select(column => GetColumnText(column, changeset));
        }

        string GetColumnText(string column, ChangesetInfo changeset)
        {
            if (column == CHANGESET_COLUMN)
                return changeset.ChangesetId.ToString();

            // A null comment is shown and searched as an empty string.
            if (column == COMMENT_COLUMN)
                return changeset.Comment ?? string.Empty;

            // Every column that is neither the changeset nor the comment column falls through to
            // the owner name.
            return ResolveUserName(new SEID(changeset.Owner, false, null));
        }

        static readonly string CHANGESET_COLUMN = PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetColumn);
        static readonly string COMMENT_COLUMN = PlasticLocalization.GetString(PlasticLocalization.Name.CommentColumn);
        static readonly string OWNER_COLUMN = PlasticLocalization.GetString(PlasticLocalization.Name.CreatedByColumn);
    }
}
