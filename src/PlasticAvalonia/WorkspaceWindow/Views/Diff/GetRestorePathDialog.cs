/*
 * Asks where a local file should be restored, using a modal dialog with an editable destination
 * path, a Choose button that opens a save-location picker, and OK, Skip and Cancel buttons.
 * GetRestorePath creates the dialog and shows it synchronously over a parent window. It then reads
 * the text box and maps the dialog result to Selected, Skipped or Cancelled. OK passes the
 * workspace path, the typed path, the dialog and its progress controls to
 * GetRestorePathValidation. Click handlers are attached through an EventExceptionsCatcher while
 * the dialog is built and detached in Dispose, which the using block in GetRestorePath calls once
 * the dialog returns.
 */
using System;
using System.IO;

using Avalonia.Controls;

using AppUiFramework;
using AppUiFramework.Exceptions;

using Codice.Client.Common.Threading;

using PlasticAvalonia.Ui;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Diff;

namespace PlasticAvalonia.WorkspaceWindow.Views.Diff
{
    internal class GetRestorePathDialog : PlasticDialog, IDisposable
    {
        /// <summary>
        /// Detaches the four handlers attached in BuildComponents and CreateNameArea; a handler
        /// added there must have a matching removal here or it stays attached to its button.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mChooseTargetRestorePathButton, ChooseTargetRestorePath_Click);

            mEventExceptionsCatcher.UnsetClickEvent(mOkButton, OkButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mSkipButton, SkipButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Click);
        }

        /// <summary>
        /// The handler is async void, so the catch block is what routes a failure in the picker to
        /// ExceptionsHandler.
        /// </summary>
        async void ChooseTargetRestorePath_Click(object sender, EventArgs args)
        {
            try
            {
                // The picker opens in the folder of the suggested restore path with its file name
                // prefilled; for "docs/readme.txt" it starts in "docs" with "readme.txt".
                var destinationPath = await FileSystemOperation.GetSaveDestinationPath(
                    this,
                    PlasticLocalization.GetString(PlasticLocalization.Name.Destination),
                    Path.GetFileName(mRestorePath),
                    Path.GetDirectoryName(mRestorePath));

                // A null or empty result means no destination was chosen, and the typed path is
                // left unchanged.
                if (string.IsNullOrEmpty(destinationPath))
                    return;

                mRestorePathTextBox.Text = destinationPath;
                mRestorePathTextBox.SelectAll();
                mRestorePathTextBox.Focus();
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        void OkButton_Click(object sender, EventArgs e)
        {
            // OK does not close the dialog itself; it hands the dialog and the progress controls
            // to the validation together with the current text.
            GetRestorePathValidation.Validation(
                mWkPath, GetRestorePathResult(), this, mProgressControls);
        }

        void SkipButton_Click(object sender, EventArgs e)
        {
            // Skip closes the dialog with DialogResult.Shelved, which GetRestorePathResultType
            // turns into Skipped.
            Close(DialogResult.Shelved);
        }

        void CancelButton_Click(object sender, EventArgs e)
        {
            Close(DialogResult.Cancelled);
        }

        GetRestorePathData GetRestorePathResult()
        {
            return new GetRestorePathData(mRestorePathTextBox.Text);
        }

        /// <summary>
        /// Only Ok and Shelved have their own outcomes; any other result is treated as Cancelled.
        /// </summary>
        static GetRestorePathData.ResultType GetRestorePathResultType(DialogResult dialogResult)
        {
            switch (dialogResult)
            {
                case DialogResult.Ok:
                    return GetRestorePathData.ResultType.Selected;
                case DialogResult.Shelved:
                    return GetRestorePathData.ResultType.Skipped;
                default:
                    return GetRestorePathData.ResultType.Cancelled;
            }
        }

        internal static GetRestorePathData GetRestorePath(
            string wkPath, string restorePath, string explanation, bool showSkipButton, Window parent)
        {
            using (GetRestorePathDialog dlg = new GetRestorePathDialog(
                wkPath,
                restorePath,
                explanation,
                showSkipButton))
            {
                DialogResult result = dlg.ShowDialogSync<DialogResult>(parent);
                // The text box is read even after Cancel or Skip, so the returned data always
                // carries the last path shown, and only Result tells whether it was chosen.
                GetRestorePathData restorePathData = dlg.GetRestorePathResult();
                restorePathData.Result = GetRestorePathResultType(result);
                return restorePathData;
            }
        }

        GetRestorePathDialog(
            string wkPath, string restorePath, string explanation, bool showSkipButton)
        {
            Title = PlasticLocalization.GetString(PlasticLocalization.Name.Restore);

            mWkPath = wkPath;
            mRestorePath = restorePath;

            // Components are built after both paths are stored, because the heading and the text
            // box are filled from mRestorePath.
            BuildComponents(explanation, showSkipButton);
            Width = DIALOG_WIDTH;
        }

        void BuildComponents(string explanation, bool showSkipButton)
        {
            // The heading shows only the file-name part of the restore path.
            SetTitle(string.Format(
                PlasticLocalization.GetString(PlasticLocalization.Name.YourLocalFile),
                Path.GetFileName(mRestorePath)));
            SetExplanation(explanation);

            AddComponents(
                CreateNameArea(
                    HORIZONTAL_ALIGNMENT,
                    mRestorePath,
                    PlasticLocalization.GetString(PlasticLocalization.Name.Destination)));

            ValidationArea validationArea = new ValidationArea();
            AddLeftPanelInButtonsArea(validationArea);
            mOkButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ButtonOk));
            mOkButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(mOkButton, OkButton_Click);

            mSkipButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ButtonSkip));
            // The Skip button is always created and wired up, but stays hidden when showSkipButton
            // is false.
            mSkipButton.IsVisible = showSkipButton;
            mEventExceptionsCatcher.SetClickEvent(mSkipButton, SkipButton_Click);

            mCancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ButtonCancel));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Click);

            AddButtons(mOkButton, mCancelButton, mSkipButton);

            // The validation area's progress bar and label are combined with all three action
            // buttons into the object that OK hands to the validation.
            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label,
                mOkButton,
                mSkipButton,
                mCancelButton);
        }

        Panel CreateNameArea(
            int horizontalAlignment,
            string defaultTextBoxValue,
            string textBoxLabel)
        {
            mChooseTargetRestorePathButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.Choose));
            mEventExceptionsCatcher.SetClickEvent(
                mChooseTargetRestorePathButton, ChooseTargetRestorePath_Click);

            mRestorePathTextBox = ControlBuilder.TextBoxes.CreateTextBox();
            // The box starts with the full suggested restore path, which can be edited directly or
            // replaced through Choose.
            mRestorePathTextBox.Text = defaultTextBoxValue;

            return EntriesPacker.CreateEntriesHPanel(
                horizontalAlignment,
                ControlBuilder.TextBlocks.CreateTextBlock(textBoxLabel),
                mRestorePathTextBox,
                mChooseTargetRestorePathButton);
        }

        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();

        ProgressControlsForDialogs mProgressControls;
        Button mOkButton;
        Button mSkipButton;
        Button mCancelButton;
        Button mChooseTargetRestorePathButton;
        TextBox mRestorePathTextBox;
        string mRestorePath;
        string mWkPath;

        const int DIALOG_WIDTH = 600;
        const int HORIZONTAL_ALIGNMENT = 100;
    }
}
