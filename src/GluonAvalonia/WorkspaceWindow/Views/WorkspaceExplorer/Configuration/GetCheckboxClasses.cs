/*
 * Chooses the style classes for a configuration node's checkbox from three inputs: whether it is
 * checked, whether the check is full or partial, and the foreground color the caller computed for
 * that node.
 */
using System.Collections.Generic;

using Codice.Client.Common.GameUI;

using AppUiFramework.DataGrid.CellPanels;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Configuration;

namespace GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Configuration
{
    internal static class GetCheckboxClasses
    {
        internal static IList<string> ForNode(ConfigurationTreeNode node,
            PlasticTableCell.ColorType color)
        {
            // An unchecked node gets an empty list, so any check classes are cleared when the
            // caller replaces the set.
            if (!ConfigurationTreeInfoView.GetNodeChecked(node))
                return new List<string>();

            if (ConfigurationTreeNodeCheck.IsFullCheck(node))
            {
                // For example, a fully checked red node yields fullCheck, small, red, while a
                // partially checked red node falls through to halfCheck, large.
                if (color == PlasticTableCell.ColorType.Red)
                    return new List<string> { "fullCheck", "small", "red" };

                if (color == PlasticTableCell.ColorType.Green)
                    return new List<string> { "fullCheck", "large", "green" };

                return new List<string> { "fullCheck", "large" };
            }

            if (color == PlasticTableCell.ColorType.Green)
                return new List<string> { "halfCheck", "large", "green" };

            return new List<string> { "halfCheck", "large" };
        }
    }
}
