/*
 * Tests the dialogs used around check-in and the workspace status they rely on: options,
 * dependencies, the empty-comment warning, new changelists, and how GetStatus classifies changes.
 * Most tests start from CreateWorkspaceWithFile, which checks in one file. They then change files
 * on disk and read the pending changes through GetChanges. The class is the IRefreshableView given
 * to the dialogs, and mRefreshes counts its Refresh calls. xUnit builds a new instance for each
 * test, so the count starts at zero each time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.LocalStore;

using GluonGui.WorkspaceWindow.Views.Checkin.Operations;

using PlasticGui;
using PlasticGui.WorkspaceWindow.PendingChanges;

using GluonAvalonia.WorkspaceWindow.Views.Checkin.Dialogs;
using GluonAvalonia.WorkspaceWindow.Views.Checkin.Dialogs.Options;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Changelists;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Dialogs;

using Xunit;

namespace Gluon.Tests
{
    public class CheckinDialogsTests : TempConfigDir, IRefreshableView
    {
        [AvaloniaFact]
        public void OptionsDialogSavesTheChosenOptionsAndTheStatusFollowsThem()
        {
            WorkspaceInfo wkInfo = CreateWorkspaceWithFile("a.txt", "a1");
            WriteFile(wkInfo, "a.txt", "a2");
            Window owner = Ui.ShowOwner();

            Ui.WhenDialogShown(owner, dialog =>
            {
                CheckinOptionsDialog options = (CheckinOptionsDialog)dialog;
                ((CheckBox)options.ChangedButton).IsChecked = false;
                Ui.Click(options.SaveButton);
            });
            // The handler above is registered before this call opens the dialog; jobs are pumped
            // until the returned task completes.
            Task change = CheckinOptionsDialog.ChangeOptionsAsync(owner, this);
            Ui.RunJobsUntil(() => change.IsCompleted);

            // A new options object loaded from storage shows that the choice was saved, not only
            // held by the dialog.
            PendingChangesOptions saved = new PendingChangesOptions();
            saved.LoadPendingChangesOptions();
            // Saving refreshes the view exactly once.
            Assert.Equal(1, mRefreshes);
            Assert.False(saved.WorkspaceStatusOptions.HasFlag(WorkspaceStatusOptions.Changed));
            // a.txt was modified, but with Changed turned off the status reports nothing.
            Assert.Empty(GetChanges(wkInfo, saved.WorkspaceStatusOptions));
        }

        [AvaloniaFact]
        public void DependenciesDialogListsTheAddedFolderOfAnAddedFile()
        {
            WorkspaceInfo wkInfo = CreateWorkspaceWithFile("a.txt", "a1");
            WriteFile(wkInfo, Path.Combine("src", "b.txt"), "b1");
            // The status includes both the added src folder and b.txt; only the files are passed
            // as changes, and the rest are the candidate dependencies.
            List<ChangeInfo> status = GetChanges(wkInfo, new PendingChangesOptions().WorkspaceStatusOptions);
            List<ChangeInfo> changes = status.Where(change => !change.IsDirectory).ToList();
            Window owner = Ui.ShowOwner();
            string[] rows = null;

            Ui.WhenDialogShown(owner, dialog =>
            {
                // Each row is turned into the search value relative to the workspace path, e.g.
                // "src/b.txt" and then "src".
                rows = Ui.Descendants<TreeDataGrid>(dialog).Single().Rows
                    .Select(row => DependenciesTreeDefinition.BuildSearchValueFunction(wkInfo.ClientPath)(
                        (IPlasticTreeNode)row.Model))
                    .ToArray();
                Ui.Click(Ui.ButtonWith(dialog, "Checkin"));
            });
            // AddDependencies adds the accepted dependency to the changes list passed in, as the
            // Contains assert on that list shows.
            bool bIncluded = DependenciesHandler.AddDependencies(
                wkInfo, changes, status.Except(changes).ToList(), new LaunchDependenciesDialog(owner, "Checkin"));

            Assert.Equal(new string[] { Path.Combine("src", "b.txt"), "src" }, rows);
            Assert.True(bIncluded);
            Assert.Contains(changes, change => change.IsDirectory && change.Path.EndsWith("src"));
        }

        [AvaloniaFact]
        public void EmptyCommentWarningShowsOnlyWhenEnabledAndTheCommentIsEmpty()
        {
            Window owner = Ui.ShowOwner();
            CommentsPanel comments = new CommentsPanel(Guid.NewGuid(), null, "checkin");
            int shown = 0;

            comments.TextBox.Text = "fix";
            // A non-empty comment passes without any dialog.
            Assert.True(CanCheckin(owner, comments));

            comments.TextBox.Text = string.Empty;
            // With an empty comment the warning dialog opens, and clicking its proceed button
            // makes the result true and raises shown to 1.
            Ui.WhenDialogShown(owner, dialog =>
            {
                shown++;
                Ui.Click(Ui.ButtonWith(dialog, PlasticLocalization.GetString(
                    PlasticLocalization.Name.ButtonProceedWithEmptyComment)));
            });
            Assert.True(CanCheckin(owner, comments));
            Assert.Equal(1, shown);

            // With the warning turned off, shown stays at 1, so no further dialog opened for the
            // empty comment.
            PlasticGuiConfig.Get().Configuration.ShowEmptyCommentWarning = false;
            Assert.True(CanCheckin(owner, comments));
            Assert.Equal(1, shown);
        }

        [AvaloniaFact]
        public void ChangelistCreatedHoldsTheChangesMovedToIt()
        {
            WorkspaceInfo wkInfo = CreateWorkspaceWithFile("a.txt", "a1");
            WriteFile(wkInfo, "a.txt", "a2");
            WriteFile(wkInfo, "b.txt", "b1");
            List<ChangeInfo> changes = GetChanges(wkInfo, new PendingChangesOptions().WorkspaceStatusOptions);
            Window owner = Ui.ShowOwner();

            Ui.WhenDialogShown(owner, dialog =>
            {
                CreateChangelistDialog create = (CreateChangelistDialog)dialog;
                create.ChangelistNameEntry.Text = "art";
                Ui.Click(create.OkButton);
            });
            // The move runs asynchronously; the wait ends once the changelist is stored and the
            // view has been refreshed twice.
            AsyncChangelistOperations.MoveToNewChangelist(wkInfo, owner, this, changes);
            Ui.RunJobsUntil(() => ChangeLists.Load(wkInfo).Count == 1 && mRefreshes == 2);

            ChangeListInfo changelist = ChangeLists.Load(wkInfo).Single();
            Assert.Equal("art", changelist.Name);
            // The changelist holds the moved paths in the same order as the changes.
            Assert.Equal(changes.Select(change => change.Path), changelist.Paths);
        }

        [Fact]
        public void StatusFindsChangedDeletedMovedAndPrivateItemsButNotIgnoredOnes()
        {
            WorkspaceInfo wkInfo = CreateWorkspaceWithFile("a.txt", "a1");
            // b.txt has several lines, so after the rename plus one appended line it is still
            // matched as a move rather than a delete and an add.
            WriteFile(wkInfo, "b.txt", "b1\nb2\nb3\nb4");
            WriteFile(wkInfo, "c.txt", "c1\n");
            Store.Open().Checkin(wkInfo, new string[] { "b.txt", "c.txt" }, "second");

            WriteFile(wkInfo, "a.txt", "a2");
            File.Move(Path.Combine(wkInfo.ClientPath, "b.txt"), Path.Combine(wkInfo.ClientPath, "d.txt"));
            File.AppendAllText(Path.Combine(wkInfo.ClientPath, "d.txt"), "\nb5");
            File.Delete(Path.Combine(wkInfo.ClientPath, "c.txt"));
            WriteFile(wkInfo, "e.txt", "e1\n");
            // ignore.conf ignores *.log, so logs/x.log is not reported, while the logs folder
            // itself still shows as private.
            WriteFile(wkInfo, "ignore.conf", "*.log");
            WriteFile(wkInfo, Path.Combine("logs", "x.log"), "x1");

            // The expected order is changed, moved, deleted, then private items, each with a path
            // description such as "b.txt -> d.txt".
            Assert.Equal(
                new string[]
                {
                    "Changed a.txt", "Moved b.txt -> d.txt", "Deleted c.txt",
                    "Private e.txt", "Private ignore.conf", "Private logs"
                },
                GetChanges(wkInfo, new PendingChangesOptions().WorkspaceStatusOptions).Select(change =>
                    change.Type + " " + ChangeInfoView.GetPathDescription(wkInfo.ClientPath, change)));
        }

        static bool CanCheckin(Window owner, CommentsPanel comments)
        {
            // The third argument is null; jobs are pumped until the task completes so that Result
            // does not block.
            Task<bool> result = EmptyCommentWarning.CanCheckinWithEmptyCommentAsync(owner, comments, null);
            Ui.RunJobsUntil(() => result.IsCompleted);
            return result.Result;
        }

        WorkspaceInfo CreateWorkspaceWithFile(string name, string content)
        {
            RepositoryInfo repInfo = Plastic.API.CreateRepository("localhost:8087", "game");
            WorkspaceInfo result = Plastic.API.CreateWorkspace(
                "game_wk", Path.Combine(TempDir, "game_wk"), repInfo.GetRepSpec());

            WriteFile(result, name, content);
            Store.Open().Checkin(result, new string[] { name }, "first");
            return result;
        }

        static List<ChangeInfo> GetChanges(WorkspaceInfo wkInfo, WorkspaceStatusOptions options)
        {
            // Moves are matched with default MovedMatchingOptions.
            return GetStatus.ForWorkspace(wkInfo, options, new MovedMatchingOptions()).Changes;
        }

        static void WriteFile(WorkspaceInfo wkInfo, string name, string content)
        {
            string path = Path.Combine(wkInfo.ClientPath, name);
            // Parent folders are created, so nested names like src/b.txt can be written.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
        }

        void IRefreshableView.Refresh()
        {
            mRefreshes++;
        }

        int mRefreshes;
    }
}
