/*
 * Tests CreateBranchDialog: naming a branch by hand, refusing bad names, creating a branch from a
 * changeset, and task mode backed by the nested FakeIssueTracker extension. Show registers the
 * test's handler, opens the dialog through the given function, pumps jobs until it completes and
 * returns the BranchCreationData. CreateBranch opens the dialog for /main's last changeset, with
 * no switch allowed in every test here. Manual and TryName cast the selected tab's content to the
 * manual panel, so they fit only when that tab is selected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;

using Codice.Client.BaseCommands.Config;
using Codice.Client.BaseCommands.IssueTracker;
using Codice.Client.Common;
using Codice.Client.IssueTracker;
using Codice.CM.Common;
using Codice.LocalStore;

using PlasticGui;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;

using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches.Dialogs;

using Xunit;

namespace Gluon.Tests
{
    public class CreateBranchDialogTests : TempConfigDir
    {
        [AvaloniaFact]
        public void TypingANameAndOkCreatesTheChildBranchInTheStore()
        {
            RepositorySpec repSpec = CreateRepository();
            CreateBranchDialog shown = null;

            // The dialog is opened with switching disallowed; Manual fills the name and comment in
            // the manual tab.
            BranchCreationData result = CreateBranch(repSpec, false, dialog =>
            {
                shown = dialog;
                Manual(dialog).BranchNameEntry.Text = "task1";
                Manual(dialog).CommentsTextView.Text = "menu";
                Ui.Click(dialog.OkButton);
            });

            Assert.True(result.Result);
            // With no issue tracker extension configured, the dialog has a single tab.
            Assert.Equal(1, shown.BranchModeTabControl.ItemCount);
            Assert.Equal("menu", Store.Open().GetBranch(repSpec, "/main/task1").Comment);
        }

        [AvaloniaFact]
        public void AnEmptyInvalidOrExistingNameIsRefusedAndTheDialogStaysOpen()
        {
            RepositorySpec repSpec = CreateRepository();
            Store.Open().CreateBranch(repSpec, "/main", "task1", "menu");
            List<string> errors = new List<string>();
            bool bStillOpen = false;

            BranchCreationData result = CreateBranch(repSpec, false, dialog =>
            {
                // A name of only a space is refused as empty, as the first expected message shows.
                errors.Add(TryName(dialog, " "));
                errors.Add(TryName(dialog, "a/b"));
                TryName(dialog, "task1");

                // The existing-name message is waited for rather than read at once; the expected
                // list shows the label then holds the already-exists text.
                Ui.When(() => dialog.NotificationLabel.Text.Length > 0, () =>
                {
                    errors.Add(dialog.NotificationLabel.Text);
                    // The dialog is still visible after the refused names, so refusals do not
                    // close it.
                    bStillOpen = dialog.IsVisible;
                    Ui.Click(dialog.CancelButton);
                });
            });

            Assert.False(result.Result);
            Assert.True(bStillOpen);
            Assert.Equal(
                new[]
                {
                    "The branch name cannot be empty.",
                    "The branch name cannot contain '/'.",
                    "The branch '/main/task1' already exists."
                },
                errors);
            // Only /main and the task1 created above exist, so no refused name made a branch.
            Assert.Equal(2, Store.Open().GetBranches(repSpec).Count);
        }

        [AvaloniaFact]
        public void ABranchCreatedFromAChangesetStartsAtIt()
        {
            RepositorySpec repSpec = CreateRepository();
            WorkspaceInfo wkInfo = Plastic.API.CreateWorkspace("game_wk", Path.Combine(TempDir, "game_wk"), repSpec);
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "a.txt"), "first");
            // The second checkin moves the head past first, so the branch's start shows that it
            // was created from first and not from the head.
            ChangesetInfo first = Store.Open().Checkin(wkInfo, new[] { "a.txt" }, "first");
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, "a.txt"), "second");
            Store.Open().Checkin(wkInfo, new[] { "a.txt" }, "second");

            Show(owner => CreateBranchDialog.CreateBranchFromChangesetAsync(
                GlobalConfig.Instance, repSpec, first, owner, false), dialog => TryName(dialog, "fix"));

            Assert.Equal(first.ChangesetId, Store.Open().GetBranch(repSpec, "/main/fix").Changeset);
        }

        [AvaloniaFact]
        public void ATaskPickedInTheTaskTabNamesTheBranchAndIsMarkedAsOpen()
        {
            ClientConfigData data = ClientConfig.Get().GetClientConfigData();
            // The test assembly is registered as an extension, so FakeIssueTracker is loaded as
            // the issue tracker.
            data.Extensions = new[] { new ExtensionConfig { AssemblyFile = typeof(FakeIssueTracker).Assembly.Location } };
            ClientConfig.Get().Save(data);
            RepositorySpec repSpec = CreateRepository();

            // Two rows are expected because the configured user is alice and only two of the three
            // tasks are hers.
            CreateBranch(repSpec, false, dialog => Ui.When(
                () => dialog.SelectedTabItemContent is CreateBranchTaskModePanel panel &&
                    panel.TasksTable.List.Rows.Count == 2,
                () =>
                {
                    CreateBranchTaskModePanel panel = (CreateBranchTaskModePanel)dialog.SelectedTabItemContent;
                    panel.TasksTable.OpenTaskInIssueTrackerButton.IsChecked = true;
                    // Row 1 is task 2, "levels"; with prefix "SCM-" the branch is named SCM-2 and
                    // takes the task title as its comment.
                    panel.TasksTable.List.RowSelection.Select(new Avalonia.Controls.IndexPath(1));
                    Ui.Click(dialog.OkButton);
                }));

            Assert.Equal("levels", Store.Open().GetBranch(repSpec, "/main/SCM-2").Comment);
            // Checking the open-task toggle makes the dialog mark the task as open with its id and
            // the configured user.
            Assert.Equal("2 alice", FakeIssueTracker.mOpenedTask);
        }

        public class FakeIssueTracker : IPlasticIssueTrackerExtensionFactory, IPlasticIssueTrackerExtension
        {
            /// <summary>
            /// Set by MarkTaskAsOpen; it is static, so it keeps its value across tests in the
            /// process.
            /// </summary>
            internal static string mOpenedTask;

            IssueTrackerConfiguration IPlasticIssueTrackerExtensionFactory.GetConfiguration(
                IssueTrackerConfiguration storedConfiguration)
            {
                // The configuration shows the tracker only in the GUI and gives the branch prefix
                // "SCM-" and the user "alice".
                return new IssueTrackerConfiguration(ExtensionWorkingMode.OnlyShowInGui,
                    new List<IssueTrackerConfigurationParameter>
                    {
                        new IssueTrackerConfigurationParameter
                        {
                            Type = IssueTrackerConfigurationParameterType.BranchWorkItemPrefix, Value = "SCM-"
                        },
                        new IssueTrackerConfigurationParameter
                        {
                            Type = IssueTrackerConfigurationParameterType.User, Value = "alice"
                        }
                    });
            }

            string IPlasticIssueTrackerExtensionFactory.GetIssueTrackerName()
            {
                return "fake";
            }

            IPlasticIssueTrackerExtension IPlasticIssueTrackerExtensionFactory.GetIssueTrackerExtension(
                IssueTrackerConfiguration configuration)
            {
                // The factory object is itself the extension, so the stored task list and the
                // MarkTaskAsOpen record are shared.
                return this;
            }

            bool IPlasticIssueTrackerExtension.TestConnection(IssueTrackerConfiguration configuration)
            {
                return true;
            }

            List<PlasticTask> IPlasticIssueTrackerExtension.GetPendingTasks()
            {
                return new List<PlasticTask>
                {
                    new PlasticTask { Id = "1", Title = "menu", Owner = "alice" },
                    new PlasticTask { Id = "2", Title = "levels", Owner = "alice" },
                    new PlasticTask { Id = "3", Title = "sound", Owner = "bob" }
                };
            }

            List<PlasticTask> IPlasticIssueTrackerExtension.GetPendingTasks(string assignee)
            {
                // Filters the full task list by owner, e.g. "alice" keeps tasks 1 and 2.
                return ((IPlasticIssueTrackerExtension)this).GetPendingTasks()
                    .Where(task => task.Owner == assignee).ToList();
            }

            void IPlasticIssueTrackerExtension.MarkTaskAsOpen(string taskId, string assignee)
            {
                mOpenedTask = taskId + " " + assignee;
            }
        }

        static RepositorySpec CreateRepository()
        {
            return Plastic.API.CreateRepository("localhost:8087", "game").GetRepSpec();
        }

        static CreateBranchManualModePanel Manual(CreateBranchDialog dialog)
        {
            return (CreateBranchManualModePanel)dialog.SelectedTabItemContent;
        }

        static string TryName(CreateBranchDialog dialog, string name)
        {
            Manual(dialog).BranchNameEntry.Text = name;
            Ui.Click(dialog.OkButton);
            return dialog.NotificationLabel.Text;
        }

        static BranchCreationData CreateBranch(
            RepositorySpec repSpec, bool bAllowSwitch, Action<CreateBranchDialog> action)
        {
            // The parent is /main, read from the store at the moment the dialog is opened.
            return Show(owner => CreateBranchDialog.CreateBranchFromLastParentBranchChangesetAsync(
                GlobalConfig.Instance, repSpec, Store.Open().GetBranch(repSpec, "/main"), owner, bAllowSwitch),
                action);
        }

        static BranchCreationData Show(
            Func<Window, Task<BranchCreationData>> open, Action<CreateBranchDialog> action)
        {
            Window owner = Ui.ShowOwner();
            Ui.WhenDialogShown(owner, dialog => action((CreateBranchDialog)dialog));

            Task<BranchCreationData> creation = open(owner);
            Ui.RunJobsUntil(() => creation.IsCompleted);
            // Completion is asserted before reading Result, which would otherwise block if the
            // task were still running.
            Assert.True(creation.IsCompleted);
            return creation.Result;
        }
    }
}
