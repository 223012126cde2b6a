/*
 * Defines a one-column branch table. The column, the comparer, the cell text and the search value
 * all come from BranchInfo.Name, under the AttributeNameHeader header.
 */
using System;
using System.Collections.Generic;

using PlasticGui;

using Codice.CM.Common;

using AppUiFramework.DataGrid.CellPanels;

namespace PlasticAvalonia.WorkspaceWindow.Security
{
    internal static class BranchGroupTableDefinition
    {
        internal const string NAME = "BranchGroupTable";

        internal static PlasticTableColumn[] BuildColumns()
        {
            return new PlasticTableColumn[]
            {
                new PlasticTableColumn(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.AttributeNameHeader),
                    int.MaxValue,
                    new PlasticTableColumn.Render[] { PlasticTableColumn.Render.Text }),
            };
        }

        /// <summary>
        /// The key is the same localized header used in BuildColumns, so the comparer lookup by
        /// column name finds it.
        /// </summary>
        internal static Dictionary<string, IComparer<BranchInfo>> BuildColumnComparers()
        {
            return new Dictionary<string, IComparer<BranchInfo>>
            {
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.AttributeNameHeader),
                    BuildPlasticTableComparer<BranchInfo>.Build(
                        PlasticTableColumn.Type.String,
                        s => s.Name)
                },
            };
        }

        /// <summary>
        /// columnName is ignored because there is only one column.
        /// </summary>
        internal static Func<string, BranchInfo, PlasticTableCell> BuildCellRenderFunction()
        {
            return delegate (
                string columnName,
                BranchInfo branch)
            {
                return new PlasticTableCell(branch.Name);
            };
        }

        /// <summary>
        /// Search text is the branch name, the same text that is displayed.
        /// </summary>
        internal static Func<BranchInfo, string> BuildSearchValueFunction()
        {
            return delegate (BranchInfo branch)
            {
                return branch.Name;
            };
        }
    }
}
