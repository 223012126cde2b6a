/*
 * Checks the workspace rename dialog. RenameWorkspaceAsync opens an InputTextDialog owned by the
 * window, and Submit types a name, clicks OK and pumps jobs until an error appears in the
 * notification label or the dialog hides. A blank name and a name already used by a second
 * workspace are refused, and " game_wk2 " is accepted with its spaces trimmed.
 */
using System.IO;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;

using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Home.Workspaces;

using PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces.Dialogs;
using PlasticAvalonia.Ui;

using Xunit;

namespace Gluon.Tests
{
    public class InputTextDialogTests : TempConfigDir
    {
        [AvaloniaFact]
        public void RenameRefusesAnEmptyOrTakenNameAndReturnsTheTypedOne()
        {
            RepositorySpec repSpec = Plastic.API.CreateRepository("localhost:8087", "game").GetRepSpec();
            WorkspaceInfo wkInfo = Plastic.API.CreateWorkspace("game_wk", Path.Combine(TempDir, "a"), repSpec);
            Plastic.API.CreateWorkspace("taken", Path.Combine(TempDir, "b"), repSpec);
            Window owner = Ui.ShowOwner();

            Task<WorkspaceRenameData> renamed = RenameWorkspaceDialog.RenameWorkspaceAsync(wkInfo, owner);
            // The owner is fresh, so the dialog is its only owned window.
            InputTextDialog dialog = (InputTextDialog)owner.OwnedWindows[0];

            string emptyError = Submit(dialog, "   ");
            string takenError = Submit(dialog, "taken");
            Submit(dialog, " game_wk2 ");
            Ui.RunJobsUntil(() => renamed.IsCompleted);

            Assert.Contains("empty", emptyError);
            Assert.Contains("already", takenError);
            Assert.True(renamed.Result.Result);
            Assert.Equal("game_wk2", renamed.Result.NewName);
        }

        /// <summary>
        /// The label is cleared first so the previous attempt's error cannot satisfy the wait. The
        /// returned text is empty when the name was accepted and the dialog closed.
        /// </summary>
        static string Submit(InputTextDialog dialog, string name)
        {
            dialog.NotificationLabel.Text = string.Empty;
            dialog.NameEntry.Text = name;
            Ui.Click(dialog.OkButton);
            Ui.RunJobsUntil(() => !string.IsNullOrEmpty(dialog.NotificationLabel.Text) || !dialog.IsVisible);
            return dialog.NotificationLabel.Text;
        }
    }
}
