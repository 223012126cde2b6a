/*
 * Starts the Gluon main window on the headless platform and checks first steps: typing and
 * shortcuts in Home, the zoom keys, the Home sidebar, opening a workspace with an empty
 * guiclient.conf, and checking in without a comment. The test class is the notification target of
 * the checkin view's status bar and drops every message. Tests that leave work running end with
 * LetBackgroundWorkEnd, which keeps pumping UI jobs for a second.
 */
using System.IO;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Media;

using AppUiFramework;
using Codice.CM.Common;
using Codice.Client.Common.WebApi;
using Codice.LocalStore;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.Home;
using PlasticGui.WorkspaceWindow.PendingChanges;

using GluonAvalonia;
using GluonAvalonia.WorkspaceWindow;
using GluonAvalonia.WorkspaceWindow.Views.Checkin;
using GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer;
using PlasticAvalonia.Home;
using PlasticAvalonia.Home.Workspaces;
using PlasticAvalonia.Preferences;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges;
using PlasticAvalonia.Ui;

using Xunit;

namespace Gluon.Tests
{
    public class FirstStepsTests : TempConfigDir, NotifyStatusBar.INotify
    {
        [AvaloniaFact]
        public void KeysTypedInHomeTypeInItsSearchBoxOrActAndNeverEndTheProgram()
        {
            UserAccounts.SaveAccount("localhost:8087", "tester", null, SEIDWorkingMode.NameWorkingMode, null, null, null);
            GluonWindow window = ShowWindow();
            HomePanel home = window.OpenHome();
            TextBox search = Ui.Descendants<TextBox>(home).First(box => box.Watermark ==
                PlasticLocalization.GetString(PlasticLocalization.Name.SearchTextMessage));
            search.Focus();

            // Key.A plus the letter's offset from 'a' gives its letter key, so 'g' is Key.A + 6,
            // which is Key.G. Press also sends the letter as text input.
            foreach (char letter in "game")
                Press(window, Key.A + (letter - 'a'), RawInputModifiers.None, letter.ToString());
            // Escape must leave the typed search text in place, and Ctrl+Comma must then open the
            // preferences window as the only owned window.
            Press(window, Key.Escape, RawInputModifiers.None, null);
            Press(window, Key.OemComma, RawInputModifiers.Control, ",");
            Ui.RunJobsUntil(() => window.OwnedWindows.Count > 0);

            Assert.Equal("game", search.Text);
            Assert.IsType<PreferencesWindow>(window.OwnedWindows.Single());
            window.OwnedWindows.Single().Close();
            // The zoom reset shortcut is expected to use Control.
            Assert.Equal(KeyModifiers.Control, GetPlasticShortcut.ForZoomReset.KeyModifiers);
            LetBackgroundWorkEnd();
        }

        [AvaloniaFact]
        public void TheOptionsMenusZoomKeysZoomTheWindow()
        {
            GluonWindow window = ShowWindow();

            // One Ctrl+Plus brings the zoom level to 1.1 and Ctrl+0 resets it to 1.0; both are
            // compared to three decimal places.
            Press(window, Key.OemPlus, RawInputModifiers.Control, null);
            double zoomedIn = ZoomHandler.Instance.ZoomLevel;
            Press(window, Key.D0, RawInputModifiers.Control, null);

            Assert.Equal(1.1, zoomedIn, 3);
            Assert.Equal(1.0, ZoomHandler.Instance.ZoomLevel, 3);
        }

        [AvaloniaFact]
        public void HomesSidebarIsDrawnAndSwitchesToTheWorkspaces()
        {
            GluonWindow window = ShowWindow();
            HomePanel home = window.OpenHome();
            // The second sidebar entry is expected to switch Home to the workspaces view.
            ListBoxItem workspacesItem = Ui.Descendants<ListBoxItem>(home.Sidebar)[1];

            // Translates the item's centre into window coordinates, because the headless mouse
            // events take points in the window's space.
            Point center = workspacesItem.TranslatePoint(
                new Point(workspacesItem.Bounds.Width / 2, workspacesItem.Bounds.Height / 2), window).Value;
            window.MouseDown(center, MouseButton.Left);
            window.MouseUp(center, MouseButton.Left);

            Assert.Equal(ViewType.Workspaces, home.Sidebar.CurrentViewType);
            Assert.Single(Ui.Descendants<WorkspacesPanel>(home));
            LetBackgroundWorkEnd();
        }

