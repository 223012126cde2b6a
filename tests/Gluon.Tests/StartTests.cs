/*
 * Drives the headless app start end to end. Each test first prepares repositories, saved accounts,
 * a users.conf file or workspaces in the fresh config folder from TempConfigDir, then launches the
 * window through Start and checks where the window lands. Start sets the unit-testing flag and
 * passes App.Start a proxy lifetime, which supplies the command-line arguments and records the
 * windows that open. RepositoryNames and SelectedNames read the home repository list and the
 * explorer selection, and they serve as the conditions the tests wait on before asserting. Every
 * test closes the windows it started.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.LogicalTree;

using Codice.CM.Common;
using Codice.LocalStore;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Home;

using PlasticAvalonia;
using PlasticAvalonia.Home.Repositories;
using PlasticAvalonia.Home.Repositories.Accounts;
using PlasticAvalonia.Home.Repositories.Accounts.CreateAccount;
using PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces;
using PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces.List;

using GluonAvalonia;
using GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer;
using GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;

using Xunit;

namespace Gluon.Tests
{
    /// <summary>
    /// Deriving from TempConfigDir gives each test a config-dir variable that points at a new empty
    /// folder; the users.conf tests write into that folder through ConfigDir.
    /// </summary>
    public class StartTests : TempConfigDir
    {
        [AvaloniaFact]
        public void TheStartOpensHomeOnTheSavedAccountWithTheStoresRepositories()
        {
            // The repository exists before Start, so the home list has something to show once it
            // finishes loading.
            Plastic.API.CreateRepository(SERVER, "game");
            // Saving an account for SERVER before Start is what makes home open on that account,
            // instead of on the sign-in form that the next test gets.
            UserAccounts.SaveAccount(SERVER, "tester", null, SEIDWorkingMode.NameWorkingMode, null, null, null);

            GluonWindow window = Start();
            // The repository list fills in after the window opens, so the asserts run only once it
            // contains the repository.
            Ui.RunJobsUntil(() => RepositoryNames(window).Contains("game"));

            Assert.True(window.IsHomePanelVisible());
            Assert.Equal("tester", window.HomePanel.RepositoriesPanel.AccountsCombo.SelectedAccount.UserName);
            // At least one child of the accounts popup must be a Button.
            Assert.Contains(window.HomePanel.RepositoriesPanel.AccountsCombo.PopupPanel.Children, item => item is Button);
            window.Close();
        }

        [AvaloniaFact]
        public void WithNoAccountHomeAsksToSignInAndListsTheRepositoriesOfTheAccountSignedIn()
        {
            // Writes a one-line users.conf holding the user and password that SignIn types below;
            // no account is saved, so Start shows the create-account container.
            File.WriteAllLines(Path.Combine(ConfigDir, "users.conf"), new[] { "alice:secret" });
            Plastic.API.CreateRepository(SERVER, "game");

            GluonWindow window = Start();
            // Single throws unless the window holds exactly one create-account container, so this
            // line also checks that the sign-in form is shown.
            SignInOnPremisesView view = Ui.Descendants<CreateAccountContainerPanel>(window)
                .Single().CreateAccountPanel.SignInOnPremisesView;
            view.ServerEntry.Text = SERVER;
            // Connecting to the server is what makes the password entry visible, so the
            // credentials are typed only after the entry shows.
            Ui.Click(view.ConnectButton);
            Ui.RunJobsUntil(() => view.PasswordEntry.IsEffectivelyVisible);
            SignIn(view, "secret");
            Ui.RunJobsUntil(() => RepositoryNames(window).Contains("game"));

            // A successful sign-in removes the create-account container from the window.
            Assert.Empty(Ui.Descendants<CreateAccountContainerPanel>(window));
            Assert.Equal("alice", window.HomePanel.RepositoriesPanel.AccountsCombo.SelectedAccount.UserName);
            window.Close();
        }

        [AvaloniaFact]
        public void TheAccountPickedOnHomeIsTheUserOfItsServerAlsoAfterARestart()
        {
            // Three accounts on the same server, so picking one on home must change which user the
            // server reports.
            foreach (string user in new[] { "alice", "bob", "carol" })
                UserAccounts.SaveAccount(SERVER, user, null, SEIDWorkingMode.NameWorkingMode, null, null, null);

            GluonWindow window = Start();
            AccountComboBoxItem bob = window.HomePanel.RepositoriesPanel.AccountsCombo.PopupPanel
                .GetLogicalDescendants().OfType<AccountComboBoxItem>().Single(item => item.UserAccount.UserName == "bob");
            // Pressing Enter on the second user's item makes the pick, and the server's current
            // user is read right after, before the restart.
            bob.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = Key.Enter });
            string pickedUser = Plastic.API.GetCurrentUser(SERVER).Name;
            // Closing and starting again checks that the pick outlives the first window, both on
            // home and on the server.
            window.Close();
            window = Start();

            Assert.Equal("bob", pickedUser);
            Assert.Equal("bob", window.HomePanel.RepositoriesPanel.AccountsCombo.SelectedAccount.UserName);
            Assert.Equal("bob", Plastic.API.GetCurrentUser(SERVER).Name);
            window.Close();
        }

        [AvaloniaFact]
        public void AnAccountWhosePasswordTheServerRefusesIsAskedToSignInAgain()
        {
            File.WriteAllLines(Path.Combine(ConfigDir, "users.conf"), new[] { "alice:secret" });
            Plastic.API.CreateRepository(SERVER, "game");
            // The saved account carries a password other than the one in users.conf, so the server
            // refuses it at start.
            UserAccounts.SaveAccount(SERVER, "alice", "old", SEIDWorkingMode.UPWorkingMode, null, null, null);

            GluonWindow window = Start();
            // Instead of repositories the start shows a sign-into-server panel, and the list stays
            // empty until a sign-in succeeds.
            Ui.RunJobsUntil(() => Ui.Descendants<SignIntoServerPanel>(window).Length > 0);
            Assert.Empty(RepositoryNames(window));

            // The handler is registered before the click because the panel's SignIn button opens a
            // CreateAccountDialog, and the handler types the accepted password into that dialog's
            // on-premises view.
            Ui.WhenDialogShown(window, dialog =>
                SignIn(((CreateAccountDialog)dialog).CreateAccountPanel.SignInOnPremisesView, "secret"));
            Ui.Click(Ui.ButtonWith(Ui.Descendants<SignIntoServerPanel>(window).Single(),
                PlasticLocalization.GetString(PlasticLocalization.Name.SignIn)));
            Ui.RunJobsUntil(() => RepositoryNames(window).Contains("game"));

            Assert.Contains("game", RepositoryNames(window));
            window.Close();
        }

        [AvaloniaFact]
        public void AFileLinkOnTheCommandLineOpensItsWorkspaceOnTheFile()
        {
            // Builds a repository with one checked-in file, docs/a.txt, inside a workspace under
            // TempDir, so the link below has a file to point at.
            RepositoryInfo game = Plastic.API.CreateRepository(SERVER, "game");
            WorkspaceInfo wkInfo = Plastic.API.CreateWorkspace(
                "game_wk", Path.Combine(TempDir, "game_wk"), game.GetRepSpec());
            Directory.CreateDirectory(Path.Combine(wkInfo.ClientPath, "docs"));
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "docs", "a.txt"), "a");
            Store.Open().Checkin(wkInfo, new[] { "docs/a.txt" }, "add a");

            // The link reaches the app as the proxy's Args; it names the repository game and the
            // path docs/a.txt that was checked in above.
            GluonWindow window = Start("plastic://localhost:8087/repos/game/file/1/docs/a.txt");
            WorkspaceExplorerView view = Ui.Descendants<WorkspaceExplorerView>(window).Single();
            // Selecting the file happens after the window opens, so the checks wait until the
            // explorer selection includes it.
            Ui.RunJobsUntil(() => SelectedNames(view).Contains("a.txt"));

            Assert.Equal("game_wk", window.WorkspaceInfo.Name);
            // Exactly one row is selected, and it is the linked file.
            Assert.Equal(new[] { "a.txt" }, SelectedNames(view));
            window.WorkspacePanel.OnGluonWindowDeactivated();
            window.Close();
        }

        [AvaloniaFact]
        public void TheLastOpenedWorkspaceWhoseFolderWasRemovedStartsOnHome()
        {
            RepositoryInfo game = Plastic.API.CreateRepository(SERVER, "game");
            WorkspaceInfo wkInfo = Plastic.API.CreateWorkspace(
                "game_wk", Path.Combine(TempDir, "game_wk"), game.GetRepSpec());
            // The workspace is recorded as last opened and its folder is then deleted, so the
            // start finds a saved path that no longer exists on disk.
            Plastic.ConfigAPI.SaveLastOpenedWorkspace(wkInfo.ClientPath);
            Directory.Delete(wkInfo.ClientPath, true);

            GluonWindow window = Start();

            // Home is shown instead of the workspace whose folder is missing.
            Assert.True(window.IsHomePanelVisible());
            window.Close();
        }

        /// <summary>
        /// Sets WindowHandler.IsUnitTesting before launching, then starts through the proxy
        /// lifetime. With params, tests can pass zero or more arguments, and passing none gives an
        /// empty array rather than null.
        /// </summary>
        static GluonWindow Start(params string[] args)
        {
            WindowHandler.IsUnitTesting = true;
            return TestLifetime.Start(args);
        }

        /// <summary>
        /// Types the fixed user name from users.conf and the given password, then clicks the
        /// sign-in button.
        /// </summary>
        static void SignIn(SignInOnPremisesView view, string password)
        {
            view.UserNameEntry.Text = "alice";
            view.PasswordEntry.Text = password;
            Ui.Click(view.SignInButton);
        }

        /// <summary>
        /// Collects the names of the repository rows in the home list. CurrentItems is null until
        /// the list loads, and the fallback to an empty list lets wait conditions and Assert.Empty
        /// run at any time; OfType drops rows of other ListBoxItemModel kinds.
        /// </summary>
        static List<string> RepositoryNames(GluonWindow window)
        {
            List<ListBoxItemModel> items = window.HomePanel.RepositoriesPanel.RepositoriesWithWorkspacesPanel
                .RepositoriesWithWorkspacesListPanel.CurrentItems ?? new List<ListBoxItemModel>();

            return items.OfType<RepositoryListBoxItemModel>().Select(item => item.RepInfo.Name).ToList();
        }

        /// <summary>
        /// Maps each selected tree row to its node name; the cast throws if a selected item is not
        /// an ExplorerTreeViewNode.
        /// </summary>
        static string[] SelectedNames(WorkspaceExplorerView view)
        {
            return view.Tree.RowSelection.SelectedItems
                .Select(node => ((ExplorerTreeViewNode)node).Node.Name).ToArray();
        }

        // Avalonia's lifetime interfaces can't be implemented in code, and a real lifetime left later tests without fonts.
        class TestLifetime : DispatchProxy
        {
            /// <summary>
            /// Builds the proxy, stores the arguments on it and starts the app with the proxy as
            /// its lifetime, returning the main window cast to GluonWindow.
            /// </summary>
            internal static GluonWindow Start(string[] args)
            {
                // DispatchProxy.Create returns an object that implements the interface and sends
                // every member call to Invoke below.
                IClassicDesktopStyleApplicationLifetime lifetime =
                    Create<IClassicDesktopStyleApplicationLifetime, TestLifetime>();
                // The cast goes through object because the compiler sees no relation between the
                // interface and TestLifetime, although the runtime object is a generated subclass
                // of TestLifetime.
                TestLifetime test = (TestLifetime)(object)lifetime;
                // The arguments must be stored before App.Start runs, because the file-link test
                // expects the start to act on them.
                test.mArgs = args;

                // A class handler on WindowOpenedEvent adds every window opened during App.Start
                // to mWindows, so the Windows property can return them. Disposing the subscription
                // when the using block ends stops windows opened later from being added.
                using (Window.WindowOpenedEvent.AddClassHandler(typeof(Window), (sender, e) => test.mWindows.Add((Window)sender)))
                {
                    GluonWindow result = (GluonWindow)App.Start(lifetime);
                    AppMenu.Dispose();
                    return result;
                }
            }

            /// <summary>
            /// Handles every interface member in one place. Property getters arrive as get_
            /// methods, so get_Args returns the stored arguments and get_Windows returns the
            /// recorded list; any other call gets null.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args)
            {
                if (method.Name == "get_Args")
                    return mArgs;

                return method.Name == "get_Windows" ? mWindows : null;
            }

            /// <summary>
            /// Set once per proxy in Start, before the app reads it.
            /// </summary>
            string[] mArgs;
            /// <summary>
            /// Filled by the WindowOpened handler while App.Start runs.
            /// </summary>
            readonly List<Window> mWindows = new List<Window>();
        }

        /// <summary>
        /// Server shared by the repositories, the accounts and the current-user checks in these
        /// tests; the command-line link in the file-link test names the same server.
        /// </summary>
        const string SERVER = "localhost:8087";
    }
}
