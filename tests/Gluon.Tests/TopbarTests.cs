/*
 * Exercises the topbar and the parts around it against real workspaces in the temp config folder.
 * The tests cover branch display and switching, branch creation, switching with shelving, incoming
 * changes, the switch-workspace menu, the server banner, the smart-locks notification, concurrent
 * config saves, and the zoom and theme entries of the options menu. OpenInTopbar wires a Topbar
 * and a WorkspaceTopbar to a single Fakes object, which implements every host interface and
 * records the workspace opened and the view refreshed. Click sends a left-button press and release
 * to a control through its window, which opens the popups and context menus the tests then read.
 * Dialogs raised by the code under test are answered by handlers registered before the action that
 * raises them.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;

using Codice.Client.Common.WebApi;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.LocalStore;

using PlasticGui;
using PlasticGui.Gluon;
using PlasticGui.Help;
using PlasticGui.SwitchAndShelve;
using PlasticGui.WorkspaceWindow.Topbar;

using AppUiFramework.Controls.Notifications;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer;

using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Banner;
using PlasticAvalonia.WorkspaceWindow.BranchesList;
using PlasticAvalonia.WorkspaceWindow.Topbar;
using PlasticAvalonia.WorkspaceWindow.Views.Items;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches.Dialogs;

using GluonAvalonia;
using GluonAvalonia.WorkspaceWindow.Topbar;

using Xunit;

namespace Gluon.Tests
{
    public class TopbarTests : TempConfigDir
    {
        [AvaloniaFact]
        public void TopbarShowsTheWorkspaceBranchAndSwitchesToTheBranchPickedInItsList()
        {
            // A second branch, task under /main, gives the branch list two entries to pick from.
            WorkspaceInfo wkInfo = CreateWorkspace("game", "game_wk");
            Store.Open().CreateBranch(Plastic.API.GetRepositorySpec(wkInfo), "/main", "task", "task work");
            Fakes fakes = new Fakes();
            WorkspaceTopbar wkTopbar = OpenInTopbar(wkInfo, fakes);

            // The button text is branch@repository@server, and only the prefix is checked because
            // the server part is the shared server name.
            Assert.StartsWith("/main@game@", wkTopbar.WorkingObjectInfoButton.ObjectTextBlock.Text);

            // Clicking the branch button opens the popup whose list is read next.
            Click(wkTopbar.WorkingObjectInfoButton);
            ListBox branches = wkTopbar.WorkingObjectInfoButton.BranchesListPopupPanel.BranchesListBox;
            Assert.Equal(
                new string[] { "/main", "/main/task" },
                branches.ItemsSource.OfType<BranchInfo>().Select(branch => branch.Name));

            // Setting SelectedItem on the list is enough to switch the workspace, with no dialog
            // to answer; the topbar then asks for a refresh of the workspace explorer view, which
            // Fakes records.
            branches.SelectedItem = branches.ItemsSource.OfType<BranchInfo>().Last();

            Assert.Equal("/main/task", Store.Open().GetWorkingBranch(wkInfo).Name);
            Assert.StartsWith("/main/task@game@", wkTopbar.WorkingObjectInfoButton.ObjectTextBlock.Text);
            Assert.Equal(ViewType.WorkspaceExplorerView, fakes.RefreshedView);
        }

        [AvaloniaFact]
        public void ABranchCreatedFromTheEmptyListNeedsANameAndSwitchesOnlyThisWorkspace()
        {
            // Two workspaces on one repository, so the test can check that creating a branch moves
            // only the workspace shown in the topbar.
            WorkspaceInfo wkInfo = CreateWorkspace("game", "game_wk");
            WorkspaceInfo otherWkInfo = Plastic.API.CreateWorkspace(
                "game_wk2", Path.Combine(TempDir, "game_wk2"), Plastic.API.GetRepositorySpec(wkInfo));
            WorkspaceTopbar wkTopbar = OpenInTopbar(wkInfo, new Fakes());
            string proposedName = null;
            string emptyNameError = null;
            // Registered before the create button is clicked. It saves the name the dialog
            // proposes, empties the name and presses OK to capture the validation message, then
            // restores the name and presses OK again to create the branch.
            Ui.WhenDialogShown((Window)TopLevel.GetTopLevel(wkTopbar), shown =>
            {
                CreateBranchDialog dialog = (CreateBranchDialog)shown;
                TextBox name = ((CreateBranchManualModePanel)dialog.SelectedTabItemContent).BranchNameEntry;
                proposedName = name.Text;
                name.Text = string.Empty;
                Ui.Click(dialog.OkButton);
                emptyNameError = dialog.NotificationLabel.Text;
                name.Text = proposedName;
                Ui.Click(dialog.OkButton);
            });

            Click(wkTopbar.WorkingObjectInfoButton);
            BranchesListPopupPanel popup = wkTopbar.WorkingObjectInfoButton.BranchesListPopupPanel;
            // The filter text becomes the name the dialog proposes, as the proposedName assert
            // shows.
            popup.FilterTextBox.Text = "task1";
            Ui.Click(Ui.ButtonWith(popup, PlasticLocalization.GetString(PlasticLocalization.Name.CreateBranchButton)));
            // Creating the branch and switching to it finish after the click, so the test waits on
            // the working branch.
            Ui.RunJobsUntil(() => Store.Open().GetWorkingBranch(wkInfo).Name == "/main/task1");

            Assert.Equal("task1", proposedName);
            Assert.Equal("The branch name cannot be empty.", emptyNameError);
            Assert.Equal("/main/task1", Store.Open().GetWorkingBranch(wkInfo).Name);
            Assert.Equal("/main", Store.Open().GetWorkingBranch(otherWkInfo).Name);
        }

        [AvaloniaFact]
        public void SwitchingWithPendingChangesShelvesThemAndSwitchingBackBringsThemBack()
        {
            WorkspaceInfo wkInfo = CreateWorkspace("game", "game_wk");
            // The checked-in a.txt is then edited and a private file is added, so the workspace
            // has pending changes when the task branch is picked.
            string file = Path.Combine(wkInfo.ClientPath, "a.txt");
            File.WriteAllText(file, "first");
            Store.Open().Checkin(wkInfo, new string[] { "a.txt" }, "first");
            Store.Open().CreateBranch(Plastic.API.GetRepositorySpec(wkInfo), "/main", "task", "task work");
            File.WriteAllText(file, "mine");
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "private.txt"), "private");
            SwitchAndShelveSetting.Save(true);
            WorkspaceTopbar wkTopbar = OpenInTopbar(wkInfo, new Fakes());
            Window window = (Window)TopLevel.GetTopLevel(wkTopbar);
            // GuiMessage is bound to the topbar's window, so the question raised by the switch has
            // the window that the handler below watches as its owner.
            GuiMessage.Initialize(new PlasticGuiMessage(window));
            // The handler answers the pending-changes question with the shelve-and-switch option.
            Ui.WhenDialogShown(window, dialog => Ui.Click(Ui.ButtonWith(
                dialog, PlasticLocalization.GetString(PlasticLocalization.Name.ShelveAndSwitchRadioOption))));

            SelectBranch(wkTopbar, "/main/task");

            // After the switch a.txt is back to its checked-in text, the private file is
            // untouched, and exactly one shelve holds the edit.
            Assert.Equal("first", File.ReadAllText(file));
            Assert.True(File.Exists(Path.Combine(wkInfo.ClientPath, "private.txt")));
            Assert.Single(Store.Open().GetShelves(Plastic.API.GetRepositorySpec(wkInfo)));

            // Selecting /main again restores the edited text, and the shelve is gone.
            SelectBranch(wkTopbar, "/main");

            Assert.Equal("mine", File.ReadAllText(file));
            Assert.Empty(Store.Open().GetShelves(Plastic.API.GetRepositorySpec(wkInfo)));
        }

        [AvaloniaFact]
        public void RecentWorkspacesSavedWhileOtherThreadsSaveTheLastOpenedOneAndTheExplorerSelectionAreKept()
        {
            WorkspaceInfo wkInfo = CreateWorkspace("docs", "docs_wk");
            // The recent list holds the one workspace. This thread runs Save 200 times while two
            // tasks each write the last opened workspace and the explorer selection 200 times.
            RecentWorkspacesList recent = new RecentWorkspacesList(5, new List<WorkspaceInfo> { wkInfo });
            recent.Add(wkInfo);

            Task lastOpened = Task.Run(() =>
            {
                for (int i = 0; i < 200; i++)
                    Plastic.ConfigAPI.SaveLastOpenedWorkspace(wkInfo.ClientPath);
            });
            Task selected = Task.Run(() =>
            {
                for (int i = 0; i < 200; i++)
                    WorkspaceExplorerSettings.SaveSelectedPaths(
                        PlasticGuiConfig.GetConfigFile(), wkInfo.Id, new[] { "a" });
            });
            for (int i = 0; i < 200; i++)
                recent.Save();
            // Both tasks are awaited before the checks, so every write has finished.
            lastOpened.Wait();
            selected.Wait();

            // A newly built recent list must still contain the workspace, and the other two saved
            // values must be intact, so no writer dropped another's data.
            Assert.Equal(new[] { wkInfo }, new RecentWorkspacesList(5, new List<WorkspaceInfo> { wkInfo }).AsList());
            Assert.Equal(wkInfo.ClientPath, Plastic.ConfigAPI.GetLastOpenedWorkspace());
            Assert.Equal(new[] { "a" },
                WorkspaceExplorerSettings.GetSelectedPaths(PlasticGuiConfig.GetConfigFile(), wkInfo.Id));
        }

        [AvaloniaFact]
        public void IncomingChangesShowOnlyWhenTheBranchHeadIsNewerThanTheWorkspace()
        {
            WorkspaceInfo wkInfo = CreateWorkspace("art", "art_wk");
            WorkspaceInfo otherWkInfo = Plastic.API.CreateWorkspace(
                "art_wk2", Path.Combine(TempDir, "art_wk2"), Plastic.API.GetRepositorySpec(wkInfo));
            WorkspaceTopbar wkTopbar = OpenInTopbar(wkInfo, new Fakes());

            // The new workspace sits at the branch head, so the incoming-changes panel does not
            // mention /main.
            Assert.DoesNotContain("/main", IncomingChangesText(wkTopbar));

            // A checkin from the second workspace moves the head of /main past the first
            // workspace, and calling SetWorkspace again makes the panel show /main.
            File.WriteAllText(Path.Combine(otherWkInfo.ClientPath, "a.txt"), "a");
            Store.Open().Checkin(otherWkInfo, new string[] { "a.txt" }, "add a");
            wkTopbar.SetWorkspace(wkInfo);

            Assert.Contains("/main", IncomingChangesText(wkTopbar));
        }

        [AvaloniaFact]
        public void SwitchWorkspaceMenuListsTheOpenedWorkspacesAndOpensThePickedOne()
        {
            WorkspaceInfo wkInfo = CreateWorkspace("docs", "docs_wk");
            WorkspaceInfo otherWkInfo = Plastic.API.CreateWorkspace(
                "docs_wk2", Path.Combine(TempDir, "docs_wk2"), Plastic.API.GetRepositorySpec(wkInfo));
            Fakes fakes = new Fakes();
            // The second workspace is opened first, and the test waits until its entry is in the
            // menu before switching the topbar to the first.
            WorkspaceTopbar wkTopbar = OpenInTopbar(otherWkInfo, fakes);
            Ui.RunJobsUntil(() => MenuWorkspaces(wkTopbar.SwitchWorkspaceButton).Contains(otherWkInfo));

            wkTopbar.SetWorkspace(wkInfo);
            Ui.RunJobsUntil(() => MenuWorkspaces(wkTopbar.SwitchWorkspaceButton).Contains(wkInfo));
            // The most recently set workspace comes first: setting docs_wk after docs_wk2 puts
            // docs_wk on top.
            Assert.Equal(new WorkspaceInfo[] { wkInfo, otherWkInfo }, MenuWorkspaces(wkTopbar.SwitchWorkspaceButton));

            MenuItem otherItem = wkTopbar.SwitchWorkspaceButton.ContextMenu.Items
                .OfType<MenuItem>().First(item => otherWkInfo.Equals(item.Tag));
            // Raising Click on the menu item asks the IOpenWorkspace host to open that workspace,
            // which Fakes records.
            otherItem.RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(MenuItem.ClickEvent));
            Ui.RunJobsUntil(() => fakes.OpenedWorkspace != null);

            Assert.Equal(otherWkInfo, fakes.OpenedWorkspace);
        }

        [AvaloniaFact]
        public void BannerShowsTheServerBannerOnlyWhenItHasOne()
        {
            WorkspaceInfo wkInfo = CreateWorkspace("web", "web_wk");
            Banner banner = new Banner();

            // With no banner file present, the banner stays hidden.
            banner.ShowForWorkspace(wkInfo);
            Assert.False(banner.IsVisible);

            // Writes the banner HTML into the store folder under the temp config; the next
            // ShowForWorkspace makes the banner visible and exposes its text.
            File.WriteAllText(Path.Combine(ConfigDir, "store", "banner.html"), "<b>Maintenance</b> on Friday");
            banner.ShowForWorkspace(wkInfo);

            Assert.True(banner.IsVisible);
            Assert.Contains("Maintenance", banner.HtmlText);
        }

        [AvaloniaFact]
        public void SmartLocksNotificationShowsUntilTheUserClosesIt()
        {
            WorkspaceInfo wkInfo = CreateWorkspace("locks", "locks_wk");
            Panel content = new Panel();
            // The notification's host panel sits inside a shown window.
            new Window { Content = content }.Show();

            NewSmartLocksNotification.Build(content, wkInfo);
            // The only child must be a NotificationControl, and clicking its button whose content
            // is that escaped character removes it.
            Ui.Click(Ui.ButtonWith(Assert.IsType<NotificationControl>(Assert.Single(content.Children)), "\u2715"));
            Assert.Empty(content.Children);

            // Building again for the same workspace adds nothing, so the close is remembered.
            NewSmartLocksNotification.Build(content, wkInfo);
            Assert.Empty(content.Children);
        }

        /// <summary>
        /// Creates a repository on the shared server and a workspace for it under TempDir.
        /// </summary>
        WorkspaceInfo CreateWorkspace(string repName, string wkName)
        {
            RepositoryInfo repInfo = Plastic.API.CreateRepository("localhost:8087", repName);
            return Plastic.API.CreateWorkspace(wkName, Path.Combine(TempDir, wkName), repInfo.GetRepSpec());
        }

        /// <summary>
        /// Wires a Topbar and a WorkspaceTopbar to the same Fakes for all host interfaces, then
        /// shows them in a 1000 by 300 window so that TopLevel.GetTopLevel finds a Window for
        /// clicks and dialog handlers. Only after that are both pointed at the workspace and the
        /// info bar filled.
        /// </summary>
        static WorkspaceTopbar OpenInTopbar(WorkspaceInfo wkInfo, Fakes fakes)
        {
            Topbar topbar = new Topbar(PlasticFlavor.Gluon, fakes, fakes);
            WorkspaceTopbar result = new WorkspaceTopbar(fakes, fakes, fakes, fakes, fakes);
            topbar.SetWorkspaceTopbar(result);

            Window window = new Window { Content = topbar, Width = 1000, Height = 300 };
            window.Show();

            result.SetWorkspace(wkInfo);
            topbar.SetWorkspace(wkInfo);
            topbar.ShowForWorkspaceView();
            UpdateWorkspaceInfoBar.UpdateWorkspaceInfo(wkInfo, result, result);
            return result;
        }

        /// <summary>
        /// Opens the branch popup and selects the branch by name; First throws if that branch is
        /// not listed.
        /// </summary>
        static void SelectBranch(WorkspaceTopbar wkTopbar, string branchName)
        {
            Click(wkTopbar.WorkingObjectInfoButton);
            ListBox branches = wkTopbar.WorkingObjectInfoButton.BranchesListPopupPanel.BranchesListBox;
            branches.SelectedItem = branches.ItemsSource.OfType<BranchInfo>().First(branch => branch.Name == branchName);
        }

        /// <summary>
        /// Joins the texts of every TextBlock in the incoming-changes panel with spaces, so a
        /// branch name can be searched for in one string.
        /// </summary>
        static string IncomingChangesText(WorkspaceTopbar wkTopbar)
        {
            return string.Join(" ", Ui.Descendants<TextBlock>(wkTopbar.IncomingChangesNotificationPanel)
                .Select(textBlock => textBlock.Text));
        }

        [AvaloniaFact]
        public void TheOptionsMenuZoomScalesTheWindowContentAndShowsTheRoundedLevel()
        {
            GluonWindow window = ShowGluonWindow();
            // The Zoom item's ItemsSource is a List of MenuItem, which this cast requires.
            List<MenuItem> zoomItems = (List<MenuItem>)OptionsItem(window, PlasticLocalization.Name.Zoom).ItemsSource;

            // Runs the second zoom item; the transform and the label are read before the first
            // item runs, so the asserts check the state the second item left.
            zoomItems[1].Command.Execute(null);
            ScaleTransform scale = (ScaleTransform)Ui.Descendants<LayoutTransformControl>(window)[0].LayoutTransform;
            // Last takes the final TextBlock whose text starts with the label prefix, and the
            // null-conditional skips TextBlocks that have no text.
            string label = Ui.Descendants<TextBlock>(window).Select(text => text.Text)
                .Last(text => text?.StartsWith("Zoom level") == true);
            zoomItems[0].Command.Execute(null);

            // A scale of 1.1 appears as the level 110; precision 3 compares the scale to three
            // decimal places.
            Assert.Equal(1.1, scale.ScaleX, 3);
            Assert.EndsWith(": 110", label);
        }

        [AvaloniaFact]
        public void TheOptionsMenuDarkThemeDarkensTheThemeBrushes()
        {
            GluonWindow window = ShowGluonWindow();
            MenuItem darkTheme = OptionsItem(window, PlasticLocalization.Name.DarkTheme);

            // The first click must darken the background's red channel below 0x40, and the second
            // click must bring it above 0xC0 again.
            darkTheme.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
            Color dark = ((ISolidColorBrush)window.Background).Color;
            darkTheme.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));

            Assert.True(dark.R < 0x40, dark.ToString());
            Assert.True(((ISolidColorBrush)window.Background).Color.R > 0xC0);
        }

        /// <summary>
        /// Builds a GluonWindow with a REST API client, the incoming-changes calculator and help
        /// events, leaving its other dependencies null, and shows it.
        /// </summary>
        static GluonWindow ShowGluonWindow()
        {
            GluonWindow result = new GluonWindow(
                new PlasticWebRestApi(), null, null, null, null, null,
                Plastic.API.GetCheckIncomingChangesCalculateIncomingChanges(), null, new GuiHelpEvents());
            result.Show();
            return result;
        }

        /// <summary>
        /// Finds the options item whose header is the localized text for name; Single throws if no
        /// item or several items match.
        /// </summary>
        static MenuItem OptionsItem(GluonWindow window, PlasticLocalization.Name name)
        {
            return ((List<Control>)window.Topbar.OptionsContextMenuButton.Menu.ItemsSource).OfType<MenuItem>()
                .Single(item => (item.Header as string) == PlasticLocalization.GetString(name));
        }

        /// <summary>
        /// Clicks the button to open its context menu and returns the WorkspaceInfo tags of the
        /// menu's items; while the button has no context menu, the result is an empty array.
        /// </summary>
        static WorkspaceInfo[] MenuWorkspaces(Control button)
        {
            Click(button);
            return button.ContextMenu?.Items.OfType<MenuItem>().Select(item => item.Tag).OfType<WorkspaceInfo>()
                .ToArray() ?? new WorkspaceInfo[0];
        }

        /// <summary>
        /// Lays out the window first so that Bounds and TranslatePoint reflect the arranged
        /// control, then presses and releases the left button at the horizontal center, 10 pixels
        /// below the control's top. For a control 120 wide placed at (300, 40) in the window, the
        /// press lands at (360, 50). Value throws if the control and the window share no visual
        /// root.
        /// </summary>
        static void Click(Control control)
        {
            Window window = (Window)TopLevel.GetTopLevel(control);
            window.UpdateLayout();
            Point center = control.TranslatePoint(new Point(control.Bounds.Width / 2, 10), window).Value;

            window.MouseDown(center, MouseButton.Left);
            window.MouseUp(center, MouseButton.Left);
            Ui.Descendants<Control>(control);
        }

        /// <summary>
        /// One object implements every host interface the topbars need. Every member is a no-op
        /// except OpenWorkspace and IRefreshView.RefreshView, which record their argument, and the
        /// home-panel and operation-in-progress queries, which answer false.
        /// </summary>
        class Fakes :
            OptionsContextMenuButton.IWindowHandler,
            Topbar.IHomeContainer,
            IOpenWorkspace,
            IWorkspaceWindow,
            IRefreshView,
            IProgressOperationHandler,
            IGluonViewSwitcher
        {
            internal WorkspaceInfo OpenedWorkspace;
            internal ViewType RefreshedView;

            void OptionsContextMenuButton.IWindowHandler.LaunchPreferencesWindow() { }
            void OptionsContextMenuButton.IWindowHandler.LaunchAboutWindow() { }
            void OptionsContextMenuButton.IWindowHandler.LaunchNewVersionWindow() { }
            void OptionsContextMenuButton.IWindowHandler.CloseApplication() { }
            void Topbar.IHomeContainer.ShowHomePanel() { }
            void Topbar.IHomeContainer.HideHomePanel() { }
            bool Topbar.IHomeContainer.IsHomePanelVisible() { return false; }
            void IOpenWorkspace.OpenWorkspace(WorkspaceInfo wkInfo) { OpenedWorkspace = wkInfo; }
            void IOpenWorkspace.ShowWorkspacesView() { }
            void IOpenWorkspace.ShowRepositoriesView() { }
            void IWorkspaceWindow.UpdateTitle() { }
            void IWorkspaceWindow.RefreshView(ViewType viewType) { }
            void IWorkspaceWindow.FocusWorkspaceExplorerPath(string itemPath, string changeset) { }
            void IRefreshView.RefreshView(ViewType viewType) { RefreshedView = viewType; }
            bool IProgressOperationHandler.CheckOperationInProgress() { return false; }
            void IGluonViewSwitcher.ShowIncomingChangesView() { }
        }
    }
}
