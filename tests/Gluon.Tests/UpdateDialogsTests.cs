/*
 * Tests the dialogs and panels around update, switch and shelve: progress panels, the ignore
 * entries of the checkin context menu, the update report, switch-and-shelve questions, the feature
 * prompt, the lock-rule dialog and the shelved-changes notification. The test class itself
 * implements the menu-operation interfaces and the progress container, so the code under test
 * receives this, and its calls land in mSelection, mAddedPattern and mProgressPanels.
 * CreateWorkspace gives each test a workspace with a.txt checked in and a /main/task branch.
 * Questioners answers switch questions without any UI, while other tests answer real dialogs
 * through handlers registered before the action.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;

using AppUiFramework.Controls.DialogHostAvalonia;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.LocalStore;
using GluonGui.WorkspaceWindow.Views.Checkin;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;
using PlasticGui;
using PlasticGui.SwitchAndShelve;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.ExternalTools;
using PlasticGui.WorkspaceWindow.Open;
using PlasticGui.WorkspaceWindow.CheckShelvedChanges;
using PlasticGui.WorkspaceWindow.Items.LockRules;
using PlasticGui.WorkspaceWindow.PendingChanges;
using PlasticGui.WorkspaceWindow.PendingChanges.Changelists;
using PlasticGui.WorkspaceWindow.Update;

using GluonAvalonia.WorkspaceWindow;
using GluonAvalonia.WorkspaceWindow.Views.Checkin;
using PlasticAvalonia.WorkspaceWindow.Topbar;
using PlasticAvalonia.WorkspaceWindow.Views.Items.Dialogs;
using PlasticAvalonia.WorkspaceWindow.Views.Update;
using static AppUiFramework.DataGrid.ProcessDataGridEvent;

using Xunit;

namespace Gluon.Tests
{
    public class UpdateDialogsTests : TempConfigDir,
        ICheckinViewMenuOperations, IChangelistMenuOperations, IFilesFilterPatternsMenuOperations,
        IExternalToolsMenuOperations, IOpenMenuOperations, ProgressOperationHandler.IProgressContainer
    {
        [AvaloniaFact]
        public void AnUpdateInProgressShowsItsPanelUntilItEnds()
        {
            // The handler reports its panels to this class, which keeps them in mProgressPanels.
            ProgressOperationHandler handler = new ProgressOperationHandler(this);

            ((IUpdateProgress)handler).ShowCancelableProgress();
            Assert.True(handler.IsOperationInProgress());
            // Showing progress adds the handler's update panel to the container, and ending the
            // progress removes it, leaving none.
            Assert.Contains(handler.UpdateProgressPanel, mProgressPanels);

            ((IUpdateProgress)handler).EndProgress();
            Assert.False(handler.IsOperationInProgress());
            Assert.Empty(mProgressPanels);
        }

        [AvaloniaFact]
        public void CheckinMenuOffersToIgnoreAPrivateFileByItsExtension()
        {
            WorkspaceInfo wkInfo = CreateWorkspace("one");
            // The selection is one private change for a.txt, which both
            // GetSelectedChangesGroupInfo implementations hand back to the menu.
            mSelection = SelectedChangesGroupInfo.BuildFromChangeInfos(wkInfo.ClientPath,
                new List<ChangeInfo> { new ChangeInfo(FilePath(wkInfo), null, false, ChangeType.Private) },
                new List<ChangeListInfo>());
            CheckinViewPendingChangeMenu menu = new CheckinViewPendingChangeMenu(wkInfo, this, this, this, this, this);

            ((IPlasticContextMenu)menu).Popup(Ui.ShowOwner(), new Point(1, 1));
            // Walks from the Filter submenu to the Ignored submenu and then to the entry for the
            // file's extension.
            MenuItem ignored = SubItem(SubItem(menu.Menu.Items, PlasticLocalization.Name.MenuFilterCaption).ItemsSource,
                PlasticLocalization.Name.IgnoredFilesButton);
            MenuItem byExtension = ignored.ItemsSource.OfType<MenuItem>().First(item => (string)item.Header == "*.txt");
            byExtension.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));

            Assert.True(ignored.IsEnabled);
            // AddFilesFilterPatterns joins its three enum values with spaces, so clicking the
            // *.txt entry under Ignored records Ignore, Extension and Add.
            Assert.Equal("Ignore Extension Add", mAddedPattern);
        }

        [AvaloniaFact]
        public void UpdateReportListsTheFailedPathsAndForcedUpdateWritesThem()
        {
            WorkspaceInfo wkInfo = CreateWorkspace("one");
            // a.txt is edited locally and made read-only, so updating that path reports a failure
            // for it.
            File.WriteAllText(FilePath(wkInfo), "mine");
            File.SetAttributes(FilePath(wkInfo), FileAttributes.ReadOnly);
            List<ReportLine> lines = WorkspaceUpdate.UpdatePaths(wkInfo, new[] { FilePath(wkInfo) }, UpdateFlags.None);
            Window owner = Ui.ShowOwner();

            ((IUpdateReport)new UpdateReport(owner)).Show(wkInfo, lines);
            // The report opens as a window owned by the owner, and the test waits for it to
            // appear.
            Ui.RunJobsUntil(() => owner.OwnedWindows.Count > 0);
            UpdateReportDialog dialog = (UpdateReportDialog)owner.OwnedWindows[0];

            Assert.Single(dialog.Table.Rows);
            Assert.Contains(Ui.Descendants<TextBox>(dialog), box => box.Text.Contains("a.txt is read-only"));

            // Setting IsChecked does not raise Click, so the event is raised by hand to let the
            // dialog select every row.
            dialog.SelectAllCheckBox.IsChecked = true;
            dialog.SelectAllCheckBox.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Ui.Click(dialog.UpdateForcedButton);

            // The forced update overwrites the read-only local file with the checked-in text.
            Assert.Equal("one", File.ReadAllText(FilePath(wkInfo)));
            Ui.Click(dialog.CloseButton);
        }

        [AvaloniaFact]
        public void ShelvingBeforeASwitchKeepsTheChangeAndSwitchingBackAppliesIt()
        {
            WorkspaceInfo wkInfo = CreateWorkspace("one");
            File.WriteAllText(FilePath(wkInfo), "mine");
            SwitchAndShelveSetting.Save(true);
            Window owner = Ui.ShowOwner();
            // The handler answers the pending-changes question with its Switch button; the asserts
            // then show the edit was shelved and the file went back to its checked-in text.
            Ui.WhenDialogShown(owner, dialog => Ui.Click(Ui.ButtonWith(
                dialog, PlasticLocalization.GetString(PlasticLocalization.Name.SwitchButton))));

            Assert.True(Switch(wkInfo, "/main/task", new ShelvePendingChangesQuestionerBuilder(owner)));

            Assert.Equal("one", File.ReadAllText(FilePath(wkInfo)));
            Assert.Single(Store.Open().GetShelves(Plastic.API.GetRepositorySpec(wkInfo)));

            // Switching back without a questioner builder restores the edited text and uses up the
            // shelve.
            Assert.True(Switch(wkInfo, "/main", null));

            Assert.Equal("mine", File.ReadAllText(FilePath(wkInfo)));
            Assert.Empty(Store.Open().GetShelves(Plastic.API.GetRepositorySpec(wkInfo)));
        }

        [AvaloniaFact]
        public void SwitchingToAChangesetAsksWhatToDoWithThePendingChangesFirst()
        {
            WorkspaceInfo wkInfo = CreateWorkspace("one");
            // The task branch gets its own checkin of a.txt, then the workspace returns to /main
            // with a new local edit, so switching to that changeset has pending changes to ask
            // about.
            Store.Open().SwitchToBranch(wkInfo, "/main/task");
            File.WriteAllText(FilePath(wkInfo), "task");
            ChangesetInfo taskChange = Store.Open().Checkin(wkInfo, new[] { FilePath(wkInfo) }, "task change");
            Store.Open().SwitchToBranch(wkInfo, "/main");
            File.WriteAllText(FilePath(wkInfo), "mine");
            SwitchAndShelveSetting.Save(true);
            Window owner = Ui.ShowOwner();
            // The handler cancels the question, so the workspace must stay on /main and keep the
            // local edit.
            Ui.WhenDialogShown(owner, dialog => Ui.Click(Ui.ButtonWith(
                dialog, PlasticLocalization.GetString(PlasticLocalization.Name.Cancel))));

            new SwitchToUIOperation().SwitchToChangeset(
                wkInfo, Plastic.API.GetRepositorySpec(wkInfo), "/main/task", taskChange.ChangesetId,
                null, null, null, null, null, null, null, null,
                new ShelvePendingChangesQuestionerBuilder(owner), null, null, null, null);

            Assert.Equal("/main", Store.Open().GetWorkingBranch(wkInfo).Name);
            Assert.Equal("mine", File.ReadAllText(FilePath(wkInfo)));
        }

        [AvaloniaFact]
        public void AFileChangedOnBothSidesIsAskedAsAConflict()
        {
            // The same file changes on both sides: it is checked in on /main/task and edited
            // locally on /main.
            WorkspaceInfo wkInfo = CreateWorkspace("one");
            Store.Open().SwitchToBranch(wkInfo, "/main/task");
            File.WriteAllText(FilePath(wkInfo), "task");
            Store.Open().Checkin(wkInfo, new[] { FilePath(wkInfo) }, "task change");
            Store.Open().SwitchToBranch(wkInfo, "/main");
            File.WriteAllText(FilePath(wkInfo), "mine");
            SwitchAndShelveSetting.Save(true);
            Questioners questioners = new Questioners();

            // Questioners declines to shelve, then records the destination of the conflict
            // question and cancels it, and the switch reports false.
            Assert.False(Switch(wkInfo, "/main/task", questioners));

            Assert.Equal("/main/task", questioners.ConflictsDstObject);
            // After the cancelled conflict the file holds the task branch content.
            Assert.Equal("task", File.ReadAllText(FilePath(wkInfo)));
        }

        [AvaloniaFact]
        public void TheFeaturePromptsChoiceIsSaved()
        {
            WorkspaceInfo wkInfo = CreateWorkspace("one");
            File.WriteAllText(FilePath(wkInfo), "mine");
            // A DialogHost with one content child; once a second child appears, the handler clicks
            // the NoLeave button.
            DialogHost dialogHost = new DialogHost();
            dialogHost.Content = new TextBlock();
            new Window { Content = dialogHost }.Show();
            Ui.When(() => dialogHost.Children.Count > 1, () => Ui.Click(Ui.ButtonWith(
                dialogHost, PlasticLocalization.GetString(PlasticLocalization.Name.NoLeave))));

            // With EnableSwitchAndShelveFeature as the last argument, the switch asks whether to
            // turn the feature on; declining saves the setting as off and leaves the local edit in
            // place.
            Assert.True(SwitchAndShelveOperation.SwitchToBranch(
                wkInfo, "/main/task", null, null, new EnableSwitchAndShelveFeature(wkInfo, dialogHost)));

            Assert.False(SwitchAndShelveSetting.IsEnabled());
            Assert.Equal("mine", File.ReadAllText(FilePath(wkInfo)));
        }

        [AvaloniaFact]
        public void LockRuleDialogProposesTheFileExtension()
        {
            Window owner = Ui.ShowOwner();
            Ui.WhenDialogShown(owner, dialog => Ui.Click(Ui.ButtonWith(
                dialog, PlasticLocalization.GetString(PlasticLocalization.Name.Accept))));

            // For a path ending in .psd, accepting the dialog unchanged gives the rule *.psd with
            // IsOk true.
            LockRuleData data = ((IGetLockRuleDataDialog)new GetLockRuleDataDialog(owner)).GetLockRuleData("/art/hero.psd");

            Assert.Equal("*.psd", data.Rule);
            Assert.True(data.IsOk);
        }

        [AvaloniaFact]
        public void DiscardingTheNotifiedShelveDeletesIt()
        {
            WorkspaceInfo wkInfo = CreateWorkspace("one");
            // A shelve of a.txt is created directly in the store and then shown in the panel.
            ChangesetInfo shelve = Store.Open().CreateShelve(wkInfo, "alice", new[] { FilePath(wkInfo) }, "kept");
            ShelvedChangesNotificationPanel panel = new ShelvedChangesNotificationPanel();
            panel.SetWorkspace(wkInfo);

            ((IUpdateShelvedChangesNotification)panel).Show(wkInfo, Plastic.API.GetRepositorySpec(wkInfo), shelve);
            // The first entry in the split button's flyout discards the shelve, and clicking it
            // deletes the shelve from the repository.
            MenuItem discard = ((MenuFlyout)Ui.Descendants<SplitButton>(panel)[0].Flyout).Items.OfType<MenuItem>().First();
            discard.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));

            Assert.Empty(Store.Open().GetShelves(Plastic.API.GetRepositorySpec(wkInfo)));
        }

        /// <summary>
        /// Finds the first MenuItem whose header is the localized text for name; First throws if
        /// there is none.
        /// </summary>
        static MenuItem SubItem(System.Collections.IEnumerable items, PlasticLocalization.Name name)
        {
            return items.OfType<MenuItem>().First(item => (string)item.Header == PlasticLocalization.GetString(name));
        }

        /// <summary>
        /// Both menu interfaces return the selection that the test set; the other operations below
        /// do nothing.
        /// </summary>
        SelectedChangesGroupInfo ICheckinViewMenuOperations.GetSelectedChangesGroupInfo() { return mSelection; }
        void ICheckinViewMenuOperations.UndoChanges() { }
        void ICheckinViewMenuOperations.Checkout() { }
        void ICheckinViewMenuOperations.Delete() { }
        void ICheckinViewMenuOperations.CopyFilePath(bool relativePath) { }
        void ICheckinViewMenuOperations.Diff() { }
        void IChangelistMenuOperations.Checkin() { }
        void IChangelistMenuOperations.Shelve() { }
        void IChangelistMenuOperations.Undo() { }
        void IChangelistMenuOperations.CreateNew() { }
        void IChangelistMenuOperations.Edit() { }
        void IChangelistMenuOperations.Delete() { }
        void IChangelistMenuOperations.MoveToNewChangelist(List<ChangeInfo> changes) { }
        void IChangelistMenuOperations.MoveToChangelist(List<ChangeInfo> changes, string targetChangelist) { }
        SelectedChangesGroupInfo IChangelistMenuOperations.GetSelectedChangesGroupInfo() { return mSelection; }
        List<ChangeListInfo> IChangelistMenuOperations.GetSelectedChangelistInfos() { return new List<ChangeListInfo>(); }
        void IExternalToolsMenuOperations.LaunchExternalTool(ExternalTool tool) { }
        WorkspaceInfo IExternalToolsMenuOperations.GetWorkspaceInfo() { return null; }
        ExternalTool.ExternalToolTarget IExternalToolsMenuOperations.GetExternalToolTarget() { return default; }
        void IOpenMenuOperations.Open() { }
        void IOpenMenuOperations.OpenWith() { }
        void IOpenMenuOperations.OpenWithCustom(string exePath, string args) { }
        void IOpenMenuOperations.OpenInExplorer() { }

        /// <summary>
        /// The progress handler adds and removes its panel through these two members, so the list
        /// reflects which panels are shown.
        /// </summary>
        void ProgressOperationHandler.IProgressContainer.AddProgressPanel(Panel panel)
        {
            mProgressPanels.Add(panel);
        }

        void ProgressOperationHandler.IProgressContainer.RemoveProgressPanel(Panel panel)
        {
            mProgressPanels.Remove(panel);
        }

        void IFilesFilterPatternsMenuOperations.AddFilesFilterPatterns(
            FilterTypes type, FilterActions action, FilterOperationType operation)
        {
            // Records the three enum values as one space-separated string, for example Ignore
            // Extension Add.
            mAddedPattern = string.Join(" ", type, action, operation);
        }

        /// <summary>
        /// Switches with the given shelve questioner builder and a fresh Questioners for conflicts,
        /// which cancels any conflict question.
        /// </summary>
        bool Switch(WorkspaceInfo wkInfo, string branchName, IShelvePendingChangesQuestionerBuilder questioner)
        {
            return SwitchAndShelveOperation.SwitchToBranch(
                wkInfo, branchName, questioner, new Questioners(), null);
        }

        /// <summary>
        /// Switches with one Questioners answering both the shelve and the conflict questions, so
        /// the test can read what it was asked.
        /// </summary>
        bool Switch(WorkspaceInfo wkInfo, string branchName, Questioners questioners)
        {
            return SwitchAndShelveOperation.SwitchToBranch(wkInfo, branchName, questioners, questioners, null);
        }

        /// <summary>
        /// Every call uses repository game and workspace game_wk, writes content to a.txt, checks
        /// it in and creates /main/task from /main.
        /// </summary>
        WorkspaceInfo CreateWorkspace(string content)
        {
            RepositorySpec repSpec = Plastic.API.CreateRepository("localhost:8087", "game").GetRepSpec();
            WorkspaceInfo result = Plastic.API.CreateWorkspace("game_wk", Path.Combine(TempDir, "game_wk"), repSpec);
            File.WriteAllText(FilePath(result), content);
            Store.Open().Checkin(result, new[] { FilePath(result) }, "first");
            Store.Open().CreateBranch(repSpec, "/main", "task", "task work");
            return result;
        }

        static string FilePath(WorkspaceInfo wkInfo)
        {
            return Path.Combine(wkInfo.ClientPath, "a.txt");
        }

        readonly List<Panel> mProgressPanels = new List<Panel>();
        SelectedChangesGroupInfo mSelection;
        string mAddedPattern;

        /// <summary>
        /// Answers switch questions with no UI: both builders return this same object, it declines
        /// to shelve pending changes, and it cancels any apply-with-conflicts question after
        /// storing the destination it was given.
        /// </summary>
        class Questioners :
            IShelvePendingChangesQuestionerBuilder, IShelvePendingChangesQuestioner,
            IApplyShelveWithConflictsQuestionerBuilder, IApplyShelveWithConflictsQuestioner
        {
            internal string ConflictsDstObject { get; private set; }

            IShelvePendingChangesQuestioner IShelvePendingChangesQuestionerBuilder.Get()
            {
                return this;
            }

            ShelvePendingChangesAction IShelvePendingChangesQuestioner.ShelvePendingChanges(
                string srcObject, string dstObject, bool canBringPendingChanges, bool warnOverwriteExistingShelves)
            {
                return ShelvePendingChangesAction.DoNotShelve;
            }

            IApplyShelveWithConflictsQuestioner IApplyShelveWithConflictsQuestionerBuilder.Get()
            {
                return this;
            }

            ApplyShelveWithConflictsAction IApplyShelveWithConflictsQuestioner.ApplyShelveWithConflicts(
                string dstObject, long shelvesetId)
            {
                ConflictsDstObject = dstObject;
                return ApplyShelveWithConflictsAction.Cancel;
            }
        }
    }
}
