using System.Collections.Generic;

using AppUiFramework;

using Avalonia.Controls;

using Codice.CM.Common.Checkin.Partial;

using PlasticGui;
using PlasticGui.WorkspaceWindow;

using GluonGui.Dialog;

namespace GluonAvalonia.WorkspaceWindow.Views.Checkin.Dialogs
{
    /// <summary>
    /// Shows the conflicts dialog for the checkin operation, modal to the given window.
    /// </summary>
    internal class LaunchCheckinConflictsDialog :
        GluonGui.WorkspaceWindow.Views.Checkin.Operations
            .CheckinUIOperation.ICheckinConflictsDialog
    {
        internal LaunchCheckinConflictsDialog(Avalonia.Controls.Window window)
        {
            mWindow = window;
        }

        Result GluonGui.WorkspaceWindow.Views.Checkin.Operations
            .CheckinUIOperation.ICheckinConflictsDialog.Show(
                IList<CheckinConflict> conflicts,
                PlasticLocalization.Name dialogTitle,
                PlasticLocalization.Name dialogExplanation,
                PlasticLocalization.Name okButtonCaption)
        {
            // The dialog is disposed once Show returns, whatever the user chose.
            using (CheckinConflictsDialog dialog = new CheckinConflictsDialog(
                conflicts, dialogTitle, dialogExplanation, okButtonCaption))
            {
                DialogResult result = dialog.ShowDialogSync<DialogResult>(mWindow);

                // Any result other than Ok, such as closing the window, is reported as Cancel.
                return result == DialogResult.Ok ? Result.Ok : Result.Cancel;
            }
        }

        readonly Avalonia.Controls.Window mWindow;
    }
}
