using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;

using Codice.CM.Common;
using Codice.LocalStore;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.Gluon.WorkspaceWindow.CheckIncomingChanges;
using PlasticGui.Gluon.WorkspaceWindow.Views.IncomingChanges;

using GluonAvalonia.WorkspaceWindow;
using GluonAvalonia.WorkspaceWindow.Views.Changesets;
using GluonAvalonia.WorkspaceWindow.Views.Checkin;
using GluonAvalonia.WorkspaceWindow.Views.IncomingChanges;
using PlasticGui.WorkspaceWindow.PendingChanges;
using PlasticAvalonia.Ui;

using Xunit;

namespace Gluon.Tests
{
    public class GluonTabViewsTests : TempConfigDir, NotifyStatusBar.INotify, IUpdateIncomingChanges
    {
        [AvaloniaFact]
        public void TheIncomingChangesViewListsAChangeFromAnotherWorkspaceAndUpdatingBringsIt()
        {
            WorkspaceInfo mine = CreateWorkspace("a.txt");
            WorkspaceInfo other = Store.Open().CreateWorkspace("other", Path.Combine(TempDir, "other"), mRepSpec);
            File.WriteAllText(Path.Combine(other.ClientPath, "new.txt"), "from the other workspace");
            Store.Open().Checkin(other, new[] { "new.txt" }, "second");

            IncomingChangesView view = new IncomingChangesView(
                mine, Ui.ShowOwner(), new ViewHost(), null, null, this, null, null,
                new IncomingChangesViewLogic.ApplyGluonWorkspaceLocalChanges(),
                new IncomingChangesViewLogic.OutOfDateItemsOperations(),
                new IncomingChangesViewLogic.GetWorkingBranch(),
                null, null, new NotifyStatusBar(ViewType.IncomingChangesView, this));
            new Window { Content = view }.Show();
            Ui.RunJobsUntil(() => Ui.Descendants<TextBlock>(view).Any(text => text.Text == "/new.txt"));

            CheckBox checkAll = Ui.Descendants<CheckBox>(view).First();
            checkAll.IsChecked = true;
            Ui.Click(checkAll);
            Ui.Click(Ui.ButtonWith(view, PlasticLocalization.GetString(PlasticLocalization.Name.UpdateButton)));
            Ui.RunJobsUntil(() => File.Exists(Path.Combine(mine.ClientPath, "new.txt")));

            Assert.Equal("from the other workspace", File.ReadAllText(Path.Combine(mine.ClientPath, "new.txt")));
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
            Ui.RunJobsUntil(() => view.Tree.Rows != null && view.Tree.Rows.Count == 1);

            view.CommentsText.Text = "change a";
            Ui.Click(view.CheckinButton);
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
            Ui.RunJobsUntil(() => view.Table.Rows.Count >= 2);

            Assert.Contains("second", Ui.Descendants<TextBlock>(view.Table).Select(text => text.Text));
            Assert.Contains(second.ChangesetId.ToString(), Ui.Descendants<TextBlock>(view.Table).Select(text => text.Text));
            LetBackgroundWorkEnd();
        }

        static void LetBackgroundWorkEnd()
        {
            System.DateTime end = System.DateTime.Now.AddSeconds(1);
            Ui.RunJobsUntil(() => System.DateTime.Now > end);
        }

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

        RepositorySpec mRepSpec;
    }
}
