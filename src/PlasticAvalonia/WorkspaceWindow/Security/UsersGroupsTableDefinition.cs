/*
 * Defines the single-column SEID table used by UsersGroupsView: its column, sort comparer, cell
 * rendering and search text. Each builder takes a server getter, because display names come from
 * AclSeidName.GetPrintableSeidName for that server.
 */
using System;
using System.Collections.Generic;

using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.DataGrid.Table;

using Codice.CM.Common;
using Codice.Client.BaseCommands;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Security;
using AppUiFramework;

namespace PlasticAvalonia.WorkspaceWindow.Security
{
    internal static class UsersGroupsTableDefinition
    {
        internal const string NAME = "UsersGroupsTable";

        internal static PlasticTableColumn[] BuildColumns()
        {
            return new PlasticTableColumn[]
            {
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.UsersGroupsColumn),
                    int.MaxValue,
                    PlasticTableColumn.Render.Text)
            };
        }

        /// <summary>
        /// Keyed by the column title; getServer is invoked once, when the dictionary is built, so
        /// the comparer keeps whatever server the getter returned at that moment.
        /// </summary>
        internal static Dictionary<string, IComparer<SEID>> BuildColumnComparers(Func<string> getServer)
        {
            return new Dictionary<string, IComparer<SEID>>
            {
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.UsersGroupsColumn),
                    BuildPlasticTableComparer<SEID>.BuildSeidComparer(
                        getServer.Invoke(),
                        s => s)
                },
            };
        }

        /// <summary>
        /// Unlike the comparer, the render and search functions invoke getServer on every call and
        /// so use the current server; columnName is ignored because there is only one column.
        /// </summary>
        internal static Func<string, SEID, PlasticTableCell> BuildCellRenderFunction(Func<string> getServer)
        {
            return (string columnName, SEID seid) =>
                new PlasticTableCell(
                    GetText(getServer.Invoke(), seid),
                    PlasticImages.GetImage(GetImage(seid)),
                    PlasticTableCell.StyleType.Standard);
        }

        internal static Func<SEID, string> BuildSearchValueFunction(Func<string> getServer)
        {
            return (SEID seid) =>
                GetText(
                    getServer.Invoke(),
                    seid);
        }

        /// <summary>
        /// Everybody and owner are tested before IsGroup so they get their own icons; for example,
        /// the owner SEID always shows UsrOwner whatever its IsGroup value.
        /// </summary>
        private static PlasticImages.Name GetImage(SEID seid)
        {
            if (seid.Equals(SEIDConsts.EVERYBODY_SEID))
                return PlasticImages.Name.UsrGroup;

            if (seid.Equals(SEIDConsts.OWNER_SEID))
                return PlasticImages.Name.UsrOwner;

            return seid.IsGroup ?
                PlasticImages.Name.UsrGroup : PlasticImages.Name.UsrUser;
        }

        private static string GetText(string server, SEID seid)
        {
            return AclSeidName.GetPrintableSeidName(server, seid);
        }
    }
}
