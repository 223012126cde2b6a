using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;

using Codice.CM.Common;

using PlasticGui;

using PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces.List;

using GluonAvalonia;

using Xunit;

namespace Gluon.Tests
{
    public class StartTests : TempConfigDir
    {
        [AvaloniaFact]
        public void TheStartOpensTheGluonWindowOnHomeWithTheStoresRepositories()
        {
            Plastic.API.CreateRepository(SERVER, "game");

            GluonWindow window = Start();

            Assert.True(window.IsHomePanelVisible());
            Ui.RunJobsUntil(() => RepositoryNames(window).Contains("game"));
            window.Close();
        }

        [AvaloniaFact]
        public void TheStartOpensTheLastWorkspace()
        {
            RepositoryInfo game = Plastic.API.CreateRepository(SERVER, "game");
            string wkPath = Path.Combine(TempDir, "game_wk");
            Directory.CreateDirectory(wkPath);
            Plastic.API.CreateWorkspace("game_wk", wkPath, game.GetRepSpec());
            Plastic.ConfigAPI.SaveLastOpenedWorkspace(wkPath);

            GluonWindow window = Start();

            Assert.True(window.IsWorkspacePanelVisible());
            Assert.Equal("game_wk", window.WorkspaceInfo.Name);
            window.Close();
        }

        static GluonWindow Start()
        {
            WindowHandler.IsUnitTesting = true;
            ClassicDesktopStyleApplicationLifetime lifetime = new ClassicDesktopStyleApplicationLifetime();
            WindowHandler.InitApplicationLifetimeForTesting(lifetime);

            return (GluonWindow)App.Start(lifetime);
        }

        static List<string> RepositoryNames(GluonWindow window)
        {
            List<ListBoxItemModel> items = window.HomePanel.RepositoriesPanel.RepositoriesWithWorkspacesPanel
                .RepositoriesWithWorkspacesListPanel.CurrentItems ?? new List<ListBoxItemModel>();

            return items.OfType<RepositoryListBoxItemModel>().Select(item => item.RepInfo.Name).ToList();
        }

        const string SERVER = "localhost:8087";
    }
}
