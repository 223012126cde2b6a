/*
 * Drives the Gluon workspace tabs (incoming changes, checkin and changesets) in a headless
 * Avalonia window against a local store, and checks both what the views list and what their
 * actions change on disk or in the repository. Each test first calls CreateWorkspace, which makes
 * the repository, the workspace and a first checkin and stores the repository spec that later
 * branch and workspace calls need. The test then builds a view, either on its own or through a
 * full GluonWindow, pumps UI jobs until the view has loaded the expected rows, and clicks, types
 * or raises events on it. Every test ends with LetBackgroundWorkEnd so work the view started can
 * finish. The class passes itself as the status bar notifier and the incoming changes updater, and
 * ignores what they receive.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia;
using Avalonia.Controls;

using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;

using AppUiFramework.Controls;
using Codice.CM.Common;
using Codice.Client.BaseCommands.LayoutFilters;
using Codice.Client.Common.WebApi;
using Codice.LocalStore;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.Filters;
using PlasticGui.WorkspaceWindow.Home;
using PlasticGui.Gluon.WorkspaceWindow.CheckIncomingChanges;
using PlasticGui.Gluon.WorkspaceWindow.Views.IncomingChanges;

using GluonAvalonia;
using GluonAvalonia.WorkspaceWindow;
using GluonAvalonia.WorkspaceWindow.Views.Changesets;
using GluonAvalonia.WorkspaceWindow.Views.Checkin;
using GluonAvalonia.WorkspaceWindow.Views.IncomingChanges;
using PlasticGui.WorkspaceWindow.PendingChanges;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.Filters.Date;
using PlasticAvalonia.WorkspaceWindow.Views.Filters.List;
using PlasticAvalonia.WorkspaceWindow.Views.Update;

using Xunit;

namespace Gluon.Tests
{
    /// <summary>
    /// Implements the status bar notifier and the incoming changes updater with empty bodies so
    /// that `this` can be handed to the views as both.
    /// </summary>
    public class GluonTabViewsTests : TempConfigDir, NotifyStatusBar.INotify, IUpdateIncomingChanges
    {
        [AvaloniaFact]
        public void TheIncomingChangesViewListsAChangeFromAnotherWorkspaceAndUpdatingBringsIt()
        {
            // Only this workspace holds a.txt; the second workspace below shares the repository
            // through mRepSpec and checks in new.txt, so that file is an incoming change for this
            // one.
            WorkspaceInfo mine = CreateWorkspace("a.txt");
            WorkspaceInfo other = Store.Open().CreateWorkspace("other", Path.Combine(TempDir, "other"), mRepSpec);
            File.WriteAllText(Path.Combine(other.ClientPath, "new.txt"), "from the other workspace");
            Store.Open().Checkin(other, new[] { "new.txt" }, "second");

            // The three IncomingChangesViewLogic objects supply the Gluon ways to apply local
            // changes, handle out-of-date items and find the working branch; the other arguments
            // are left null.
            IncomingChangesView view = new IncomingChangesView(
                mine, Ui.ShowOwner(), new ViewHost(), null, null, this, null, null,
                new IncomingChangesViewLogic.ApplyGluonWorkspaceLocalChanges(),
                new IncomingChangesViewLogic.OutOfDateItemsOperations(),
                new IncomingChangesViewLogic.GetWorkingBranch(),
                null, null, new NotifyStatusBar(ViewType.IncomingChangesView, this));
            new Window { Content = view }.Show();
            // The loaded list shows item paths from the workspace root with a leading slash, so
            // the new file appears as "/new.txt".
            Ui.RunJobsUntil(() => Ui.Descendants<TextBlock>(view).Any(text => text.Text == "/new.txt"));

            // The first CheckBox in the view is taken as the one that checks every row; it is set
            // and then clicked before Update is pressed.
            CheckBox checkAll = Ui.Descendants<CheckBox>(view).First();
            checkAll.IsChecked = true;
            Ui.Click(checkAll);
            Ui.Click(Ui.ButtonWith(view, PlasticLocalization.GetString(PlasticLocalization.Name.UpdateButton)));
            // Update runs as background work, so the test pumps jobs until the file is on disk
            // instead of checking straight after the click.
            Ui.RunJobsUntil(() => File.Exists(Path.Combine(mine.ClientPath, "new.txt")));

            Assert.Equal("from the other workspace", File.ReadAllText(Path.Combine(mine.ClientPath, "new.txt")));
            // After the update the workspace is expected to sit on the head changeset of its
            // working branch.
            Assert.Equal(Store.Open().GetWorkingBranch(mine).Changeset, Store.Open().GetWorkspaceChangeset(mine).ChangesetId);
            LetBackgroundWorkEnd();
        }

        [AvaloniaFact]
        public void TheCheckinViewListsAChangedFileAndCheckingInMakesAChangeset()
        {
            WorkspaceInfo wkInfo = CreateWorkspace("a.txt");
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "a.txt"), "changed");

            CheckinView view = new CheckinView(
                wkInfo, null, null, new ViewHost(), null, null, null, new GuiHelpEvents(),
                new NotifyStatusBar(ViewType.CheckinView, this), new PendingChangesViewCheckedStateManager(),
                null, null, null, null, null, null);
            new Window { Content = view }.Show();
            // Rows stays null until the first load ends; exactly one row is expected, for the
            // edited a.txt.
            Ui.RunJobsUntil(() => view.Tree.Rows != null && view.Tree.Rows.Count == 1);

            view.CommentsText.Text = "change a";
            Ui.Click(view.CheckinButton);
            // Waits until the workspace's current changeset carries the typed comment, which shows
            // that the checkin made a new changeset and switched the workspace to it.
            Ui.RunJobsUntil(() => LastComment(wkInfo) == "change a");

            Assert.Equal("change a", LastComment(wkInfo));
            LetBackgroundWorkEnd();
        }

        [AvaloniaFact]
        public void TheChangesetsViewListsTheChangesetsWithTheirNumbers()
        {
            WorkspaceInfo wkInfo = CreateWorkspace("a.txt");
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "a.txt"), "changed");
            ChangesetInfo second = Store.Open().Checkin(wkInfo, new[] { "a.txt" }, "second");

            ChangesetsView view = new ChangesetsView(
                wkInfo, null, new ViewHost(), null, null, new GuiHelpEvents(),
                new NotifyStatusBar(ViewType.ChangesetsView, this), null, null, null);
            new Window { Content = view }.Show();
            // At least two rows are expected: the "first" changeset from CreateWorkspace and the
            // "second" one checked in just above.
            Ui.RunJobsUntil(() => view.Table.Rows.Count >= 2);

            Assert.Contains("second", Ui.Descendants<TextBlock>(view.Table).Select(text => text.Text));
            Assert.Contains(second.ChangesetId.ToString(), Ui.Descendants<TextBlock>(view.Table).Select(text => text.Text));
            LetBackgroundWorkEnd();
        }

        [AvaloniaFact]
        public void PickingAUserInTheChangesetsViewShowsOnlyThatUsersChangesets()
        {
            WorkspaceInfo wkInfo = CreateWorkspace("a.txt");
            // With the account bob saved for the server, the checkin below is expected to be
            // listed under bob, so filtering by bob keeps one of the three rows.
            UserAccounts.SaveAccount("localhost:8087", "bob", null, SEIDWorkingMode.NameWorkingMode, null, null, null);
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "a.txt"), "changed");
            Store.Open().Checkin(wkInfo, new[] { "a.txt" }, "by bob");

            ChangesetsView view = new ChangesetsView(
                wkInfo, null, new ViewHost(), null, null, new GuiHelpEvents(),
                new NotifyStatusBar(ViewType.ChangesetsView, this), null, null, null);
            new Window { Content = view }.Show();
            // Three rows: the two the test sees before the bob checkin, plus "by bob".
            Ui.RunJobsUntil(() => view.Table.Rows.Count == 3);
            ListFilterButtonPanel<UserFilterModel, UserFilter> userFilter = view.FiltersPanel.UserFilterButtonPanel;
            userFilter.FilterFlyout.ShowAt(userFilter.FilterButton);
            // OnlyAllButton on bob's entry in the user filter popup keeps only bob's changesets,
            // and the table is expected to update at once.
            Ui.Click(Ui.Descendants<FilterListItem<UserFilterModel>>(userFilter.FilterPopup)
                .Single(item => ((UserFilterModel)item.DataContext).DisplayName == "bob").OnlyAllButton);

            Assert.Single(view.Table.Rows);
            Assert.Contains("by bob", Ui.Descendants<TextBlock>(view.Table).Select(text => text.Text));
            LetBackgroundWorkEnd();
        }

        [AvaloniaFact]
        public void PickingABranchInTheChangesetsViewShowsOnlyThatBranchsChangesets()
        {
            WorkspaceInfo wkInfo = CreateWorkspace("a.txt");
            // The task branch is made under /main and the workspace moves onto it, so only the "on
            // task" changeset belongs to /main/task.
            Store.Open().CreateBranch(mRepSpec, "/main", "task", "");
            Store.Open().SwitchToBranch(wkInfo, "/main/task");
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "a.txt"), "changed");
            Store.Open().Checkin(wkInfo, new[] { "a.txt" }, "on task");

            ChangesetsView view = new ChangesetsView(
                wkInfo, null, new ViewHost(), null, null, new GuiHelpEvents(),
                new NotifyStatusBar(ViewType.ChangesetsView, this), null, null, null);
            new Window { Content = view }.Show();
            Ui.RunJobsUntil(() => view.Table.Rows.Count == 3);
            ListFilterButtonPanel<BranchFilterModel, BranchFilter> branchFilter = view.FiltersPanel.BranchFilterButtonPanel;
            branchFilter.FilterFlyout.ShowAt(branchFilter.FilterButton);
            Ui.Click(Ui.Descendants<FilterListItem<BranchFilterModel>>(branchFilter.FilterPopup)
                .Single(item => ((BranchFilterModel)item.DataContext).FullName == "/main/task").OnlyAllButton);

            Assert.Single(view.Table.Rows);
            Assert.Contains("on task", Ui.Descendants<TextBlock>(view.Table).Select(text => text.Text));
            LetBackgroundWorkEnd();
        }

        [AvaloniaFact]
        public void ClearingTheChangesetsDateFilterListsAllTheChangesetsAgain()
        {
            WorkspaceInfo wkInfo = CreateWorkspace("a.txt");
            ChangesetsView view = new ChangesetsView(
                wkInfo, null, new ViewHost(), null, null, new GuiHelpEvents(),
                new NotifyStatusBar(ViewType.ChangesetsView, this), null, null, null);
            new Window { Content = view }.Show();
            // A new workspace gives two rows, and both changesets are made today.
            Ui.RunJobsUntil(() => view.Table.Rows.Count == 2);
            DateFilterButtonPanel dateFilter = view.FiltersPanel.DateFilterButtonPanel;
            dateFilter.FilterFlyout.ShowAt(dateFilter.FilterButton);
            RadioButton dateRange = Ui.Descendants<RadioButton>(dateFilter.FilterPopup).Single(radio => (string)radio.Content ==
                PlasticLocalization.GetString(PlasticLocalization.Name.DateFilterDateRange));
            dateRange.IsChecked = true;
            Ui.Click(dateRange);
            // The range runs from 10 to 5 days ago, so it holds none of today's changesets and the
            // table empties.
            Ui.Descendants<Calendar>(dateFilter.FilterPopup).First().SelectedDate = System.DateTime.Today.AddDays(-10);
            Ui.Descendants<Calendar>(dateFilter.FilterPopup).Last().SelectedDate = System.DateTime.Today.AddDays(-5);
            Ui.Click(dateFilter.FilterPopup.ApplyButton);
            Ui.RunJobsUntil(() => view.Table.Rows.Count == 0);
            Assert.Empty(view.Table.Rows);

            // Raising ClearFilterClickEvent on the filter button removes the date filter without
            // opening the popup again, and both rows come back.
            dateFilter.FilterButton.RaiseEvent(new RoutedEventArgs(FilterButton.ClearFilterClickEvent));
            Ui.RunJobsUntil(() => view.Table.Rows.Count == 2);

            Assert.Equal(2, view.Table.Rows.Count);
            LetBackgroundWorkEnd();
        }

        [AvaloniaFact]
        public void CtrlDOnTheChangesetsListDiffsTheSelectedChangeset()
        {
            WorkspaceInfo wkInfo = CreateWorkspace("a.txt");
            GluonWindow window = new GluonWindow(
                new PlasticWebRestApi(), null, null, null, null, null,
                Plastic.API.GetCheckIncomingChangesCalculateIncomingChanges(), null, new GuiHelpEvents());
            window.Show();
            window.OpenWorkspace(wkInfo, ViewType.ChangesetsView);
            Ui.RunJobsUntil(() => Ui.Descendants<ChangesetsView>(window).Length > 0);
            ChangesetsView view = Ui.Descendants<ChangesetsView>(window).Single();
            Ui.RunJobsUntil(() => view.Table.Rows.Count == 2);
            List<DiffWindow> opened = new List<DiffWindow>();
            // A class handler sees every DiffWindow that opens, so the window opened by the
            // shortcut lands in opened.
            Window.WindowOpenedEvent.AddClassHandler<DiffWindow>((diffWindow, args) => opened.Add(diffWindow));

            Control row = view.Table.TryGetRow(1);
            // MouseDown and MouseUp on the window take window coordinates, so a point 20 pixels
            // into the row at half its height is translated from row space to window space.
            Point center = row.TranslatePoint(new Point(20, row.Bounds.Height / 2), window).Value;
            window.MouseDown(center, MouseButton.Right);
            window.MouseUp(center, MouseButton.Right);
            Ui.RunJobsUntil(() => view.Menu.IsOpen);
            // Ctrl+D is sent while the context menu is open; the test expects it to open the diff
            // and also close the menu.
            window.KeyPress(Key.D, RawInputModifiers.Control, PhysicalKey.D, "d");
            Ui.RunJobsUntil(() => opened.Count > 0);

            // The window title names changeset 1, the changeset of the row that was right-clicked.
            Assert.Equal("changeset 1 changes", opened.Single().Title);
            Assert.False(view.Menu.IsOpen);
            opened.Single().Close();
            window.WorkspacePanel.OnGluonWindowDeactivated();
            LetBackgroundWorkEnd();
        }

        [AvaloniaFact]
        public void TheChangesetsMenuIsClosedWhenItsSwitchAsksToEnableSwitchAndShelve()
        {
            WorkspaceInfo wkInfo = CreateWorkspace("a.txt");
            // The edit to a.txt leaves a pending change, which is what makes switching ask about
            // enabling switch and shelve.
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "a.txt"), "changed");
            GluonWindow window = new GluonWindow(
                new PlasticWebRestApi(), null, null, null, null, null,
                Plastic.API.GetCheckIncomingChangesCalculateIncomingChanges(), null, new GuiHelpEvents());
            window.Show();
            window.OpenWorkspace(wkInfo, ViewType.ChangesetsView);
            Ui.RunJobsUntil(() => Ui.Descendants<ChangesetsView>(window).Length > 0);
            ChangesetsView view = Ui.Descendants<ChangesetsView>(window).Single();
            Ui.RunJobsUntil(() => view.Table.Rows.Count == 2);
            Control row = view.Table.TryGetRow(1);
            Point center = row.TranslatePoint(new Point(20, row.Bounds.Height / 2), window).Value;
            window.MouseDown(center, MouseButton.Right);
            window.MouseUp(center, MouseButton.Right);
            Ui.RunJobsUntil(() => view.Menu.IsOpen);
            // Starts true so the assertion also fails if the question dialog never appears.
            bool bMenuOpenAtQuestion = true;

            // When the question dialog appears, the callback records whether the context menu is
            // still open and answers with the NoLeave button.
            Ui.When(() => Ui.Descendants<EnableSwitchAndShelveFeatureDialog>(window).Length > 0, () =>
            {
                bMenuOpenAtQuestion = view.Menu.IsOpen;
                Ui.Click(Ui.ButtonWith(window, PlasticLocalization.GetString(PlasticLocalization.Name.NoLeave)));
            });
            view.Menu.Items.OfType<MenuItem>().Single(item => (item.Header as string) == PlasticLocalization
                .GetString(PlasticLocalization.Name.MenuSwitchToChangeset)).RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));

            Assert.False(bMenuOpenAtQuestion);
            window.WorkspacePanel.OnGluonWindowDeactivated();
            LetBackgroundWorkEnd();
        }

        [AvaloniaFact]
        public void SwitchingToAnOlderChangesetRemovesTheEmptiedFoldersAndShowsItsBranch()
        {
            WorkspaceInfo wkInfo = CreateWorkspace("a.txt");
            // docs/x/readme.md exists only on /main/task, so switching back to the changeset in
            // row 1 on /main should delete the whole docs tree.
            Store.Open().CreateBranch(mRepSpec, "/main", "task", "");
            Store.Open().SwitchToBranch(wkInfo, "/main/task");
            Directory.CreateDirectory(Path.Combine(wkInfo.ClientPath, "docs", "x"));
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "docs", "x", "readme.md"), "docs");
            Store.Open().Checkin(wkInfo, new[] { Path.Combine("docs", "x", "readme.md") }, "docs");
            GluonWindow window = new GluonWindow(
                new PlasticWebRestApi(), null, null, null, null, null,
                Plastic.API.GetCheckIncomingChangesCalculateIncomingChanges(), null, new GuiHelpEvents());
            window.Show();
            window.OpenWorkspace(wkInfo, ViewType.ChangesetsView);
            Ui.RunJobsUntil(() => Ui.Descendants<ChangesetsView>(window).Length > 0);
            ChangesetsView view = Ui.Descendants<ChangesetsView>(window).Single();
            // Three rows: the two from CreateWorkspace and "docs".
            Ui.RunJobsUntil(() => view.Table.Rows.Count == 3);
            Control row = view.Table.TryGetRow(1);
            Point center = row.TranslatePoint(new Point(20, row.Bounds.Height / 2), window).Value;
            window.MouseDown(center, MouseButton.Right);
            window.MouseUp(center, MouseButton.Right);
            Ui.RunJobsUntil(() => view.Menu.IsOpen);
            view.Menu.Items.OfType<MenuItem>().Single(item => (item.Header as string) == PlasticLocalization
                .GetString(PlasticLocalization.Name.MenuSwitchToChangeset)).RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));

            Assert.False(Directory.Exists(Path.Combine(wkInfo.ClientPath, "docs")));
            // The topbar text starts with the branch and then the repository name game, showing
            // the workspace is back on /main.
            Assert.StartsWith("/main@game@", window.WorkspacePanel.WorkspaceTopbar.WorkingObjectInfoButton.ObjectTextBlock.Text);
            window.WorkspacePanel.OnGluonWindowDeactivated();
            LetBackgroundWorkEnd();
        }

        /// <summary>
        /// Keeps running UI jobs for about one second of wall-clock time so work the view started
        /// in the background can finish before the test ends.
        /// </summary>
        static void LetBackgroundWorkEnd()
        {
            System.DateTime end = System.DateTime.Now.AddSeconds(1);
            Ui.RunJobsUntil(() => System.DateTime.Now > end);
        }

        /// <summary>
        /// Reads the comment of the changeset the workspace is on now, which after a checkin is the
        /// new changeset.
        /// </summary>
        string LastComment(WorkspaceInfo wkInfo)
        {
            return Store.Open().GetWorkspaceChangeset(wkInfo).Comment;
        }

        void NotifyStatusBar.INotify.ShowMessage(ViewType viewType, NotifyStatusBar.Message message)
        {
        }

        void IUpdateIncomingChanges.Show(
            WorkspaceInfo wkInfo, string infoText, string actionText, string tooltipText, Severity severity)
        {
        }

        void IUpdateIncomingChanges.Hide(WorkspaceInfo wkInfo)
        {
        }

        /// <summary>
        /// Must run before any other store call in a test because it sets mRepSpec; it creates
        /// repository "game" on localhost:8087 and workspace "game_wk" in TempDir/wk, writes each
        /// file with "content of " plus its name, and checks them all in with the comment "first".
        /// </summary>
        WorkspaceInfo CreateWorkspace(params string[] files)
        {
            Store store = Store.Open();
            mRepSpec = store.CreateRepository("localhost:8087", "game").GetRepSpec();
            WorkspaceInfo result = store.CreateWorkspace("game_wk", Path.Combine(TempDir, "wk"), mRepSpec);

            foreach (string file in files)
                File.WriteAllText(Path.Combine(result.ClientPath, file), "content of " + file);

            store.Checkin(result, files, "first");
            return result;
        }

        /// <summary>
        /// Spec of the "game" repository, set by CreateWorkspace and used for branches and the
        /// second workspace.
        /// </summary>
        RepositorySpec mRepSpec;
    }
}