        [AvaloniaFact]
        public void AWorkspaceOpensOnTheExplorerWithAnEmptyGuiClientConf()
        {
            WorkspaceInfo wkInfo = CreateWorkspace();
            // An empty guiclient.conf must not stop the workspace from opening with the explorer
            // as the selected tab.
            File.WriteAllText(Path.Combine(ConfigDir, "guiclient.conf"), string.Empty);

            GluonWindow window = OpenWorkspace(wkInfo);

            Assert.Same(window.WorkspacePanel.Tabbar.TabControl.SelectedContent,
                Ui.Descendants<WorkspaceExplorerView>(window).Single());
            window.WorkspacePanel.OnGluonWindowDeactivated();
            LetBackgroundWorkEnd();
        }

        [AvaloniaFact]
        public void ACheckinWithNoCommentTypedHasAnEmptyComment()
        {
            WorkspaceInfo wkInfo = CreateWorkspace();
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "a.txt"), "changed");
            // This configuration turns off the empty comment warning before the checkin.
            File.WriteAllText(Path.Combine(ConfigDir, "guiclient.conf"),
                "{ \"Configuration\": { \"ShowEmptyCommentWarning\": false } }");

            CheckinView view = new CheckinView(
                wkInfo, null, null, new ViewHost(), null, null, null, new GuiHelpEvents(),
                new NotifyStatusBar(ViewType.CheckinView, this), new PendingChangesViewCheckedStateManager(),
                null, null, null, null, null, null);
            new Window { Content = view }.Show();
            // Waits until the view lists the one changed file.
            Ui.RunJobsUntil(() => view.Tree.Rows != null && view.Tree.Rows.Count == 1);
            Ui.Click(view.CheckinButton);
            // The checkin has finished when the workspace moves on to changeset 2.
            Ui.RunJobsUntil(() => Store.Open().GetWorkspaceChangeset(wkInfo).ChangesetId == 2);

            Assert.Equal(string.Empty, Store.Open().GetWorkspaceChangeset(wkInfo).Comment);
            CommentsPanel comments = Ui.Descendants<CommentsPanel>(view).Single();
            // The comments panel background must be light, with an HSL lightness above one half.
            Assert.True(((ISolidColorBrush)comments.Background).Color.ToHsl().L > 0.5);
            LetBackgroundWorkEnd();
        }

        void NotifyStatusBar.INotify.ShowMessage(ViewType viewType, NotifyStatusBar.Message message)
        {
        }

        static void LetBackgroundWorkEnd()
        {
            // A wall-clock wait: jobs keep running until one second has passed.
            System.DateTime end = System.DateTime.Now.AddSeconds(1);
            Ui.RunJobsUntil(() => System.DateTime.Now > end);
        }

        /// <summary>
        /// Sends key down and key up. Text input is sent only without modifiers, so Ctrl+Comma does
        /// not type a comma.
        /// </summary>
        static void Press(Window window, Key key, RawInputModifiers modifiers, string text)
        {
            window.KeyPress(key, modifiers, PhysicalKey.None, text);
            if (text != null && modifiers == RawInputModifiers.None)
                window.KeyTextInput(text);
            window.KeyRelease(key, modifiers, PhysicalKey.None, text);
        }

        /// <summary>
        /// Builds the window with a web API client, the incoming changes calculator and nulls for
        /// the other services, then shows it.
        /// </summary>
        static GluonWindow ShowWindow()
        {
            GluonWindow result = new GluonWindow(
                new PlasticWebRestApi(), null, null, null, null, null,
                Plastic.API.GetCheckIncomingChangesCalculateIncomingChanges(), null, new GuiHelpEvents());
            result.Show();
            return result;
        }

        /// <summary>
        /// Returns once the explorer view has appeared in the window.
        /// </summary>
        static GluonWindow OpenWorkspace(WorkspaceInfo wkInfo)
        {
            GluonWindow result = ShowWindow();
            result.OpenWorkspace(wkInfo, ViewType.WorkspaceView);
            Ui.RunJobsUntil(() => Ui.Descendants<WorkspaceExplorerView>(result).Length > 0);
            return result;
        }

        /// <summary>
        /// Creates the game repository, a workspace in TempDir/game_wk and a first checkin of
        /// a.txt, so each test starts from a workspace holding one committed file.
        /// </summary>
        WorkspaceInfo CreateWorkspace()
        {
            RepositoryInfo repInfo = Plastic.API.CreateRepository("localhost:8087", "game");
            WorkspaceInfo result = Plastic.API.CreateWorkspace(
                "game_wk", Path.Combine(TempDir, "game_wk"), repInfo.GetRepSpec());
            File.WriteAllText(Path.Combine(result.ClientPath, "a.txt"), "a");
            Store.Open().Checkin(result, new[] { "a.txt" }, "first");
            return result;
        }
    }
}
