/*
 * Creates repositories on two servers and opens the discover servers dialog, which lists them
 * together with localhost. The test then checks sorting by a column header, narrowing by the
 * filter entry, and the server returned when a row is picked and the default button is pressed.
 */
using System.Linq;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;

using AppUiFramework;

using Codice.Client.Common;

using PlasticGui;

using PlasticAvalonia.Home.Repositories.Accounts.CreateAccount;

using Xunit;

namespace Gluon.Tests
{
    public class DiscoverServersDialogTests : TempConfigDir
    {
        [AvaloniaFact]
        public void ListsTheStoreServersSortedAndFilteredAndReturnsThePickedOne()
        {
            Plastic.API.CreateRepository("buildbox:9095", "art");
            Plastic.API.CreateRepository("ci:10000", "code");
            Window owner = Ui.ShowOwner();

            Task<DiscoveredServer> picked = DiscoverServersDialog.DiscoverServersAsync(owner);
            Window dialog = owner.OwnedWindows.Single();
            TreeDataGrid table = Ui.Descendants<TreeDataGrid>(dialog).Single();
            // Waits until all three servers are listed before reading rows.
            Ui.RunJobsUntil(() => table.Rows.Count == 3);

            Assert.Equal(new[] { "buildbox", "ci", "localhost" }, Addresses(table));

            // Raising Click on the second column header changes the order, putting localhost
            // first.
            Ui.Descendants<TreeDataGridColumnHeader>(dialog)[1].RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Assert.Equal(new[] { "localhost", "buildbox", "ci" }, Addresses(table));

            Ui.Descendants<FilterEntry>(dialog).Single().Text = "box";
            Assert.Equal(new[] { "buildbox" }, Addresses(table));

            table.RowSelection.Select(new Avalonia.Controls.IndexPath(0));
            Ui.Click(Ui.Descendants<Button>(dialog).First(b => b.IsDefault));
            Ui.RunJobsUntil(() => picked.IsCompleted);

            // Port 9095 belongs to buildbox, the only row left after filtering.
            Assert.Equal(9095, picked.Result.Port);
        }

        static string[] Addresses(TreeDataGrid table)
        {
            return table.Rows.Select(row => ((DiscoveredServer)row.Model).Address).ToArray();
        }
    }
}
