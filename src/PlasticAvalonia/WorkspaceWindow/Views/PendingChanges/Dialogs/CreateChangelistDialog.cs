/*
 * Modal dialog that collects a changelist name, a description and a persistent flag, used both to
 * create a new changelist and to edit an existing one. CreateChangelistAsync and
 * EditChangelistAsync open it over a window and await the dialog result. They then read the fields
 * back into a ChangelistCreationData and set Result to true only when the dialog closed with Ok.
 * Passing a changelist switches the titles, button text and starting field values to edit mode. OK
 * hands the entered name to ChangelistCreationValidation, Cancel closes at once, and Dispose
 * detaches both click handlers.
 */
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;

using Codice.Client.Commands;
using Codice.Client.Common.Threading;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.PendingChanges.Changelists;

using PlasticAvalonia.Ui;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Dialogs
{
    internal class CreateChangelistDialog : PlasticDialog, System.IDisposable
    {
        internal TextBox ChangelistNameEntry { get { return mChangelistName; } }
        internal TextBox DescriptionTextView { get { return mDescriptionTextView; } }
        internal Button OkButton { get { return mOkButton; } }
        internal Button CancelButton { get { return mCancelButton; } }
        internal Button ChangelistPersistentCheckbox { get { return mChangelistPersistentCheckbox; } }

        /// <summary>
        /// Any exception while showing or reading the dialog goes to ExceptionsHandler, and a new
        /// ChangelistCreationData built with no arguments is returned instead.
        /// </summary>
        internal static async Task<ChangelistCreationData> CreateChangelistAsync(
            WorkspaceInfo wkInfo, Window window)
        {
            try
            {
                // The using block detaches the button handlers only after the result has been read
                // from the still-live controls.
                using (CreateChangelistDialog dialog = new CreateChangelistDialog(wkInfo, null))
                {
                    DialogResult dialogResult = await dialog.ShowDialog<DialogResult>(window);

                    // Field values are read whether the user confirmed or cancelled; only Result
                    // tells the two apart.
                    ChangelistCreationData result = dialog.GetResultData();
                    result.Result = dialogResult == DialogResult.Ok;
                    return result;
                }
            }
            catch (System.Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
                return new ChangelistCreationData();
            }
        }

        /// <summary>
        /// Same flow as CreateChangelistAsync, except that the given changelist fills the fields
        /// and puts the dialog in edit mode.
        /// </summary>
        internal static async Task<ChangelistCreationData> EditChangelistAsync(
            WorkspaceInfo wkInfo, Window window, ChangeListInfo changelistInfo)
        {
            try
            {
                using (CreateChangelistDialog dialog = new CreateChangelistDialog(wkInfo, changelistInfo))
                {
                    DialogResult dialogResult = await dialog.ShowDialog<DialogResult>(window);

                    ChangelistCreationData result = dialog.GetResultData();
                    result.Result = dialogResult == DialogResult.Ok;
                    return result;
                }
            }
            catch (System.Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
                return new ChangelistCreationData();
            }
        }

        ChangelistCreationData mResultData = null;

        /// <summary>
        /// A null changelistInfo means create mode. BuildComponents reads mChangelistToEdit, so the
        /// field must be stored before that call.
        /// </summary>
        private CreateChangelistDialog(
            WorkspaceInfo wkInfo,
            ChangeListInfo changelistInfo)
        {
            mWkInfo = wkInfo;
            mChangelistToEdit = changelistInfo;

            Title = PlasticLocalization.GetString(PlasticLocalization.Name.CreateChangelistTitle);
            Width = DIALOG_WIDTH;

            BuildComponents();

            mChangelistName.FocusAsync();
        }

        /// <summary>
        /// Removes the click handlers that BuildComponents registered through the same catcher.
        /// Each SetClickEvent there needs a matching UnsetClickEvent here.
        /// </summary>
        void System.IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mOkButton, CreateChangelistButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mCancelButton, CancelButton_Click);
        }

        void CreateChangelistButton_Click(object sender, System.EventArgs e)
        {
            // False only when editing and the text equals the current name. For example, editing
            // Docs and leaving the name as Docs passes false, while renaming it to Docs2, or
            // creating any changelist, passes true.
            bool checkForName = mChangelistToEdit == null
                || !mChangelistToEdit.Name.Equals(mChangelistName.Text);

            // This handler does not close the dialog itself. It passes the name, the check flag,
            // the dialog and its progress controls to the validation call.
            ChangelistCreationValidation.Validation(
                mWkInfo,
                mChangelistName.Text,
                checkForName,
                this,
                mProgressControls);
        }

        void CancelButton_Click(object sender, System.EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        /// <summary>
        /// Builds a new ChangeListInfo of Normal type from the current field values, keeps it in
        /// mResultData and returns it. Nothing of the edited changelist is carried over except what
        /// the fields show.
        /// </summary>
        ChangelistCreationData GetResultData()
        {
            ChangeListInfo changelistInfo = new ChangeListInfo();
            changelistInfo.Name = mChangelistName.Text;
            changelistInfo.Description = mDescriptionTextView.Text;
            changelistInfo.IsPersistent = mChangelistPersistentCheckbox.IsChecked.Value;
            changelistInfo.Type = ChangeListType.Normal;

            mResultData = new ChangelistCreationData(changelistInfo);
            return mResultData;
        }

        void BuildComponents()
        {
            // A changelist to edit selects the edit title, the edit explanation and the Save
            // button. Its name, description and persistent flag also fill the fields.
            bool isChangelistEdition = mChangelistToEdit != null;

            PlasticLocalization.Name title = isChangelistEdition ?
                PlasticLocalization.Name.EditChangelistTitle : PlasticLocalization.Name.CreateChangelistTitle;
            PlasticLocalization.Name explanation = isChangelistEdition ?
                PlasticLocalization.Name.EditChangelistExplanation : PlasticLocalization.Name.CreateChangelistExplanation;

            Title = PlasticLocalization.GetString(title);

            SetTitle(PlasticLocalization.GetString(title));
            SetExplanation(PlasticLocalization.GetString(explanation));
            AddComponents(
                CreateChangeListNameArea(isChangelistEdition ?
                    mChangelistToEdit.Name : null),
                CreateDescriptionArea(isChangelistEdition ?
                    mChangelistToEdit.Description : null),
                CreateCheckButtonsArea(isChangelistEdition ?
                    mChangelistToEdit.IsPersistent : false));

            ValidationArea validationArea = new ValidationArea();
            AddLeftPanelInButtonsArea(validationArea);

            mOkButton = Buttons.CreatePrimaryButton(PlasticLocalization.GetString(isChangelistEdition ?
                PlasticLocalization.Name.SaveButton : PlasticLocalization.Name.CreateButton));
            // IsDefault and IsCancel make Enter and Escape trigger these two buttons.
            mOkButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(mOkButton, CreateChangelistButton_Click);

            mCancelButton = Buttons.CreateButton(PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Click);

            AddButtons(mOkButton, mCancelButton, null);

            // Wraps the validation area's progress indicator, its label and the OK button; the OK
            // handler passes this object to validation.
            mProgressControls = new ProgressControlsForDialogs(validationArea.Progress, validationArea.Label, mOkButton);
        }

        Panel CreateChangeListNameArea(string name)
        {
            mChangelistName = TextBoxes.CreateTextBox();
            // A null or empty name leaves the box at its default text.
            if (!string.IsNullOrEmpty(name))
                mChangelistName.Text = name;

            return AppUiFramework.EntriesPacker.CreateEntriesHPanel(
                HORIZONTAL_ALIGNMENT,
                TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ChangelistNameLabel)),
                mChangelistName);
        }

        Panel CreateDescriptionArea(string description)
        {
            mDescriptionTextView = TextBoxes.CreateTextBoxMultiline(string.Empty);
            // The fixed height keeps the multiline box from growing with its text.
            mDescriptionTextView.Height = DESCRIPTION_TEXTBOX_HEIGHT;

            if (!string.IsNullOrEmpty(description))
                mDescriptionTextView.Text = description;

            return AppUiFramework.EntriesPacker.CreateEntriesHPanel(
                HORIZONTAL_ALIGNMENT,
                TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ChangelistDescriptionLabel)),
                mDescriptionTextView);
        }

        Panel CreateCheckButtonsArea(bool isPersistent)
        {
            mChangelistPersistentCheckbox = Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.MakePersistentCheck));

            // Create mode passes false, so a new changelist starts out as not persistent.
            mChangelistPersistentCheckbox.IsChecked = isPersistent;

            Panel entryControlsButtons = AppUiFramework.EntriesPacker.CreateEntryHPanel(
                HORIZONTAL_ALIGNMENT,
                mChangelistPersistentCheckbox);

            return AppUiFramework.EntriesPacker.CreateVPanel(
                entryControlsButtons);
        }

        private IProgressControls mProgressControls;
        private CheckBox mChangelistPersistentCheckbox;
        private Button mOkButton;
        private Button mCancelButton;
        private TextBox mChangelistName;
        private TextBox mDescriptionTextView;

        readonly WorkspaceInfo mWkInfo;
        readonly ChangeListInfo mChangelistToEdit;

        /// <summary>
        /// Registers and unregisters the button click handlers; Dispose needs this same instance.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// Dialog width, the value passed to every entry packer call, and the description box
        /// height.
        /// </summary>
        const int DIALOG_WIDTH = 650;
        const int HORIZONTAL_ALIGNMENT = 70;
        const int DESCRIPTION_TEXTBOX_HEIGHT = 150;
    }
}
