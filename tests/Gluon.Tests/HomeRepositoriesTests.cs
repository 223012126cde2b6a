/*
 * Tests the home repositories and workspaces panels against server localhost:8087, creating
 * repositories and workspaces through the API and then driving the panels and their dialogs in a
 * headless owner window. ShowPanel saves a "tester" account, shows a RepositoriesPanel and waits
 * until it lists a given number of items; the list holds repositories by name, each followed by
 * its workspaces. Dialog tests register a handler with Ui.WhenDialogShown before the action that
 * opens the dialog, and the handler fills it in and closes it. The class passes itself as progress
 * controls and status bar notifier, and ignores what they receive.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Media;

using Codice.CM.Common;
using Codice.Client.Common.WebApi;
using Codice.LocalStore;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Home;
using PlasticGui.WorkspaceWindow.Home.Repositories;
using PlasticGui.WorkspaceWindow.Home.Workspaces;

using PlasticAvalonia.Home.Repositories;
using PlasticAvalonia.Home.Repositories.Details;
using PlasticAvalonia.Home.Workspaces;
using PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces.Dialogs;
using PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces.List;
using PlasticAvalonia.Ui;

using Xunit;

namespace Gluon.Tests
{
    public class HomeRepositoriesTests : TempConfigDir, IProgressControls, NotifyStatusBar.INotify
    {
        [AvaloniaFact]
        public void ThePanelListsTheServersRepositoriesWithTheirWorkspaces()
        {
            RepositoryInfo game = Plastic.API.CreateRepository(SERVER, "game");
            Plastic.API.CreateRepository(SERVER, "art");
            Plastic.API.CreateWorkspace("game_wk", Path.Combine(TempDir, "game_wk"), game.GetRepSpec());

            // Three items: two repositories and the one workspace.
            RepositoriesPanel panel = ShowPanel(3);

            // Repositories are ordered by name, and game_wk follows its repository game.
            Assert.Equal(new[] { "art", "game", "game_wk" }, ItemNames(panel));
            Assert.IsType<WorkspaceListBoxItemModel>(Items(panel)[2]);
        }

        [AvaloniaFact]
        public void CreatingARepositoryThroughTheDialogAddsItToTheStoreAndTheList()
        {
            Plastic.API.CreateRepository(SERVER, "game");
            RepositoriesPanel panel = ShowPanel(1);

            Ui.WhenDialogShown(mOwner, dialog => FillCreateRepository((CreateRepositoryAndWorkspaceDialog)dialog, "tools"));
            Ui.Click(panel.RepositoriesWithWorkspacesPanel.AddRepositoryButton);
            Ui.RunJobsUntil(() => ItemNames(panel).Contains("tools"));

            Assert.Contains("tools", Store.Open().GetRepositories().Select(rep => rep.Name));
        }

        [AvaloniaFact]
        public void AnExistingRepositoryNameIsRefused()
        {
            Plastic.API.CreateRepository(SERVER, "game");
            Window owner = Ui.ShowOwner();

            // Not awaited; the dialog opens at once and is taken as the owner's first owned
            // window.
            CreateRepositoryAndWorkspaceDialog.CreateRepositoryAndWorkspaceAsync(owner, SERVER, null);
            CreateRepositoryAndWorkspaceDialog dialog = (CreateRepositoryAndWorkspaceDialog)owner.OwnedWindows[0];
            // Read before FillCreateRepository unchecks it, so it records that creating a
            // workspace is checked by default.
            bool bCreatesWorkspace = dialog.CreateWkCheckBox.IsChecked == true;
            FillCreateRepository(dialog, "game");
            // Waits for the Create button to turn disabled while creation runs, or for the dialog
            // to close, then for the button to turn enabled again; a dialog that is still visible
            // at that point means the name was refused.
            Ui.RunJobsUntil(() => !dialog.CreateButton.IsEnabled || !dialog.IsVisible);
            Ui.RunJobsUntil(() => dialog.CreateButton.IsEnabled);
            bool bIsStillOpen = dialog.IsVisible;
            dialog.Close();

            Assert.True(bCreatesWorkspace);
            Assert.True(bIsStillOpen);
            Assert.Single(Store.Open().GetRepositories());
        }

        [AvaloniaFact]
        public void RenamingThroughTheDialogRenamesTheRepositoryThatTheDeleteThenNames()
        {
            RepositoryInfo game = Plastic.API.CreateRepository(SERVER, "game");
            RepositoriesPanel panel = ShowPanel(1);

            Ui.WhenDialogShown(mOwner, dialog =>
            {
                InputTextDialog input = (InputTextDialog)dialog;
                input.NameEntry.Text = "game2";
                Ui.Click(input.OkButton);
            });
            // The rename acts on the selected repositories, so game is selected first.
            panel.RepositoryMenuOperations.SetSelectedRepositories(game);
            panel.RepositoryMenuOperations.RenameRepository();
            Ui.RunJobsUntil(() => ItemNames(panel).SequenceEqual(new[] { "game2" }));
            string confirmText = null;
            Ui.WhenDialogShown(mOwner, dialog =>
            {
                // The delete dialog shows the repository name to type as the watermark of its name
                // entry; reading "game2" shows the delete targets the renamed repository.
                confirmText = ((DeleteRepositoryDialog)dialog).RepNameEntry.Watermark;
                ((Window)dialog).Close();
            });
            panel.RepositoryMenuOperations.DeleteRepository();
            Ui.RunJobsUntil(() => confirmText != null);

            Assert.Equal("game2", Store.Open().GetRepositories().Single().Name);
            Assert.Equal("game2", confirmText);
        }

        [AvaloniaFact]
        public void DeletingAsksForTheNameAndThenDeletesTheRepository()
        {
            Plastic.API.CreateRepository(SERVER, "art");
            RepositoryInfo game = Plastic.API.CreateRepository(SERVER, "game");
            RepositoriesPanel panel = ShowPanel(2);
            bool bEnabledBeforeTyping = true;

            Ui.WhenDialogShown(mOwner, dialog =>
            {
                DeleteRepositoryDialog delete = (DeleteRepositoryDialog)dialog;
                // OK stays disabled until the repository name has been typed.
                bEnabledBeforeTyping = delete.OKButton.IsEnabled;
                delete.RepNameEntry.Text = "game";
                Ui.Click(delete.OKButton);
            });
            panel.RepositoryMenuOperations.SetSelectedRepositories(game);
            panel.RepositoryMenuOperations.DeleteRepository();
            Ui.RunJobsUntil(() => ItemNames(panel).SequenceEqual(new[] { "art" }));

            Assert.False(bEnabledBeforeTyping);
            // Both the panel and the server listing must show only art afterwards.
            Assert.Equal(new[] { "art" },
                Plastic.API.GetAllRepositories(SERVER, false, RepositoryType.All).Select(rep => rep.Name));
        }

        [AvaloniaFact]
        public void CreatingAWorkspaceMakesItsFolderAndListsIt()
        {
            Plastic.API.CreateRepository(SERVER, "game");
            RepositoriesPanel panel = ShowPanel(1);
            string wkPath = Path.Combine(TempDir, "game_wk");

            Ui.WhenDialogShown(mOwner, dialog =>
            {
                CreateWorkspaceDialog create = (CreateWorkspaceDialog)dialog;
                // The repositories combo box fills in asynchronously, so the fields are set and
                // Create clicked only once it has a selection.
                Ui.When(() => create.RepositoriesComboBox.SelectedItem != null, () =>
                {
                    create.WorkspaceNameEntry.Text = "game_wk";
                    create.WorkspacePathEntry.Text = wkPath;
                    Ui.Click(create.CreateButton);
                });
            });
            panel.OpenCreateWorkspaceDialog();
            Ui.RunJobsUntil(() => ItemNames(panel).Contains("game_wk"));

            Assert.True(Directory.Exists(wkPath));
        }

        [AvaloniaFact]
        public void TheWorkspacesPanelListsTheWorkspacesAndItsCreateButtonOpensTheDialog()
        {
            RepositoryInfo game = Plastic.API.CreateRepository(SERVER, "game");
            Plastic.API.CreateWorkspace("game_wk", Path.Combine(TempDir, "game_wk"), game.GetRepSpec());
            Plastic.API.CreateWorkspace("game_wk2", Path.Combine(TempDir, "game_wk2"), game.GetRepSpec());
            mOwner = Ui.ShowOwner();

            WorkspacesPanel panel = new WorkspacesPanel(
                mOwner, null, new PlasticWebRestApi(), null, PlasticFlavor.Gluon, this,
                new NotifyStatusBar(ViewType.HomeView, this));
            mOwner.Content = panel;
            panel.OnPlasticWindowActivated();
            Ui.RunJobsUntil(() => Ui.Descendants<ListBox>(panel).Any(list => list.ItemCount == 2));

            ListBox list = Ui.Descendants<ListBox>(panel).Single(list => list.ItemCount == 2);
            // The list background is a solid colour with HSL lightness above 0.5, so it is a light
            // colour.
            Assert.True(((ISolidColorBrush)list.Background).Color.ToHsl().L > 0.5);
            Window shown = null;
            Ui.WhenDialogShown(mOwner, dialog => Ui.Click(((CreateWorkspaceDialog)(shown = dialog)).CancelButton));
            Ui.Descendants<WorkspacesListContainerPanel>(panel).Single().CreateWorkspaceButton
                .RaiseEvent(new RoutedEventArgs(SplitButton.ClickEvent));
            Ui.RunJobsUntil(() => shown != null);
            Assert.IsType<CreateWorkspaceDialog>(shown);
        }

        [AvaloniaFact]
        public void CreatingAWorkspaceWithNoRepositoryToPickAsksForOne()
        {
            mOwner = Ui.ShowOwner();
            WorkspacesPanel panel = new WorkspacesPanel(
                mOwner, null, new PlasticWebRestApi(), null, PlasticFlavor.Gluon, this,
                new NotifyStatusBar(ViewType.HomeView, this));
            mOwner.Content = panel;

            string message = null;
            Ui.WhenDialogShown(mOwner, dialog =>
            {
                CreateWorkspaceDialog create = (CreateWorkspaceDialog)dialog;
                create.WorkspaceNameEntry.Text = "game_wk";
                create.WorkspacePathEntry.Text = Path.Combine(TempDir, "game_wk");
                Ui.Click(create.CreateButton);
                // With no repository to pick, Create fails and the dialog shows a message in its
                // notification label; the handler waits for that text and then closes the dialog.
                Ui.When(() => create.NotificationLabel.Text.Length > 0, () =>
                {
                    message = create.NotificationLabel.Text;
                    create.Close();
                });
            });
            Ui.Descendants<WorkspacesListContainerPanel>(panel).Single().CreateWorkspaceButton
                .RaiseEvent(new RoutedEventArgs(SplitButton.ClickEvent));
            Ui.RunJobsUntil(() => message != null);

            Assert.Contains("repository", message);
            // No workspace was made because creation failed.
            Assert.Empty(Store.Open().GetWorkspaces());
        }

        [AvaloniaFact]
        public void RefreshingTheWorkspacesShowsTheSizeOfItsFilesOnDiskLessItsPlasticFolder()
        {
            RepositoryInfo game = Plastic.API.CreateRepository(SERVER, "game");
            WorkspaceInfo wkInfo = Plastic.API.CreateWorkspace(
                "game_wk", Path.Combine(TempDir, "game_wk"), game.GetRepSpec());
            RepositoriesPanel panel = ShowPanel(2);
            ListBox list = Ui.Descendants<ListBox>(panel).Single();

            // Item 1 is the workspace, after its repository; selecting it shows the workspace
            // details panel.
            list.SelectedItem = Items(panel)[1];
            // The new workspace starts empty, so the details show "0 bytes".
            Ui.RunJobsUntil(() => SizeText(panel) == "0 bytes");
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "a.txt"), new string('a', 100));
            // The 100-byte a.txt counts and the 8-byte file inside .plastic does not, so the
            // refreshed size is "100 bytes", not 108.
            File.WriteAllText(Path.Combine(
                Directory.CreateDirectory(Path.Combine(wkInfo.ClientPath, ".plastic")).FullName, "meta"), "metadata");
            ((IWorkspacesRefreshableView)panel).RefreshAndSelect(wkInfo);

            Ui.RunJobsUntil(() => SizeText(panel) == "100 bytes");
            Assert.Equal("100 bytes", SizeText(panel));
        }

        static string SizeText(RepositoriesPanel panel)
        {
            // Returns the first TextBlock text in the workspace details that ends with " bytes",
            // or null when none is shown yet.
            return Ui.Descendants<WorkspaceDetailsPanel>(panel).SelectMany(details => Ui.Descendants<TextBlock>(details))
                .Select(block => block.Text).FirstOrDefault(text => text != null && text.EndsWith(" bytes"));
        }

        RepositoriesPanel ShowPanel(int expectedItems)
        {
            // The panel lists repositories for the accounts it loads, so an account for SERVER is
            // saved before the panel reads them.
            UserAccounts.SaveAccount(SERVER, "tester", null, SEIDWorkingMode.NameWorkingMode, null, null, null);

            mOwner = Ui.ShowOwner();
            RepositoriesPanel result = new RepositoriesPanel(
                mOwner, null, new PlasticWebRestApi(), null, null, null, null,
                PlasticFlavor.Gluon, null, this, new NotifyStatusBar(ViewType.HomeView, this));
            mOwner.Content = result;

            // Loading the accounts into the combo box starts the repository listing that the wait
            // below depends on.
            result.AccountsCombo.SetAccounts(UserAccounts.Load(), null, true);
            Ui.RunJobsUntil(() => Items(result).Count == expectedItems);
            return result;
        }

        static void FillCreateRepository(CreateRepositoryAndWorkspaceDialog dialog, string name)
        {
            // The dialog pre-fills a repository name, so the test waits for that before
            // overwriting it; it also unchecks workspace creation so that only a repository is
            // made.
            Ui.When(() => !string.IsNullOrEmpty(dialog.RepNameEntry.Text), () =>
            {
                dialog.RepNameEntry.Text = name;
                dialog.CreateWkCheckBox.IsChecked = false;
                Ui.Click(dialog.CreateButton);
            });
        }

        static List<ListBoxItemModel> Items(RepositoriesPanel panel)
        {
            // CurrentItems is null until the first load ends, and an empty list keeps Count and
            // Select usable meanwhile.
            return panel.RepositoriesWithWorkspacesPanel.RepositoriesWithWorkspacesListPanel.CurrentItems ??
                new List<ListBoxItemModel>();
        }

        static List<string> ItemNames(RepositoriesPanel panel)
        {
            // Each item is expected to be a repository or a workspace model; any other model fails
            // the cast.
            return Items(panel).Select(item => item is RepositoryListBoxItemModel rep ?
                rep.RepInfo.Name : ((WorkspaceListBoxItemModel)item).WkGuiEntry.Info.Name).ToList();
        }

        void IProgressControls.ShowProgress(string message) { }
        void IProgressControls.HideProgress() { }
        void IProgressControls.ShowError(string message) { }
        void IProgressControls.ShowNotification(string message) { }
        void IProgressControls.ShowWarning(string message) { }
        void IProgressControls.ShowSuccess(string message) { }
        void NotifyStatusBar.INotify.ShowMessage(ViewType viewType, NotifyStatusBar.Message message) { }

        /// <summary>
        /// Owner window set by ShowPanel or by the test itself; the dialog handlers watch for
        /// windows it owns.
        /// </summary>
        Window mOwner;

        const string SERVER = "localhost:8087";
    }
}
