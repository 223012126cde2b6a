/*
 * A modal dialog that both creates and edits an attribute. A null AttributeInfo means create.
 * Otherwise the name and comment fields are prefilled, and the title, explanation and OK label
 * switch to the edit wording. The static entry points build a dialog, await ShowDialog on the
 * owner window, and then read the text fields into an AttributeData. Its Result is true only when
 * the dialog closed with OK. Any exception goes to ExceptionsHandler and yields
 * default(AttributeData). Clicking OK starts AttributeDataValidation instead of closing, while
 * Cancel closes with Cancel. Disposal detaches the click handlers attached in BuildComponents.
 */
using System;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Interactivity;

using Codice.Client.Common.Threading;
using Codice.CM.Common;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;

using PlasticAvalonia.Ui;
using PlasticGui;
using PlasticGui.WorkspaceWindow.QueryViews.Attributes;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Attributes
{
    internal class AttributeDataDialog : PlasticDialog, IDisposable
    {
        internal TextBox NameTextField { get { return mAttributeNameTextField; } }
        internal TextBox CommentTextView { get { return mComments; } }
        internal Button OkButton { get { return mOkButton; } }
        internal Button CancelButton { get { return mCancelButton; } }
        internal TextBox NotificationLabel { get { return mProgressControls.NotificationLabel; } }

        internal static async Task<AttributeData> CreateAttributeInWkAsync(
            WorkspaceInfo wkInfo, Window window)
        {
            // Resolves the workspace's repository spec and reuses the repository-level create
            // path.
            return await CreateAttributeInRepoAsync(
                Plastic.API.GetRepositorySpec(wkInfo), window);
        }

        internal static async Task<AttributeData> CreateAttributeInRepoAsync(
            RepositorySpec repSpec, Window window)
        {
            try
            {
                // The using block disposes the dialog through its explicit IDisposable
                // implementation, which detaches its button handlers. This happens only after the
                // fields have been read below.
                using (AttributeDataDialog dialog = new(
                    repSpec, null))
                {
                    DialogResult dialogResult = await dialog.ShowDialog<DialogResult>(
                        window);

                    // Data is read whatever the outcome, so callers must check Result. Any dialog
                    // result other than OK, including a close without a result, sets it to false.
                    AttributeData result = dialog.GetAttributeData();
                    result.Result = dialogResult == DialogResult.OK;

                    return result;
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
                return default(AttributeData);
            }
        }

        internal static async Task<AttributeData> EditAttributeAsync(
            RepositorySpec repSpec, AttributeInfo attributeInfo, Window window)
        {
            try
            {
                // Same flow as create, but passing the existing attribute puts the dialog into
                // edit mode with prefilled fields.
                using (AttributeDataDialog dialog = new(
                    repSpec, attributeInfo))
                {
                    DialogResult dialogResult = await dialog.ShowDialog<DialogResult>(
                        window);

                    AttributeData result = dialog.GetAttributeData();
                    result.Result = dialogResult == DialogResult.OK;

                    return result;
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
                return default(AttributeData);
            }
        }

        /// <summary>
        /// The same catcher instance and handler methods are used in SetClickEvent and
        /// UnsetClickEvent, so each attach in BuildComponents is matched in Dispose.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new();

        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mOkButton,
                OkButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mCancelButton,
                CancelButton_Click);
        }

        private readonly RepositorySpec mRepSpec;
        private readonly AttributeInfo mAttributeInfo;
        /// <summary>
        /// Created last in BuildComponents because it wraps the OK and Cancel buttons and the name
        /// field, which must already exist.
        /// </summary>
        private ProgressControlsForDialogs mProgressControls;
        private TextBox mAttributeNameTextField;
        private TextBox mComments;
        private Button mOkButton;
        private Button mCancelButton;

        private const int DIALOG_WIDTH = 650;
        /// <summary>
        /// Shared first argument for the name, comment and help rows, so the three rows line up.
        /// </summary>
        private const int HORIZONTAL_ALIGNMENT = 150;
        private const int COMMENTS_HEIGHT = 200;

        internal AttributeDataDialog(
            RepositorySpec repSpec,
            AttributeInfo attributeInfo)
        {
            mRepSpec = repSpec;
            mAttributeInfo = attributeInfo;
            Width = DIALOG_WIDTH;

            // Must run before the focus call, since it creates mAttributeNameTextField.
            BuildComponents(mAttributeInfo);

            // Not awaited, as a constructor cannot await; focusing completes on its own.
            mAttributeNameTextField.SelectAllAndFocusAsync();
        }

        /// <summary>
        /// Built from the current text on every call. mAttributeInfo stays null in create mode,
        /// which tells the resulting data which mode produced it.
        /// </summary>
        private AttributeData GetAttributeData()
        {
            return new AttributeData(
                mRepSpec, mAttributeInfo,
                mAttributeNameTextField.Text,
                mComments.Text);
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            // The dialog is not closed here; this handler only passes the current input, the
            // dialog and its progress controls to the asynchronous validation.
            AttributeDataValidation.AsyncValidation(
                GetAttributeData(),
                this,
                mProgressControls);
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        private void BuildComponents(AttributeInfo attributeInfo)
        {
            // A non-null attributeInfo selects every edit variant below: title, explanation,
            // prefilled values and the OK label.
            PlasticLocalization.Name titleKey =
                attributeInfo != null ?
                    PlasticLocalization.Name.EditAttribute :
                    PlasticLocalization.Name.CreateAttribute;
            PlasticLocalization.Name explanationKey =
                attributeInfo != null ?
                    PlasticLocalization.Name.EditAttributeExplanation :
                    PlasticLocalization.Name.CreateAttributeExplanation;

            Title = PlasticLocalization.GetString(titleKey);

            SetTitle(Title);
            // The explanation text is formatted with the repository spec.
            SetExplanation(PlasticLocalization.GetString(explanationKey, mRepSpec));

            AddComponents(
                CreateNameArea(attributeInfo != null ? attributeInfo.Name : null),
                CreateCommentArea(attributeInfo != null ? attributeInfo.Comment : null));

            // Edit mode labels the button Ok; create mode labels it with the create text.
            mOkButton = Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(attributeInfo != null ?
                    PlasticLocalization.Name.Ok : PlasticLocalization.Name.CreateButton));
            // As Avalonia's default button it is clicked by Enter, and the cancel button below by
            // Escape, so both keys also go through the caught handlers.
            mOkButton.IsDefault = true;

            mEventExceptionsCatcher.SetClickEvent(
                mOkButton,
                OkButton_Click);

            mCancelButton = Buttons.CreateButton(PlasticLocalization.GetString(
                PlasticLocalization.Name.Cancel));
            mCancelButton.IsCancel = true;

            mEventExceptionsCatcher.SetClickEvent(
                mCancelButton,
                CancelButton_Click);

            AddButtons(mOkButton, mCancelButton, null);

            // The validation area supplies the progress indicator and label that the progress
            // controls drive.
            var validationArea = new ValidationArea();

            AddLeftPanelInButtonsArea(validationArea);

            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress, validationArea.Label,
                mOkButton, mCancelButton, mAttributeNameTextField);
        }

        private Panel CreateCommentArea(string comment)
        {
            return EntriesPacker.CreateVPanel(
                CreateCommentTextArea(comment), CreateCommentHelpArea());
        }

        private Panel CreateNameArea(string name)
        {
            mAttributeNameTextField = TextBoxes.CreateTextBox();

            // Only a non-empty name is copied in, so a null or empty name leaves the box at
            // whatever CreateTextBox produced.
            if (!string.IsNullOrEmpty(name))
                mAttributeNameTextField.Text = name;

            return EntriesPacker.CreateEntriesHPanel(
                HORIZONTAL_ALIGNMENT,
                TextBlocks.CreateTextBlock(PlasticLocalization.GetString(
                    PlasticLocalization.Name.AttributeName)),
                mAttributeNameTextField);
        }

        private Panel CreateCommentTextArea(string comment)
        {
            // Starts empty and is filled below only when a non-empty comment is given.
            mComments = TextBoxes.CreateTextBoxMultiline(string.Empty);
            mComments.Height = COMMENTS_HEIGHT;

            if (!string.IsNullOrEmpty(comment))
                mComments.Text = comment;

            return EntriesPacker.CreateEntriesHPanel(
                HORIZONTAL_ALIGNMENT,
                TextBlocks.CreateTextBlock(PlasticLocalization.GetString(
                    PlasticLocalization.Name.AttributeComment)),
                mComments);
        }

        private Panel CreateCommentHelpArea()
        {
            TextBlock multilineTextBlock = TextBlocks.CreateMultilineTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.AttributeCommentHelp));

            // A single-entry row with the same offset places the help text under the comment box
            // rather than under its label.
            return EntriesPacker.CreateEntryHPanel(HORIZONTAL_ALIGNMENT, multilineTextBlock);
        }
    }
}
