using System.Collections.Generic;

using AppUiFramework.DataGrid.CellPanels;

using Codice.CM.Common.Checkin.Partial;

using PlasticGui;

using PlasticTableColumn = PlasticGui.PlasticTableColumn;

namespace GluonAvalonia.WorkspaceWindow.Views.Checkin.Dialogs
{
    /// <summary>
    /// Table layout for the checkin conflicts list. It has one column, which shows each conflict's
    /// description.
    /// </summary>
    internal class CheckinConflictsTableDefinition
    {
        internal const string NAME = "CheckinConflictsTable";

        internal static PlasticTableColumn[] BuildColumns()
        {
            PlasticTableColumn[] columns = new PlasticTableColumn[]
            {
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.DescriptionHeader),
                    int.MaxValue,
                    PlasticTableColumn.Render.Icon),
            };

            return columns;
        }

        internal static Dictionary<string, IComparer<CheckinConflict>> BuildColumnComparers()
        {
            // The key is the same localized header string as the column above, so the comparer and
            // its column stay paired by name.
            return new Dictionary<string, IComparer<CheckinConflict>>
            {
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.DescriptionHeader),
                    BuildPlasticTableComparer<CheckinConflict>.Build(
                        PlasticTableColumn.Type.Text, delegate(CheckinConflict w) { return w.Description; })
                }
            };
        }

        internal static System.Func<string, CheckinConflict, PlasticTableCell>
            BuildCellRenderFunction()
        {
            // The column name is ignored and every cell shows the description. This only holds
            // while the table has one column.
            return delegate(string columnName, CheckinConflict checkinConflict)
            {
                return new PlasticTableCell(checkinConflict.Description);
            };
        }

        internal static System.Func<CheckinConflict, string>
            BuildSearchValueFunction()
        {
            // Search uses the same text that the cell shows and the comparer sorts by.
            return delegate(CheckinConflict checkinConflict)
            {
                return checkinConflict.Description;
            };
        }
    }
}
