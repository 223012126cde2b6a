/*
 * Defines the single path column of the dependencies tree. Rendering, search and sorting all go
 * through GetValue, so the text shown, the text searched and the order used come from the same
 * path description relative to the workspace path.
 */
using System;
using System.Collections.Generic;

using AppUiFramework.DataGrid.CellPanels;

using PlasticGui;
using PlasticGui.WorkspaceWindow.PendingChanges;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Dialogs
{
    internal static class DependenciesTreeDefinition
    {
        /// <summary>
        /// Name passed to the tree control when the dependencies tree is built.
        /// </summary>
        internal const string NAME = "DependenciesTree";

        const int PATH_COLUMN_WIDTH = 700;

        internal static PlasticTableColumn[] BuildColumns()
        {
            PlasticTableColumn[] result = new[]
            {
                new PlasticTableColumn(PlasticLocalization.GetString(
                    PlasticLocalization.Name.PathColumn),
                PATH_COLUMN_WIDTH,
                new PlasticTableColumn.Render[] {
                    PlasticTableColumn.Render.ItemIcon})
            };

            return result;
        }

        internal static Dictionary<string, IComparer<DependencyNode>> BuildColumnComparers(
            string wkPath)
        {
            // Keyed by the localized path column header, the same string BuildColumns uses, so
            // sorting finds this comparer for the column.
            return new Dictionary<string, IComparer<DependencyNode>>()
            {
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.PathColumn),
                    BuildPlasticTableComparer<DependencyNode>.Build(PlasticTableColumn.Type.String,
                    (DependencyNode d) => GetValue(wkPath, d))
                }
            };
        }

        internal static Func<string, IPlasticTreeNode, PlasticTableCell> BuildCellRenderFunction(
            string wkPath)
        {
            // columnName is ignored because the tree has only one column. Every node must be a
            // DependencyNode; any other node type makes the cast throw.
            return (columnName, node) =>
            {
                return new PlasticTableCell(GetValue(wkPath, (DependencyNode)node));
            };
        }

        internal static Func<IPlasticTreeNode, string> BuildSearchValueFunction(string wkPath)
        {
            return (node) =>
            {
                return GetValue(wkPath, (DependencyNode)node);
            };
        }

        static string GetValue(string wkPath, DependencyNode node)
        {
            return ChangeInfoView.GetPathDescription(wkPath, node.ChangeInfo);
        }
    }
}
