/*
 * Defines the server table's three columns (name, port and version) and supplies the sorting, cell
 * rendering, search and filter functions for DiscoveredServer rows. Every function identifies a
 * column by its localized header text, so all of them look columns up through the same
 * PlasticLocalization strings used in BuildColumns. BuildColumns stores the column names in a
 * static field that BuildFilterFunction reads, so BuildColumns must be called first.
 */
using System;
using System.Collections.Generic;

using Avalonia.Layout;
using Avalonia.Media;
using AppUiFramework;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.CellPanels;

using Codice.Client.Common;

using PlasticGui;

namespace PlasticAvalonia.Home.Repositories.Accounts.CreateAccount
{
    internal static class ServersTableDefinition
    {
        internal const string NAME = "ServersTable";
        /// <summary>
        /// Set only by BuildColumns; it holds the header names passed to the filter.
        /// </summary>
        private static List<string> mColumnNames;

        const int PORT_COLUMN_WIDTH = 100;
        const int VERSION_COLUMN_WIDTH = 100;

        internal static PlasticTableColumn[] BuildColumns()
        {
            // The name column takes int.MaxValue as its width, while port and version use fixed
            // widths of 100.
            PlasticTableColumn[] result = new PlasticTableColumn[] {
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ColumnServerName),
                    int.MaxValue,
                    PlasticTableColumn.Render.String),
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ColumnServerPort),
                    PORT_COLUMN_WIDTH,
                    PlasticTableColumn.Render.Number),
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ColumnServerVersion),
                    VERSION_COLUMN_WIDTH,
                    PlasticTableColumn.Render.Number)
            };

            mColumnNames = PlasticTableColumn.GetColumnNames(result);

            return result;
        }

        internal static Dictionary<string, IComparer<DiscoveredServer>>
            BuildColumnComparers()
        {
            // Keys must match the column headers exactly, and they do because both come from the
            // same localized strings. Port sorts as an integer, so 9 comes before 10, which plain
            // string ordering would reverse; name and version both sort as strings.
            return new Dictionary<string, IComparer<DiscoveredServer>>
            {
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.ColumnServerName),
                    BuildPlasticTableComparer<DiscoveredServer>.Build(
                        PlasticTableColumn.Type.String,
                        server => server.Address)
                },
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.ColumnServerPort),
                    BuildPlasticTableComparer<DiscoveredServer>.Build(
                        PlasticTableColumn.Type.Integer,
                        server => server.Port)
                },
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.ColumnServerVersion),
                    BuildPlasticTableComparer<DiscoveredServer>.Build(
                        PlasticTableColumn.Type.String,
                        server => server.Version)
                }
            };
        }

        internal static Func<string, DiscoveredServer, PlasticTableCell>
            BuildCellRenderFunction()
        {
            return delegate(string tableColumn, DiscoveredServer server)
            {
                // Only the name column gets the server icon. Port renders as the text of its
                // number, and any other column name, not only version, falls through to the
                // version text.
                if (tableColumn == PlasticLocalization.GetString(PlasticLocalization.Name.ColumnServerName))
                {
                    return new PlasticTableCell(
                        server.Address,
                        PlasticImages.GetImage(PlasticImages.Name.IntegrationsServer),
                        PlasticTableCell.StyleType.Normal,
                        PlasticTableCell.ColorType.Normal);
                }

                return new PlasticTableCell(
                    tableColumn == PlasticLocalization.GetString(PlasticLocalization.Name.ColumnServerPort) ?
                        server.Port.ToString() : server.Version,
                    PlasticTableCell.StyleType.Normal,
                    PlasticTableCell.ColorType.Normal);
            };
        }

        internal static Func<DiscoveredServer, string> BuildSearchValueFunction()
        {
            return delegate(DiscoveredServer server)
            {
                // Search matches only on the server address, since this passes the name column to
                // GetColumnText.
                return GetColumnText(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ColumnServerName),
                    server);
            };
        }

        internal static
            Func<string, IList<DiscoveredServer>, IList<DiscoveredServer>>
            BuildFilterFunction()
        {
            // The filter gets the column names and a text getter backed by GetColumnText;
            // mColumnNames is read at this point, so BuildColumns must already have run.
            TableFilter<DiscoveredServer> filter = new TableFilter<DiscoveredServer>(
                mColumnNames, GetColumnTextFunction());

            return filter.Filter;
        }

        static Func<string, DiscoveredServer, string> GetColumnTextFunction()
        {
            return delegate(
                       string columnName,
                       DiscoveredServer server)
            {
                return GetColumnText(columnName, server);
            };
        }

        static string GetColumnText(string columnIdentifier, DiscoveredServer server)
        {
            // Each call compares against freshly localized header strings, so the identifier must
            // be the current localized name; an identifier that matches none of the three yields
            // an empty string.
            if (columnIdentifier ==
                PlasticLocalization.GetString(PlasticLocalization.Name.ColumnServerName))
                return server.Address;

            if (columnIdentifier ==
                PlasticLocalization.GetString(PlasticLocalization.Name.ColumnServerPort))
                return server.Port.ToString();

            if (columnIdentifier ==
                PlasticLocalization.GetString(PlasticLocalization.Name.ColumnServerVersion))
                return server.Version;

            return string.Empty;
        }
    }
}
