/*
 * Shows a labelled text input dialog prefilled with the workspace's current name, and returns the
 * entered name with a flag telling whether the user confirmed. Validation runs inside the dialog:
 * the callback builds rename data from the typed text and passes it, with the closer and progress
 * controls, to WorkspaceRenameValidation.AsyncValidation. Any exception goes to the exceptions
 * handler and yields default rename data.
 */
using System;
using System.Threading.Tasks;

using Avalonia.Controls;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Home.Workspaces;

using PlasticAvalonia.Ui;
using AppUiFramework;
using Codice.CM.Common;
using Codice.Client.Common.Threading;

namespace PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces.Dialogs
{
    internal class RenameWorkspaceDialog
    {
        internal static async Task<WorkspaceRenameData> RenameWorkspaceAsync(
            WorkspaceInfo wkInfo,
            Window window)
        {
            try
            {
                using (InputTextDialog dialog = new InputTextDialog(
                           DIALOG_WIDTH, HORIZONTAL_ALIGNMENT,
                           PlasticLocalization.GetString(PlasticLocalization.Name.RenameWorkspaceDialogTitle),
                           PlasticLocalization.GetString(PlasticLocalization.Name.RenameWorkspaceLabel),
                           PlasticLocalization.GetString(PlasticLocalization.Name.RenameButton),
                           null,
                           wkInfo.Name,
                           (text, closer, progressControls) =>
                               {
                                   WorkspaceRenameData renameWkData = new WorkspaceRenameData(wkInfo, text);
                                   WorkspaceRenameValidation.AsyncValidation(renameWkData, closer, progressControls);
                               }))
                {
                    DialogResult result = await dialog.ShowDialog<DialogResult>(window);

                    // Rename data is built from the final text whether or not the user confirmed,
                    // so callers must check Result. The text is read before the dialog is
                    // disposed.
                    return new WorkspaceRenameData(wkInfo, dialog.NameEntry.Text)
                    {
                        Result = result == DialogResult.Ok
                    };
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
                return new WorkspaceRenameData();
            }
        }

        const int DIALOG_WIDTH = 600;
        const int HORIZONTAL_ALIGNMENT = 100;
    }
}
