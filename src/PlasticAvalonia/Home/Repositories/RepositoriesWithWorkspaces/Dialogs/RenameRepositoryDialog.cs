/*
 * Shows a text input dialog prefilled with the repository's current name, and returns the entered
 * name with a flag telling whether the user confirmed. Validation runs inside the dialog: the
 * callback builds rename data from the typed text and hands it, with the dialog's closer and
 * progress controls, to RepositoryRenameValidation.AsyncValidation. Any exception goes to the
 * exceptions handler and yields default rename data.
 */
using System;
using System.Threading.Tasks;

using Avalonia.Controls;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Home.Repositories;

using PlasticAvalonia.Ui;
using AppUiFramework;
using Codice.Client.Common.Threading;
using Codice.CM.Common;

namespace PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces.Dialogs
{
    internal class RenameRepositoryDialog
    {
        internal static async Task<RepositoryRenameData> RenameRepositoryAsync(
            RepositoryInfo repInfo,
            Window window)
        {
            try
            {
                using (InputTextDialog dialog = new InputTextDialog(
                           DIALOG_WIDTH, HORIZONTAL_ALIGNMENT,
                           PlasticLocalization.GetString(PlasticLocalization.Name.RenameRepositoryDialogTitle),
                           null,
                           PlasticLocalization.GetString(PlasticLocalization.Name.RenameButton),
                           null,
                           repInfo.Name,
                           (text, closer, progressControls) =>
                               {
                                   RepositoryRenameData renameReposData = new RepositoryRenameData(repInfo, text);
                                   RepositoryRenameValidation.AsyncValidation(
                                       renameReposData, closer, progressControls);
                               }))
                {
                    DialogResult result = await dialog.ShowDialog<DialogResult>(window);

                    // Rename data is built from the final text even after a cancel, so callers
                    // must check Result. The text is read before the using block disposes the
                    // dialog.
                    return new RepositoryRenameData(repInfo, dialog.NameEntry.Text)
                    {
                        Result = result == DialogResult.Ok
                    };
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
                return new RepositoryRenameData();
            }
        }

        const int DIALOG_WIDTH = 600;
        const int HORIZONTAL_ALIGNMENT = 100;
    }
}
