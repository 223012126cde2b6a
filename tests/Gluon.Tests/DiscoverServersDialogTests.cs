using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;

using AvaloniaEdit.Utils;

using AppUiFramework;
using AppUiFramework.DataGrid.Table;

using Codice.Client.Common;

using PlasticAvalonia.Home.Repositories.Accounts.CreateAccount;

using Xunit;

namespace Gluon.Tests
{
    public class DiscoverServersDialogTests
    {
        [AvaloniaFact]
        public void AnnouncedServersAreSortedByColumnAndFilteredByTheFilterEntry()
        {
            ObservableCollection<DiscoveredServer> servers = new ObservableCollection<DiscoveredServer>();
            PlasticTable<DiscoveredServer> table = BuildServersTable();
            Window window = new Window();
            FilterEntry filterEntry = new FilterEntry(table, window);
            window.Content = new StackPanel { Children = { filterEntry, table.Table } };
            window.Show();
            table.FillEntriesAndSelectRows(servers, null, filterEntry.GetText());

            AutoDiscoveryClient client = new AutoDiscoveryClient();
            client.Start();
            Announce("gamma 900 9.0", "alpha 10000 11.0", "beta 8087 10.5", "alpha 10000 11.0");
            WaitUntil(() =>
            {
                servers.AddRange(client.GetNewDiscoveredServers());
                return servers.Count >= 3;
            });
            client.Stop();

            Assert.Equal(new[] { "alpha", "beta", "gamma" }, GetColumn(table, s => s.Address));

            ClickHeader(table, 1);
            Assert.Equal(new[] { 900, 8087, 10000 }, GetColumn(table, s => s.Port));

            filterEntry.Text = "808";
            Assert.Equal(new[] { "beta" }, GetColumn(table, s => s.Address));

            filterEntry.Text = "A";
            Assert.Equal(new[] { "gamma", "beta", "alpha" }, GetColumn(table, s => s.Address));
            Assert.Contains("gamma", GetCellTexts(table.Table, 0, 0));

            filterEntry.Dispose();
            table.Dispose();
            window.Close();
        }

        static PlasticTable<DiscoveredServer> BuildServersTable()
        {
            return new PlasticTable<DiscoveredServer>(
                ServersTableDefinition.BuildColumns(),
                ServersTableDefinition.BuildCellRenderFunction(),
                ServersTableDefinition.BuildSearchValueFunction(),
                EqualityComparer<DiscoveredServer>.Default,
                ServersTableDefinition.BuildColumnComparers(),
                ServersTableDefinition.BuildFilterFunction(),
                0,
                string.Empty,
                true,
                ServersTableDefinition.NAME);
        }

        static void Announce(params string[] announcements)
        {
            using (UdpClient udpClient = new UdpClient())
            {
                foreach (string announcement in announcements)
                {
                    byte[] datagram = Encoding.UTF8.GetBytes(announcement);
                    udpClient.Send(datagram, datagram.Length, new IPEndPoint(IPAddress.Loopback, DISCOVERY_PORT));
                }
            }
        }

        static void WaitUntil(Func<bool> condition)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();

            while (!condition() && stopwatch.ElapsedMilliseconds < TIMEOUT_MS)
                Thread.Sleep(20);
        }

        static void ClickHeader(PlasticTable<DiscoveredServer> table, int columnIndex)
        {
            Dispatcher.UIThread.RunJobs();

            TreeDataGridColumnHeader header = table.Table.GetVisualDescendants()
                .OfType<TreeDataGridColumnHeader>().ElementAt(columnIndex);
            header.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        static T[] GetColumn<T>(PlasticTable<DiscoveredServer> table, Func<DiscoveredServer, T> getValue)
        {
            return table.Table.Rows.Select(row => getValue((DiscoveredServer)row.Model)).ToArray();
        }

        static string[] GetCellTexts(TreeDataGrid table, int columnIndex, int rowIndex)
        {
            Dispatcher.UIThread.RunJobs();

            return table.TryGetCell(columnIndex, rowIndex).GetVisualDescendants()
                .OfType<TextBlock>().Select(textBlock => textBlock.Text).ToArray();
        }

        const int DISCOVERY_PORT = 8087;
        const int TIMEOUT_MS = 5000;
    }
}
