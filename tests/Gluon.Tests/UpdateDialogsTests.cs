using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;

using AppUiFramework.Controls.DialogHostAvalonia;
using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.LocalStore;
using PlasticGui;
using PlasticGui.SwitchAndShelve;
using PlasticGui.WorkspaceWindow.Update;

using PlasticAvalonia.WorkspaceWindow.Views.Update;

using Xunit;

namespace Gluon.Tests
{
    public class UpdateDialogsTests : TempConfigDir
    {
        [AvaloniaFact]
        public void UpdateReportListsTheFailedPathsAndForcedUpdateWritesThem()
        {
            WorkspaceInfo wkInfo = CreateWorkspace("one");
            File.WriteAllText(FilePath(wkInfo), "mine");
            File.SetAttributes(FilePath(wkInfo), FileAttributes.ReadOnly);
            List<ReportLine> lines = WorkspaceUpdate.UpdatePaths(wkInfo, new[] { FilePath(wkInfo) }, UpdateFlags.None);
            Window owner = Ui.ShowOwner();

            ((IUpdateReport)new UpdateReport(owner)).Show(wkInfo, lines);
            Ui.RunJobsUntil(() => owner.OwnedWindows.Count > 0);
            UpdateReportDialog dialog = (UpdateReportDialog)owner.OwnedWindows[0];

            Assert.Single(dialog.Table.Rows);
            Assert.Contains(Ui.Descendants<TextBox>(dialog), box => box.Text.Contains("a.txt is read-only"));

            dialog.SelectAllCheckBox.IsChecked = true;
            dialog.SelectAllCheckBox.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Ui.Click(dialog.UpdateForcedButton);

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
            Ui.WhenDialogShown(owner, dialog => Ui.Click(Ui.ButtonWith(
                dialog, PlasticLocalization.GetString(PlasticLocalization.Name.SwitchButton))));

            Assert.True(Switch(wkInfo, "/main/task", new ShelvePendingChangesQuestionerBuilder(owner)));

            Assert.Equal("one", File.ReadAllText(FilePath(wkInfo)));
            Assert.Single(Store.Open().GetShelves(Plastic.API.GetRepositorySpec(wkInfo)));

            Assert.True(Switch(wkInfo, "/main", null));

            Assert.Equal("mine", File.ReadAllText(FilePath(wkInfo)));
            Assert.Empty(Store.Open().GetShelves(Plastic.API.GetRepositorySpec(wkInfo)));
        }

        [AvaloniaFact]
        public void AFileChangedOnBothSidesIsAskedAsAConflict()
        {
            WorkspaceInfo wkInfo = CreateWorkspace("one");
            Store.Open().SwitchToBranch(wkInfo, "/main/task");
            File.WriteAllText(FilePath(wkInfo), "task");
            Store.Open().Checkin(wkInfo, new[] { FilePath(wkInfo) }, "task change");
            Store.Open().SwitchToBranch(wkInfo, "/main");
            File.WriteAllText(FilePath(wkInfo), "mine");
            SwitchAndShelveSetting.Save(true);
            Questioners questioners = new Questioners();

            Assert.False(Switch(wkInfo, "/main/task", questioners));

            Assert.Equal("/main/task", questioners.ConflictsDstObject);
            Assert.Equal("task", File.ReadAllText(FilePath(wkInfo)));
        }

        [AvaloniaFact]
        public void TheFeaturePromptsChoiceIsSaved()
        {
            WorkspaceInfo wkInfo = CreateWorkspace("one");
            File.WriteAllText(FilePath(wkInfo), "mine");
            DialogHost dialogHost = new DialogHost();
            dialogHost.Content = new TextBlock();
            new Window { Content = dialogHost }.Show();
            Ui.When(() => dialogHost.Children.Count > 1, () => Ui.Click(Ui.ButtonWith(
                dialogHost, PlasticLocalization.GetString(PlasticLocalization.Name.NoLeave))));

            Assert.True(SwitchAndShelveOperation.SwitchToBranch(
                wkInfo, "/main/task", null, null, new EnableSwitchAndShelveFeature(wkInfo, dialogHost)));

            Assert.False(SwitchAndShelveSetting.IsEnabled());
            Assert.Equal("mine", File.ReadAllText(FilePath(wkInfo)));
        }

        bool Switch(WorkspaceInfo wkInfo, string branchName, IShelvePendingChangesQuestionerBuilder questioner)
        {
            return SwitchAndShelveOperation.SwitchToBranch(
                wkInfo, branchName, questioner, new Questioners(), null);
        }

        bool Switch(WorkspaceInfo wkInfo, string branchName, Questioners questioners)
        {
            return SwitchAndShelveOperation.SwitchToBranch(wkInfo, branchName, questioners, questioners, null);
        }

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
