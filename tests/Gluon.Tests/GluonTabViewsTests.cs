using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;

using Codice.CM.Common;
using Codice.LocalStore;
using PlasticGui;
using PlasticGui.Gluon.WorkspaceWindow.CheckIncomingChanges;
using PlasticGui.Gluon.WorkspaceWindow.Views.IncomingChanges;

using GluonAvalonia.WorkspaceWindow;
using GluonAvalonia.WorkspaceWindow.Views.IncomingChanges;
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
