/*
 * Checks PreferencesWindow pages under headless Avalonia. Open starts ShowAsync without awaiting
 * it, runs pending dispatcher jobs once, and takes the window that appears after the owner's
 * earlier owned windows, so a second Open on the same owner finds the new window. Tests change
 * controls on the active view, press OK or Cancel, then check ClientConfig, PlasticGuiConfig or
 * client.conf in ConfigDir.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;

using AppUiFramework.DataGrid;

using Codice.Client.Common;
using Codice.Client.Common.WebApi;
using Codice.CM.Common;

using PlasticGui;

using PlasticAvalonia.Preferences;

using Xunit;

namespace Gluon.Tests
{
    public class PreferencesWindowTests : TempConfigDir
    {
        [AvaloniaFact]
        public void OkSavesTheOtherOptionsInTheConfigFilesAndTheWindowReadsThemBack()
        {
            Window owner = Ui.ShowOwner();
            PreferencesWindow window = Open(owner, PreferencesToolbarArea.TabItem.OtherOptions);
            OtherOptionsView view = (OtherOptionsView)window.ActiveView;

            view.ReadOnlyAfterCiUpdateCheck.IsChecked = true;
            view.HandleMetaFilesCheck.IsChecked = true;
            // OK stores the read-only option in the client config and the meta files option in the
            // GUI config.
            Ui.Click(window.OkButton);

            Assert.True(ClientConfig.Get().GetClientConfigData().GetKeepFilesAsReadOnly());
            Assert.True(PlasticGuiConfig.Get().Configuration.HandleMetaFiles);
            // The file on disk must hold the saved value, not only the in-memory configuration.
            Assert.Contains("KeepFilesAsReadOnly\": true", File.ReadAllText(Path.Combine(ConfigDir, "client.conf")));

            // Reopening on the same owner shows that the window reads the stored values back.
            PreferencesWindow reopened = Open(owner, PreferencesToolbarArea.TabItem.OtherOptions);
            OtherOptionsView reopenedView = (OtherOptionsView)reopened.ActiveView;
            Assert.True(reopenedView.ReadOnlyAfterCiUpdateCheck.IsChecked);
            Assert.True(reopenedView.HandleMetaFilesCheck.IsChecked);
            reopened.Close();
        }

        [AvaloniaFact]
        public void CancelKeepsTheSavedValues()
        {
            Window owner = Ui.ShowOwner();
            PreferencesWindow window = Open(owner, PreferencesToolbarArea.TabItem.ShelvesOptions);
            ShelveAndSwitchOptionsView view = (ShelveAndSwitchOptionsView)window.ActiveView;

            // Another switch action is chosen and then discarded with Cancel, so the stored action
            // stays ShowMessage.
            view.SwitchActionGroup.RadioButtons[3].IsChecked = true;
            Ui.Click(Ui.ButtonWith(window, PlasticLocalization.GetString(PlasticLocalization.Name.MsgBoxCancel)));

            Assert.False(window.IsVisible);
            Assert.Equal(UserAction.ShowMessage, ClientConfig.Get().GetPendingChangesOnSwitchAction());
        }

        [AvaloniaFact]
        public void AToolWhoseProgramDoesNotExistIsRefusedAndOneThatExistsIsSaved()
        {
            // An empty file in TempDir is enough to count as an existing program.
            string program = Path.Combine(TempDir, "difftool");
            File.WriteAllText(program, string.Empty);

            Window owner = Ui.ShowOwner();
            PreferencesWindow window = Open(owner, PreferencesToolbarArea.TabItem.DiffTools);
            ToolsView view = (ToolsView)window.ActiveView;

            DataGridOperations.SelectRow(view.Table, 0);
            // A command whose program path does not exist is refused with a notification, and
            // nothing is written, so DiffTools stays null.
            view.ToolCommand.Text = "/no/such/difftool \"@sourcefile\"";
            Ui.Click(view.SaveToolButton);

            Assert.NotEmpty(view.ToolNotification.Text);
            Assert.Null(ClientConfig.Get().GetClientConfigData().DiffTools);

            // The same row is then given an existing program, and OK saves it as the first command
            // of the first tool entry.
            view.ToolCommand.Text = program + " \"@sourcefile\" \"@destinationfile\"";
            Ui.Click(window.OkButton);

            Assert.Equal(
                program + " \"@sourcefile\" \"@destinationfile\"",
                ClientConfig.Get().GetClientConfigData().DiffTools[0].Tools[0]);
        }

        [AvaloniaFact]
        public void ToolsKeepTheOrderTheUserGivesThem()
        {
            Window owner = Ui.ShowOwner();
            PreferencesWindow window = Open(owner, PreferencesToolbarArea.TabItem.MergeTools);
            ToolsView view = (ToolsView)window.ActiveView;

            // Add appends a ".ext" row after the "*" row, and Up moves it to the top, so the new
            // row must be the selected one.
            Ui.Click(view.AddButton);
            Assert.Equal(new[] { "*", ".ext" }, ShownExtensions(view));

            Ui.Click(view.UpButton);
            Assert.Equal(new[] { ".ext", "*" }, ShownExtensions(view));
            Ui.Click(window.OkButton);

            // The saved list keeps the order shown in the table.
            List<ToolData> tools = ClientConfig.Get().GetClientConfigData().MergeTools;
            Assert.Equal(new[] { ".ext", "*" }, tools.Select(tool => tool.FileExtensions));
        }

        [AvaloniaFact]
        public void TheIssueTrackersPageWorksOnTheLastOpenedWorkspace()
        {
            RepositorySpec repSpec = Plastic.API.CreateRepository("localhost:8087", "game").GetRepSpec();
            WorkspaceInfo wkInfo = Plastic.API.CreateWorkspace("game_wk", Path.Combine(TempDir, "game_wk"), repSpec);
            // The issue trackers page needs a workspace, and it takes the last opened one saved
            // here, so the "no workspace" text must not appear and its radio buttons must be
            // present.
            Plastic.ConfigAPI.SaveLastOpenedWorkspace(wkInfo.ClientPath);

            PreferencesWindow window = Open(Ui.ShowOwner(), PreferencesToolbarArea.TabItem.IssueTrackers);

            Assert.DoesNotContain(
                PlasticLocalization.GetString(PlasticLocalization.Name.NoWorkspaceLoaded),
                Ui.Descendants<TextBlock>(window.ActiveView).Select(text => text.Text));
            Assert.NotEmpty(Ui.Descendants<RadioButton>(window.ActiveView));
            window.Close();
        }

        /// <summary>
        /// Reads the FileExtensions of each table row's ToolData model in row order.
        /// </summary>
        static string[] ShownExtensions(ToolsView view)
        {
            return Enumerable.Range(0, view.Table.Rows.Count)
                .Select(row => ((ToolData)view.Table.Rows[row].Model).FileExtensions)
                .ToArray();
        }

        static PreferencesWindow Open(Window owner, PreferencesToolbarArea.TabItem tab)
        {
            // The count before opening is the index the new window takes in OwnedWindows.
            int shownWindows = owner.OwnedWindows.Count;

            PreferencesWindow.ShowAsync(new PlasticWebRestApi(), PlasticFlavor.Gluon, tab, owner, null, null);
            Dispatcher.UIThread.RunJobs();

            return (PreferencesWindow)owner.OwnedWindows[shownWindows];
        }
    }
}
