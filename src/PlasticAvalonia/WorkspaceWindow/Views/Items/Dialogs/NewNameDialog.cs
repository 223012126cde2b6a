/*
 * Asks the user for a name when creating or renaming an item in a workspace directory, and returns
 * the resulting full workspace path. It wraps the shared InputTextDialog, choosing the title,
 * button and label texts from whether the item is being created and whether it is a directory.
 * Each OK attempt is sent to NewNameValidation together with the dialog closer and progress
 * controls, so validation decides when the dialog closes.
 */
using System.Text;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using PlasticAvalonia.Ui;

using Codice.Client.Common;
using Codice.Client.Common.Threading;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Items;

namespace PlasticAvalonia.WorkspaceWindow.Views.Items.Dialogs
{
    internal class NewNameDialog
    {
        /// <summary>
        /// Returns null when the user does not confirm or when any exception occurs. The exception
        /// is reported through ExceptionsHandler first, so callers cannot tell a failure from a
        /// cancel.
        /// </summary>
        internal static async Task<string> NewNameAsync(
            Window window,
            string parentPath,
            string initialName,
            bool bIsCreation,
            bool bIsDirectory)
        {
            try
            {
                // A newly created item has no previous name, so validation receives an empty old
                // name. Renames pass the current name.
                string oldName = bIsCreation ? string.Empty : initialName;

                using (PlasticAvalonia.Ui.InputTextDialog dialog = new PlasticAvalonia.Ui.InputTextDialog(
                           DIALOG_WIDTH,
                           HORIZONTAL_ALIGNMENT,
                           PlasticLocalization.GetString(NewNameUserInfo.GetTitle(
                               bIsCreation, bIsDirectory)),
                           null,
                           PlasticLocalization.GetString(bIsCreation ?
                               PlasticLocalization.Name.CreateButton :
                               PlasticLocalization.Name.RenameButton),
                           PlasticLocalization.GetString(bIsCreation ?
                               PlasticLocalization.Name.NameLabel :
                               PlasticLocalization.Name.NewNameLabel),
                           initialName,
                           (string text, IPlasticDialogCloser closer, ProgressControlsForDialogs progressControls) =>
                           {
                               NewNameData data = new NewNameData(
                                   oldName, text, parentPath, bIsDirectory);

                               NewNameValidation.AsyncValidation(data, closer, progressControls);
                           }))
                {
                    if (await dialog.ShowDialog<DialogResult>(window) != DialogResult.Ok)
                        return null;

                    // Joins the final text in the name box to the parent path. The returned name
                    // is the text as it stands after the dialog closes.
                    return WorkspacePath.ConcatWorkspacePath(parentPath, dialog.NameEntry.Text);
                }
            }
            catch (System.Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
                return null;
            }
        }

        const int DIALOG_WIDTH = 450;
        const int HORIZONTAL_ALIGNMENT = 100;
    }
}
