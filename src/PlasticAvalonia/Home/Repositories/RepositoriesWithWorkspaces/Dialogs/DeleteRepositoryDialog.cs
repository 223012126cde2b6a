/*
 * Asks the user to confirm deleting one or more repositories by typing a required confirmation
 * text. The Delete button starts disabled and is enabled only while the text box content exactly
 * equals that text. Delete closes the dialog with Ok and Cancel closes it with Cancel.
 * UserConfirmsDelete shows the dialog modally, disposes it afterwards to detach its handlers, and
 * returns true only for Ok. Any exception goes to the exceptions handler and counts as not
 * confirmed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using AppUiFramework.Threading;

using Codice.Client.Common.Threading;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Home.Repositories;

namespace PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces.Dialogs
{
    internal class DeleteRepositoryDialog : PlasticDialog, IDisposable
    {
        internal TextBox RepNameEntry { get { return mRepNameEntry; } }
        internal Button OKButton { get { return mDeleteButton; } }
        internal Button CancelButton { get { return mCancelButton; } }

        internal static async Task<bool> UserConfirmsDelete(
            Window window, IList<string> repositoryNames)
        {
            try
            {
                using (DeleteRepositoryDialog dialog =
                       new DeleteRepositoryDialog(repositoryNames))
                {
                    // Any result other than Ok, including a dialog closed without pressing a
                    // button, yields false.
                    return await dialog.ShowDialog<DialogResult>(window) == DialogResult.Ok;
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Detaches every handler attached in BuildComponents and CreateConfirmationArea; it runs
        /// at the end of the using block in UserConfirmsDelete.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mDeleteButton,
                new EventHandler<RoutedEventArgs>(DeleteButton_Clicked));
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton,
                new EventHandler<RoutedEventArgs>(CancelButton_Clicked));

            mEventExceptionsCatcher.UnsetObservableTextProperty(
                mRepNameEntry, RepNameEntry_Changed);
        }

        internal DeleteRepositoryDialog(IList<string> repositoryNames)
        {
            mRepositoryNames = repositoryNames;

            Title = DeleteRepositoryDialogStrings.GetTitleLabel();
            Width = DIALOG_WIDTH;

            BuildComponents(repositoryNames);
            // Focus is requested on the confirmation box so typing can start at once; the call is
            // not awaited.
            mRepNameEntry.FocusAsync();
        }

        void DeleteButton_Clicked(object sender, EventArgs e)
        {
            Close(DialogResult.Ok);
        }

        void CancelButton_Clicked(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        void RepNameEntry_Changed(string text)
        {
            // The text watcher is attached in CreateConfirmationArea, before BuildComponents
            // creates the Delete button. A text notification arriving in that window must not
            // touch the button.
            if (mDeleteButton == null)
                return;

            // The comparison is exact, so case and whitespace count. For example, with a required
            // text of "repo", typing "Repo" or "repo " keeps Delete disabled.
            mDeleteButton.IsEnabled = text ==
                DeleteRepositoryDialogStrings.GetRequiredConfirmationText(mRepositoryNames);
        }

        void BuildComponents(IList<string> repositoryNames)
        {
            SetTitle(DeleteRepositoryDialogStrings.GetTitleLabel());
            SetExplanation(DeleteRepositoryDialogStrings.GetWarningLabel(repositoryNames));

            AddComponents(
                CreateCannotUndoArea(),
                CreateConfirmationArea(repositoryNames));

            mDeleteButton = ControlBuilder.Buttons.CreateDangerButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.DeleteButton));
            // IsDefault lets the Enter key trigger the button, which stays disabled until the
            // typed text matches.
            mDeleteButton.IsDefault = true;

            mEventExceptionsCatcher.SetClickEvent(mDeleteButton,
                new EventHandler<RoutedEventArgs>(DeleteButton_Clicked));

            // The entry starts empty, so Delete starts disabled until RepNameEntry_Changed sees a
            // match.
            mDeleteButton.IsEnabled = false;

            mCancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            // IsCancel lets the Escape key trigger Cancel.
            mCancelButton.IsCancel = true;

            mEventExceptionsCatcher.SetClickEvent(mCancelButton,
                new EventHandler<RoutedEventArgs>(CancelButton_Clicked));

            AddButtons(mDeleteButton, mCancelButton, null);
        }

        Panel CreateCannotUndoArea()
        {
            var cannotUndo = ControlBuilder.TextBlocks.CreateMultilineTextBlock(
                DeleteRepositoryDialogStrings.GetCannotUndoLabel());
            cannotUndo.FontWeight = Avalonia.Media.FontWeight.Bold;
            return EntriesPacker.CreateVPanel(cannotUndo);
        }

        Panel CreateConfirmationArea(IList<string> repositoryNames)
        {
            mRepNameEntry = ControlBuilder.TextBoxes.CreateTextBox();
            // The watermark shows the exact text the user must type.
            mRepNameEntry.Watermark = DeleteRepositoryDialogStrings.GetRequiredConfirmationText(repositoryNames);

            mEventExceptionsCatcher.SetObservableTextProperty(mRepNameEntry, RepNameEntry_Changed);

            return EntriesPacker.CreateEntriesHPanel(
                DESCRIPTION_ALIGNMENT,
                ControlBuilder.TextBlocks.CreateMultilineTextBlock(
                    DeleteRepositoryDialogStrings.GetConfirmDeleteLabel(repositoryNames)),
                mRepNameEntry);
        }

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        IList<string> mRepositoryNames;
        TextBox mRepNameEntry;
        Button mDeleteButton;
        Button mCancelButton;

        const int DESCRIPTION_ALIGNMENT = 300;
        const int DIALOG_WIDTH = 650;
    }
}
