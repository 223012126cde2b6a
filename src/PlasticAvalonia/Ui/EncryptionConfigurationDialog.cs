/*
 * Asks for an encryption password for one server in a modal dialog and returns it already
 * encrypted. RequestEncryptionPassword shows the dialog synchronously and builds the data after it
 * closes. It sets Result only for OK. OK starts an asynchronous validation with the progress
 * controls, while Cancel closes directly. The password is trimmed before CryptoServices encrypts
 * it, so the returned data never holds the typed text. Dispose detaches the two button handlers
 * attached in BuildComponents.
 */
using System;

using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Exceptions;

using Codice.Client.Common;
using Codice.Utils;

using PlasticGui;

namespace PlasticAvalonia.Ui
{
    internal class EncryptionConfigurationDialog : PlasticDialog, IDisposable
    {
        internal static EncryptionConfigurationDialogData RequestEncryptionPassword(
            string server, Window window)
        {
            using (EncryptionConfigurationDialog dialog = new EncryptionConfigurationDialog(server))
            {
                // ShowDialogSync blocks the caller until the dialog closes, unlike the awaited
                // ShowDialog used elsewhere.
                DialogResult dialogResult = dialog.ShowDialogSync<DialogResult>(window);

                // The data is built even after Cancel, so callers must check Result before using
                // the password.
                EncryptionConfigurationDialogData result =
                    dialog.BuildEncryptionConfigurationData();

                result.Result = dialogResult == DialogResult.Ok;
                return result;
            }
        }

        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mOkButton, OkButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Clicked);
        }

        /// <summary>
        /// Initialized before the constructor body runs, so BuildComponents can attach handlers
        /// through it.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        EncryptionConfigurationDialog(string server)
        {
            Title = PlasticLocalization.GetString(
                PlasticLocalization.Name.EncryptionConfirmationDialogTitle);

            Width = DIALOG_WIDTH;

            BuildComponents(server);
        }

        void OkButton_Clicked(object sender, EventArgs e)
        {
            EncryptionConfigurationDialogValidation.AsyncValidation(
                BuildEncryptionConfigurationData(), this, mProgressControls);
        }

        void CancelButton_Clicked(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        void BuildComponents(string server)
        {
            SetTitle(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.EncryptionConfirmationDialogTitle));

            // The display form of the server appears in both the explanation and the note.
            string displayServer = ResolveServer.ToDisplayString(server);

            SetExplanation(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.EncryptionConfirmationDialogExplain, displayServer));


            TextBlock passwordLabel = AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.EncryptionConfirmationDialogEncryptPassword));

            TextBlock noteMessage = AppUiFramework.ControlBuilder.TextBlocks.CreateMultilineTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.EncryptionConfirmationDialogPreservePasswordNote, displayServer));

            mPasswordTextField = AppUiFramework.ControlBuilder.TextBoxes.CreatePasswordTextBox();

            AddComponents(passwordLabel, mPasswordTextField, noteMessage);

            ValidationArea validationArea = new ValidationArea();
            AddLeftPanelInButtonsArea(validationArea);

            mOkButton = AppUiFramework.ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.OkButton));
            mOkButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(mOkButton, OkButton_Clicked);

            mCancelButton = AppUiFramework.ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.Cancel));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Clicked);

            AddButtons(mOkButton, mCancelButton, null);

            // Both OK and Cancel are in the control list given to the progress controls, unlike
            // the drag-and-drop dialog, which lists only its Create button.
            mProgressControls = new ProgressControlsForDialogs(
                    validationArea.Progress,
                    validationArea.Label,
                    new Control[] { mOkButton, mCancelButton });
        }

        EncryptionConfigurationDialogData BuildEncryptionConfigurationData()
        {
            // Surrounding whitespace is trimmed first, so "  secret " and "secret" encrypt to the
            // same value.
            return new EncryptionConfigurationDialogData(
                CryptoServices.GetEncryptedPassword(mPasswordTextField.Text.Trim()));
        }

        ProgressControlsForDialogs mProgressControls;

        TextBox mPasswordTextField;
        Button mOkButton;
        Button mCancelButton;

        const int DIALOG_WIDTH = 600;
    }
}
