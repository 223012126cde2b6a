/*
 * Exercises the locks view, the undelete view and the incoming changes tree in a headless Avalonia
 * session backed by a local store. Each UI test first calls CreateWorkspace, which builds a
 * repository and workspace and stores the repository spec in mRepSpec; ShowLocksView and the lock
 * assertions read that field afterwards, so the order matters. The class is also passed to the
 * views as their refreshable view and status bar sink. Refresh counts calls in mRefreshCount and
 * ShowMessage keeps the latest status text in mStatusMessage, and tests wait on both through
 * Ui.RunJobsUntil while background jobs finish.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;

using Codice.CM.Common;
using Codice.LocalStore;
using PlasticGui;
using PlasticGui.Gluon.WorkspaceWindow.Views.IncomingChanges;
using PlasticGui.WorkspaceWindow.Home;
using PlasticGui.WorkspaceWindow.Locks;

using AppUiFramework.DataGrid.Tree;
using GluonAvalonia.WorkspaceWindow;
using GluonAvalonia.WorkspaceWindow.Views.IncomingChanges;
using GluonAvalonia.WorkspaceWindow.Views.Undelete;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Locks;

using Xunit;

namespace Gluon.Tests
{
    public class LocksAndUndeleteTests : TempConfigDir, IRefreshableView, NotifyStatusBar.INotify
    {
        [AvaloniaFact]
        public void TheLocksViewListsALockAndReleasingItRemovesIt()
        {
            WorkspaceInfo wkInfo = CreateWorkspace("level.txt");
            // The lock is taken under the system user name, which is the current user when no
            // account is saved, so the release below is allowed.
            Store.Open().Lock(wkInfo, "level.txt", Environment.UserName);
            LocksView view = ShowLocksView();

            // Selects the single row that ShowLocksView waited for, then raises Click on the
            // button found by its localized caption.
            view.LocksList.ListBox.SelectedIndex = 0;
            Ui.Click(Ui.ButtonWith(view, PlasticLocalization.GetString(PlasticLocalization.Name.ReleaseLocksButton)));
            // The row goes away only after the background release job completes and the list
            // reloads, so the dispatcher is pumped until that happens or until the 5 s limit.
            Ui.RunJobsUntil(() => view.LocksList.ListBox.ItemCount == 0);

            // Checks the store itself, so the test does not rely only on what the list shows.
            Assert.Empty(Store.Open().GetLocks(mRepSpec));
        }

        [AvaloniaFact]
        public void OnlyTheOwnerReleasesALockWhileRemovingTakesAnyone()
        {
            WorkspaceInfo wkInfo = CreateWorkspace("level.txt");
            // The owner here is a name other than the current user, so a plain release must be
            // refused.
            Store.Open().Lock(wkInfo, "level.txt", "alice");
            LocksView view = ShowLocksView();

            view.LocksList.ListBox.SelectedIndex = 0;
            // Calls the operation directly rather than through the button, and then waits for the
            // refusal to reach the status bar.
            view.Operations.ReleaseLocks();
            Ui.RunJobsUntil(() => mStatusMessage.Contains("owner"));
            string warning = mStatusMessage;
            // Read right after the warning arrives: the lock must still be there, so the expected
            // count is 1.
            int locksAfterRelease = Store.Open().GetLocks(mRepSpec).Count;
            // Removing ignores ownership, so the same lock goes away this time.
            view.Operations.RemoveLocks();
            Ui.RunJobsUntil(() => view.LocksList.ListBox.ItemCount == 0);

            Assert.Contains("only its owner", warning);
            Assert.Equal(1, locksAfterRelease);
            Assert.Empty(Store.Open().GetLocks(mRepSpec));
        }

        [AvaloniaFact]
        public void TheUserSignedInToTheServerOwnsTheirCheckinsAndReleasesTheirLocks()
        {
            WorkspaceInfo wkInfo = CreateWorkspace("level.txt");
            // Saving an account for the repository's own server makes that account's name the
            // current user for that server, so the checkin below is attributed to it and the lock
            // taken under the same name can be released.
            UserAccounts.SaveAccount(
                mRepSpec.Server, "alice", "secret", SEIDWorkingMode.UPWorkingMode, null, null, null);
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "level.txt"), "changed");
            ChangesetInfo changeset = Store.Open().Checkin(wkInfo, new[] { "level.txt" }, "second");
            Store.Open().Lock(wkInfo, "level.txt", "alice");
            LocksView view = ShowLocksView();

            view.LocksList.ListBox.SelectedIndex = 0;
            view.Operations.ReleaseLocks();
            Ui.RunJobsUntil(() => view.LocksList.ListBox.ItemCount == 0);

            Assert.Equal("alice", changeset.Owner);
            Assert.Empty(Store.Open().GetLocks(mRepSpec));
        }

        /// <summary>
        /// A plain Fact because it only queries the user and needs no UI thread.
        /// </summary>
        [Fact]
        public void WithNoAccountSignedInToTheServerTheCurrentUserIsTheSystemUser()
        {
            // The account is saved for a different server, so a lookup for localhost:8087 finds
            // none and falls back to the system user.
            UserAccounts.SaveAccount("other:8087", "alice", "secret", SEIDWorkingMode.UPWorkingMode, null, null, null);

            Assert.Equal(Environment.UserName, Plastic.API.GetCurrentUser("localhost:8087").Name);
        }

        [AvaloniaFact]
        public void TheUndeleteViewListsADeletedFileAndUndeletingWritesItBack()
        {
            WorkspaceInfo wkInfo = CreateWorkspace("level.txt");
            string path = Path.Combine(wkInfo.ClientPath, "level.txt");
            // The file is removed on disk and the removal is checked in, so a changeset records
            // the deletion that the undelete view lists.
            File.Delete(path);
            Store.Open().Checkin(wkInfo, new[] { "level.txt" }, "drop the level");

            // This class is passed as the refreshable view, so the view's Refresh after undeleting
            // increments mRefreshCount.
            UndeleteView view = new UndeleteView(
                wkInfo, new ViewHost(), Ui.ShowOwner(), this, new PlasticSplitView(), null, null, () => { });
            new Window { Content = view }.Show();
            Ui.RunJobsUntil(() => view.Table.Rows.Count == 1);

            view.Table.RowSelection.Select(new IndexPath(0));
            view.Operations.Undelete();
            // Read straight after Undelete starts, before any jobs run, to capture the button
            // state during the operation.
            bool refreshEnabledWhileUndeleting = view.RefreshButton.IsEnabled;
            // The Refresh callback marks the end of the undelete, and by then the button must be
            // enabled again.
            Ui.RunJobsUntil(() => mRefreshCount > 0);

            // The restored text is the content CreateWorkspace wrote when the file was first
            // checked in.
            Assert.Equal("content of level.txt", File.ReadAllText(path));
            Assert.False(refreshEnabledWhileUndeleting);
            Assert.True(view.RefreshButton.IsEnabled);
        }

        [AvaloniaFact]
        public void TheUndeleteViewSortsTheDeletedFilesByTheirRemovedDate()
        {
            WorkspaceInfo wkInfo = CreateWorkspace("a.txt", "b.txt");
            // b.txt is removed in an earlier changeset than a.txt, so a.txt has the later removal
            // date.
            foreach (string file in new[] { "b.txt", "a.txt" })
            {
                File.Delete(Path.Combine(wkInfo.ClientPath, file));
                Store.Open().Checkin(wkInfo, new[] { file }, "drop " + file);
            }

            UndeleteView view = new UndeleteView(
                wkInfo, new ViewHost(), Ui.ShowOwner(), this, new PlasticSplitView(), null, null, () => { });
            new Window { Content = view }.Show();
            Ui.RunJobsUntil(() => view.Table.Rows.Count == 2);
            // The column is found by its localized header. Sorting it descending puts the newest
            // removal first, which gives a.txt before b.txt.
            view.Table.Source.SortBy(
                view.Table.Columns.Single(column => (string)column.Header ==
                    PlasticLocalization.GetString(PlasticLocalization.Name.RemovedDateColumn)),
                ListSortDirection.Descending);

            Assert.Equal(
                new[] { "/a.txt", "/b.txt" },
                view.Table.Rows.Select(row => ((RemovedRealizationInfo)row.Model).CmPath));
        }

        [AvaloniaFact]
        public void TheIncomingChangesTreeGroupsTheBranchChangesNewerThanTheWorkspace()
        {
            WorkspaceInfo mine = CreateWorkspace("a.txt", "b.txt", "c.txt");
            // The second workspace is created before the next checkin, so it stays on the first
            // changeset and sees that checkin as incoming.
            WorkspaceInfo other = Store.Open().CreateWorkspace("other", Path.Combine(TempDir, "other"), mRepSpec);
            // In a single changeset, a.txt and c.txt are changed, d.txt is added and b.txt is
            // deleted.
            File.WriteAllText(Path.Combine(mine.ClientPath, "a.txt"), "changed");
            File.WriteAllText(Path.Combine(mine.ClientPath, "c.txt"), "changed too");
            File.WriteAllText(Path.Combine(mine.ClientPath, "d.txt"), "new");
            File.Delete(Path.Combine(mine.ClientPath, "b.txt"));
            Store.Open().Checkin(mine, new[] { "a.txt", "b.txt", "c.txt", "d.txt" }, "second");
            // Editing c.txt locally in the other workspace, while the branch also changed it,
            // makes it a file conflict and not a plain change.
            File.WriteAllText(Path.Combine(other.ClientPath, "c.txt"), "mine");

            PlasticTree<IncomingChangeInfo> tree = BuildIncomingChangesTree();
            // Computed for the workspace that is behind, so every change from the second checkin
            // is incoming.
            tree.FillItemsAndSelectRows(IncomingChangesTree.Calculate(other), null, null);
            new Window { Content = tree.Tree }.Show();

            // Expected group order is conflicts, new, changed, deleted. Each header ends in "(1)"
            // because each group holds one file, and IsNodeText relies on that.
            Assert.Equal(
                new[] { "File conflicts (1)", "/c.txt", "New (1)", "/d.txt", "Changed (1)", "/a.txt", "Deleted (1)", "/b.txt" },
                Ui.Descendants<TextBlock>(tree.Tree).Select(text => text.Text).Where(IsNodeText));
            // The workspace that made the checkin is already at the head, so it has nothing
            // incoming.
            Assert.Empty(((IPlasticTree)IncomingChangesTree.Calculate(mine)).GetNodes());
        }

        void IRefreshableView.Refresh()
        {
            mRefreshCount++;
        }

        /// <summary>
        /// A null message is stored as an empty string so the Contains checks in polling conditions
        /// never meet null.
        /// </summary>
        void NotifyStatusBar.INotify.ShowMessage(ViewType viewType, NotifyStatusBar.Message message)
        {
            mStatusMessage = message?.MessageText ?? string.Empty;
        }

        /// <summary>
        /// Creates the "game" repository on localhost:8087 and a workspace under TempDir/wk. Each
        /// named file gets the content "content of &lt;name&gt;" and all of them are checked in as
        /// one changeset. No folders are created, so names must be top level, since
        /// File.WriteAllText fails for a missing directory.
        /// </summary>
        WorkspaceInfo CreateWorkspace(params string[] files)
        {
            Store store = Store.Open();
            // Kept in a field because ShowLocksView and the store assertions need the repository
            // spec later.
            mRepSpec = store.CreateRepository("localhost:8087", "game").GetRepSpec();
            WorkspaceInfo result = store.CreateWorkspace("game_wk", Path.Combine(TempDir, "wk"), mRepSpec);

            foreach (string file in files)
                File.WriteAllText(Path.Combine(result.ClientPath, file), "content of " + file);

            store.Checkin(result, files, "first");
            return result;
        }

        /// <summary>
        /// Creates a locks view for mRepSpec whose status messages reach this class through
        /// NotifyStatusBar.
        /// </summary>
        LocksView ShowLocksView()
        {
            LocksView result = new LocksView(
                mRepSpec, new NotifyStatusBar(ViewType.LocksView, this), null, () => { }, () => { }, null, null, false);
            new Window { Content = result }.Show();
            // Waits for exactly one listed lock, so callers take one lock before calling. If that
            // never happens, the wait ends silently after 5 s.
            Ui.RunJobsUntil(() => result.LocksList.ListBox.ItemCount == 1);
            return result;
        }

        /// <summary>
        /// Builds a standalone tree from the incoming changes view's own columns, renderer, search,
        /// expand, selection and comparer definitions, so the grouping and texts match the real
        /// view without hosting it.
        /// </summary>
        static PlasticTree<IncomingChangeInfo> BuildIncomingChangesTree()
        {
            return new PlasticTree<IncomingChangeInfo>(
                IncomingChangesTreeDefinition.BuildColumns(new StackPanel()),
                IncomingChangesTreeDefinition.BuildCellRenderFunction(null),
                IncomingChangesTreeDefinition.BuildSearchValueFunction(),
                IncomingChangesTreeDefinition.BuildExpandFunction(),
                IncomingChangesTreeDefinition.BuildDefaultSelectionFunction(),
                null,
                new IncomingChangesTreeDefinition.EqualityComparer(),
                IncomingChangesTreeDefinition.BuildColumnComparers(),
                SelectionType.Multiple,
                string.Empty,
                false,
                IncomingChangesTreeDefinition.NAME,
                new Avalonia.Thickness(1));
        }

        /// <summary>
        /// Keeps only node texts: item paths start with "/" and group headers end in "(1)". Column
        /// headers and null texts are dropped.
        /// </summary>
        static bool IsNodeText(string text)
        {
            return text != null && (text.StartsWith("/") || text.EndsWith("(1)"));
        }

        RepositorySpec mRepSpec;
        int mRefreshCount;
        string mStatusMessage = string.Empty;
    }
}
