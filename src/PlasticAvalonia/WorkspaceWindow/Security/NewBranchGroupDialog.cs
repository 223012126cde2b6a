/*
 * Shows a modal dialog that collects a tag and a branch choice for a new branch group, and returns
 * the tag text, the branch ids and whether it was canceled. Two radio buttons switch between all
 * branches and a chosen set: choosing a set enables the Browse button and the tag box, and Browse
 * hands the branches picked in the explorer dialog to NewBranchGroupDialogLogic. The
 * INewBranchGroupDialog methods expose the radio states and text fields to that logic and let it
 * write the branches text and show a warning. OK closes only when the logic's validation passes,
 * and each click handler registered while building is removed in Dispose.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Controls.Primitives;
using Avalonia.Input;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;

using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.Security;

using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.ExplorerDialogs;


namespace PlasticAvalonia.WorkspaceWindow.Security
{
    internal class NewBranchGroupDialog : PlasticDialog,
        NewBranchGroupDialogLogic.INewBranchGroupDialog,
        IDisposable
    {
        /// <summary>
        /// The tag is read straight from the text box and the ids from the logic, after the dialog
        /// has closed but before Dispose; both are filled in even when Canceled is true.
        /// </summary>
        internal static SecuredPathsViewLogic.NewBranchGroupDialogResult Show(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            GuiHelpEvents guiHelpEvents,
            Window parent)
        {
            using (NewBranchGroupDialog dialog = new NewBranchGroupDialog(
                wkInfo, repSpec, guiHelpEvents))
            {
                DialogResult result = dialog.ShowDialogSync(parent);

                return new SecuredPathsViewLogic.NewBranchGroupDialogResult()
                {
                    BranchesTag = dialog.mTagTextField.Text,
                    BranchIds = dialog.mNewBranchGroupDialogLogic.GetBranchIds(),
                    Canceled = result != DialogResult.OK
                };
            }
        }

        /// <summary>
        /// Removes the five click handlers added in BuildComponents, CreateBodyArea and
        /// CreateBranchesLine; this dialog registers no closing handler.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mBrowseButton, BrowseButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(
                mOkButton, OkButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCancelButton, CancelButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(
                mAllBranchesRadioButton, AllBranchesRadioButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(
                mBranchesRadioButton, BranchesRadioButton_Clicked);
        }

        /// <summary>
        /// The logic object is created before BuildComponents, so the controls behind the interface
        /// methods exist only once the constructor has finished.
        /// </summary>
        private NewBranchGroupDialog(
            WorkspaceInfo wkInfo, 
            RepositorySpec repSpec, 
            GuiHelpEvents guiHelpEvents)
        {
            mWkInfo = wkInfo;
            mRepSpec = repSpec;
            mGuiHelpEvents = guiHelpEvents;
            
            mNewBranchGroupDialogLogic = new NewBranchGroupDialogLogic(this);

            Title = PlasticLocalization.GetString(PlasticLocalization.Name.NewBranchGroupDialogTitle);
            Width = DIALOG_WIDTH;

            BuildComponents();
        }

        /// <summary>
        /// Reads the nullable IsChecked as a bool; BuildComponents checks this button, so all
        /// branches is the initial choice.
        /// </summary>
        bool NewBranchGroupDialogLogic.INewBranchGroupDialog.GetAllBranchesRadioButtonState()
        {
            return mAllBranchesRadioButton.IsChecked.Value;
        }

        bool NewBranchGroupDialogLogic.INewBranchGroupDialog.GetBranchesRadioButtonState()
        {
            return mBranchesRadioButton.IsChecked.Value;
        }

        /// <summary>
        /// The branches text box is read-only to the user, so its text changes only through
        /// SetBranchesText.
        /// </summary>
        string NewBranchGroupDialogLogic.INewBranchGroupDialog.GetBranchesText()
        {
            return mBranchesTextField.Text;
        }

        /// <summary>
        /// The same text box that Show later returns as BranchesTag.
        /// </summary>
        string NewBranchGroupDialogLogic.INewBranchGroupDialog.GetTagText()
        {
            return mTagTextField.Text;
        }

        void NewBranchGroupDialogLogic.INewBranchGroupDialog.SetBranchesText(string text)
        {
            mBranchesTextField.Text = text;
        }

        /// <summary>
        /// Forwards to the progress controls built at the end of BuildComponents, which were given
        /// the validation area's progress bar and label.
        /// </summary>
        void NewBranchGroupDialogLogic.INewBranchGroupDialog.ShowWarning(string warningText)
        {
            mProgressControls.ShowWarning(warningText);
        }

        /// <summary>
        /// Choosing all branches disables Browse and the tag box; any branches text already set
        /// stays in place.
        /// </summary>
        private void AllBranchesRadioButton_Clicked(
            object sender, EventArgs e)
        {
            DisableBranchesTextFields();
        }

        /// <summary>
        /// Re-enables Browse and the tag box for a chosen set of branches.
        /// </summary>
        private void BranchesRadioButton_Clicked(
            object sender, EventArgs e)
        {
            EnableBranchesTextFields();
        }

        /// <summary>
        /// A null answer from the explorer returns early and leaves the current selection
        /// untouched; otherwise the chosen BranchInfo items go to the logic.
        /// </summary>
        private void BrowseButton_Clicked(object sender, EventArgs e)
        {
            var caption = string.Format("{0} on repository '{1}'",
                "find branch", mRepSpec.ToString());

            var selectedBranches = BranchesExplorerDialog.
                AskForBranchesInWorkspace(
                    this, mWkInfo, caption, mGuiHelpEvents);

            if (selectedBranches == null)
                return;

            mNewBranchGroupDialogLogic.SelectBranches(selectedBranches);
        }

        /// <summary>
        /// When validation fails the dialog stays open so the input can be changed; only a passing
        /// check closes it with OK.
        /// </summary>
        private void OkButton_Clicked(object sender, EventArgs e)
        {
            if (!mNewBranchGroupDialogLogic.ValidateDialog())
                return;

            Close(DialogResult.OK);
        }

        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        /// <summary>
        /// Toggles only Browse and the tag box; the branches text box is read-only either way.
        /// </summary>
        private void EnableBranchesTextFields()
        {
            mBrowseButton.IsEnabled = true;
            mTagTextField.IsEnabled = true;
        }

        private void DisableBranchesTextFields()
        {
            mBrowseButton.IsEnabled = false;
            mTagTextField.IsEnabled = false;
        }

        /// <summary>
        /// Order matters: CreateBodyArea creates the radio buttons, Browse and the tag box, so
        /// checking and disabling come after it, and the progress controls come last because they
        /// take the OK and Cancel buttons created just before.
        /// </summary>
        private void BuildComponents()
        {
            SetTitle(PlasticLocalization.GetString(PlasticLocalization.Name.NewBranchGroupDialogTitle));
            SetExplanation(PlasticLocalization.GetString(PlasticLocalization.Name.NewBranchGroupDialogBody));
            AddComponents(CreateBodyArea());
            // Start-up state is all branches, matching the disabled Browse and tag box set by the
            // next call.
            mAllBranchesRadioButton.IsChecked = true;
            DisableBranchesTextFields();

            mOkButton = Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.OkButton));
            // IsDefault lets Enter activate OK and IsCancel lets Escape activate Cancel.
            mOkButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(
                mOkButton, OkButton_Clicked);

            mCancelButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(
                mCancelButton, CancelButton_Clicked);
            AddButtons(mOkButton, mCancelButton);

            ValidationArea validationArea = new ValidationArea();
            AddLeftPanelInButtonsArea(validationArea);

            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress, validationArea.Label,
                mOkButton, mCancelButton);
        }

        /// <summary>
        /// Index 0 is taken as the all-branches button and index 1 as the select-branches button,
        /// matching the order of the captions passed in. The second button is not placed in the
        /// vertical panel directly; it sits on the row built by CreateBranchesLine.
        /// </summary>
        private Panel CreateBodyArea()
        {
            TextBlock inputBodyExplanation =
                TextBlocks.CreateTextBlock(PlasticLocalization.GetString(PlasticLocalization.Name.NewBranchGroupHelp));

            RadioButtonGroup radioGroup = Buttons.CreateRadioButtonGroup(
                "NewBranchGroupRadioGroup",
                new List<string>() {
                    PlasticLocalization.GetString(PlasticLocalization.Name.AllBranchesButton),
                    PlasticLocalization.GetString(PlasticLocalization.Name.SelectBranchesText)});
            mAllBranchesRadioButton = radioGroup.RadioButtons[0];
            mBranchesRadioButton = radioGroup.RadioButtons[1];

            mEventExceptionsCatcher.SetClickEvent(
                mAllBranchesRadioButton, AllBranchesRadioButton_Clicked);
            mEventExceptionsCatcher.SetClickEvent(
                mBranchesRadioButton, BranchesRadioButton_Clicked);

            return EntriesPacker.CreateVPanel(
                inputBodyExplanation,
                mAllBranchesRadioButton,
                CreateBranchesLine(),
                CreateTagInputEntry());
        }

        /// <summary>
        /// Puts the select-branches radio, the read-only branches text box and Browse on one
        /// DockPanel row; the Thickness gives Browse 5 units of space on its left and right.
        /// </summary>
        private Panel CreateBranchesLine()
        {
            DockPanel result = new DockPanel();

            mBranchesTextField = TextBoxes.CreateTextBox();
            mBranchesTextField.IsReadOnly = true;

            mBrowseButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.BrowseButton));
            mBrowseButton.Margin = new Thickness(
                5, 0, 5, 0);
            mEventExceptionsCatcher.SetClickEvent(
                mBrowseButton, BrowseButton_Clicked);

            result.AddChildren(
                null,
                mBranchesRadioButton,
                mBranchesTextField,
                mBrowseButton,
                null);

            return result;
        }

        /// <summary>
        /// Builds the tag label and text box row; the box starts disabled because BuildComponents
        /// calls DisableBranchesTextFields after the body is built.
        /// </summary>
        private Panel CreateTagInputEntry()
        {
            mTagTextField = TextBoxes.CreateTextBox();

            return EntriesPacker.CreateEntriesHPanel(
                HORIZONTAL_ALIGNMENT,
                TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.TagEntry)),
                mTagTextField);
        }

        private const int HORIZONTAL_ALIGNMENT = 310;
        private const int DIALOG_WIDTH = 730;

        private Avalonia.Controls.Button mOkButton;
        private Avalonia.Controls.Button mCancelButton;
        private RadioButton mAllBranchesRadioButton;
        private RadioButton mBranchesRadioButton;
        private Avalonia.Controls.Button mBrowseButton;
        private Avalonia.Controls.TextBox mBranchesTextField;
        /// <summary>
        /// Read by Show after the dialog closes to fill BranchesTag.
        /// </summary>
        private Avalonia.Controls.TextBox mTagTextField;
        /// <summary>
        /// Assigned at the end of BuildComponents; ShowWarning needs it to be set.
        /// </summary>
        private IProgressControls mProgressControls;

        private readonly WorkspaceInfo mWkInfo;
        private readonly RepositorySpec mRepSpec;
        private readonly GuiHelpEvents mGuiHelpEvents;
        private readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        /// <summary>
        /// Holds the chosen branch ids that Show reads; created in the constructor before any
        /// control exists.
        /// </summary>
        private readonly NewBranchGroupDialogLogic mNewBranchGroupDialogLogic;
    }
}
