/*
 * Shows a modal dialog where the user picks a lock rule for a path, and returns the chosen rule
 * text together with whether the dialog ended with OK. The outer class opens the nested dialog
 * synchronously over the owner window and reads its rule entry after it closes. The nested dialog
 * builds radio buttons whose labels preview the rule LockRuleGenerator builds for the path under
 * each rule type, plus a manual option that unlocks the text box. Picking an option rewrites or
 * unlocks the entry, OK sends the entry text to asynchronous validation, and disposal unhooks
 * every click handler added while building.
 */
using System;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using log4net;

using AppUiFramework;
using AppUiFramework.Exceptions;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Items.LockRules;

using Codice.LogWrapper;
using Codice.Utils;

using PlasticAvalonia.Ui;
using static PlasticGui.WorkspaceWindow.Items.LockRules.LockRuleGenerator;

namespace PlasticAvalonia.WorkspaceWindow.Views.Items.Dialogs
{
    internal class GetLockRuleDataDialog : IGetLockRuleDataDialog
    {
        internal GetLockRuleDataDialog(Window window)
        {
            mWindow = window;
        }

        /// <summary>
        /// The rule text is read after ShowDialogSync returns, so it holds whatever the entry
        /// showed last even on cancel; only DialogResult.OK marks the result as accepted. The using
        /// block runs Dispose, which removes the dialog's click handlers.
        /// </summary>
        LockRuleData IGetLockRuleDataDialog.GetLockRuleData(string path)
        {
            using (Dialog dialog = new Dialog(path))
            {
                DialogResult result = dialog.ShowDialogSync<DialogResult>(mWindow);
                return new LockRuleData(dialog.GetRule(), result == DialogResult.OK);
            }
        }

        /// <summary>
        /// Owner window that the dialog is shown modally over.
        /// </summary>
        readonly Window mWindow;

        class Dialog : PlasticDialog, IDisposable
        {
            /// <summary>
            /// BuildComponents must run before SetupComponents, because the latter reads the radio
            /// buttons and the rule entry that the former creates. For example, a path ending in
            /// ".png" starts on the extension option, while a path like "/src/Makefile" has no
            /// extension and starts on the name option.
            /// </summary>
            internal Dialog(string serverPath)
            {
                mServerPath = serverPath;

                Width = DIALOG_WIDTH;

                Title = PlasticLocalization.GetString(PlasticLocalization.Name.GetLockRuleTitle);

                BuildComponents();

                SetupComponents(System.IO.Path.HasExtension(mServerPath));
            }

            internal string GetRule()
            {
                return mRuleEntry.Text;
            }

            /// <summary>
            /// Each call undoes one SetClickEvent from BuildComponents or CreateControlsArea, so a
            /// control added there needs a matching line here.
            /// </summary>
            void IDisposable.Dispose()
            {
                mEventExceptionsCatcher.UnsetClickEvent(mExtensionCheckbox, Checkbox_Click);
                mEventExceptionsCatcher.UnsetClickEvent(mNameCheckbox, Checkbox_Click);
                mEventExceptionsCatcher.UnsetClickEvent(mDirectoryCheckbox, Checkbox_Click);
                mEventExceptionsCatcher.UnsetClickEvent(mFullPathCheckbox, Checkbox_Click);
                mEventExceptionsCatcher.UnsetClickEvent(mManualEditCheckbox, Checkbox_Click);
                mEventExceptionsCatcher.UnsetClickEvent(mLearnMoreLink, LearnMoreLink_Click);

                mEventExceptionsCatcher.UnsetClickEvent(mOkButton, OkButton_Click);
                mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Click);
            }

            /// <summary>
            /// All five option radio buttons share this handler, and the sender tells
            /// UpdateCurrentRule which option was picked.
            /// </summary>
            void Checkbox_Click(object sender, EventArgs args)
            {
                UpdateCurrentRule((Button)sender);
            }

            void LearnMoreLink_Click(object sender, EventArgs args)
            {
                OpenBrowser.TryOpen(PlasticLocalization.GetString(PlasticLocalization.Name.LockRuleHelpLink));
            }

            /// <summary>
            /// The current entry text is validated with the accepted flag set to false. No Close
            /// call is made here; this dialog and mProgressControls are handed to
            /// LockRuleDataValidation.AsyncValidation.
            /// </summary>
            void OkButton_Click(object sender, EventArgs args)
            {
                LockRuleDataValidation.AsyncValidation(
                    new LockRuleData(mRuleEntry.Text, false),
                    this,
                    mProgressControls);
            }
            /// <summary>
            /// Closing with Cancel makes GetLockRuleData report the rule as not accepted.
            /// </summary>
            void CancelButton_Click(object sender, EventArgs args)
            {
                Close(DialogResult.Cancel);
            }

            /// <summary>
            /// Without an extension an extension rule has nothing to match, so that option is both
            /// disabled and hidden and the name option becomes the default.
            /// </summary>
            void SetupComponents(bool hasExtension)
            {
                if (hasExtension)
                {
                    mExtensionCheckbox.IsChecked = true;
                    UpdateCurrentRule(mExtensionCheckbox);
                    return;
                }

                mExtensionCheckbox.IsEnabled = false;
                mExtensionCheckbox.IsVisible = false;
                mNameCheckbox.IsChecked = true;
                UpdateCurrentRule(mNameCheckbox);
            }

            /// <summary>
            /// The manual option keeps the current text and makes it editable. Any other option
            /// overwrites the text with the generated rule and locks the box, so manual edits are
            /// lost once another option is picked.
            /// </summary>
            void UpdateCurrentRule(Button currentlySelectedOption)
            {
                if (currentlySelectedOption == mManualEditCheckbox)
                {
                    mRuleEntry.IsEnabled = true;
                    mRuleEntry.Focus();
                    return;
                }

                mRuleEntry.Text = LockRuleGenerator.Build(
                    mServerPath,
                    GetRuleTypeFromCheckboxEventSender(currentlySelectedOption)
                );
                mRuleEntry.IsEnabled = false;
            }

            /// <summary>
            /// Anything other than the first three buttons maps to FullPath. The manual button
            /// never reaches this method because UpdateCurrentRule returns before calling it.
            /// </summary>
            RuleType GetRuleTypeFromCheckboxEventSender(Button sender)
            {
                if (sender == mExtensionCheckbox)
                    return RuleType.Extension;

                if (sender == mNameCheckbox)
                    return RuleType.Name;

                if (sender == mDirectoryCheckbox)
                    return RuleType.Directory;

                return RuleType.FullPath;
            }

            /// <summary>
            /// mProgressControls is created last because it wraps the validation area's progress
            /// and label together with both buttons, which must already exist.
            /// </summary>
            void BuildComponents()
            {
                SetTitle(
                    PlasticLocalization.GetString(PlasticLocalization.Name.GetLockRuleTitle));

                SetExplanation(
                    PlasticLocalization.GetString(PlasticLocalization.Name.GetLockRuleExplanation,
                        Environment.NewLine));

                AddComponents(CreateControlsArea());

                mOkButton = ControlBuilder.Buttons.CreatePrimaryButton(
                    PlasticLocalization.GetString(PlasticLocalization.Name.Accept));

                mOkButton.IsDefault = true;
                mEventExceptionsCatcher.SetClickEvent(mOkButton, OkButton_Click);

                mCancelButton = ControlBuilder.Buttons.CreateButton(
                    PlasticLocalization.GetString(PlasticLocalization.Name.Cancel));

                mCancelButton.IsCancel = true;
                mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Click);

                AddButtons(mOkButton, mCancelButton);

                ValidationArea validationArea = new ValidationArea();
                AddLeftPanelInButtonsArea(validationArea);
                mProgressControls = new ProgressControlsForDialogs(
                    validationArea.Progress, validationArea.Label, mOkButton, mCancelButton);
            }

            /// <summary>
            /// Each label embeds a preview built from mServerPath at construction, so labels do not
            /// change afterwards. The directory and full-path labels also receive a line break to
            /// format. The order of the vertical panel sets the on-screen order.
            /// </summary>
            Panel CreateControlsArea()
            {
                mExtensionCheckbox = ControlBuilder.Buttons.CreateRadioButton(
                    PlasticLocalization.GetString(PlasticLocalization.Name.GetLockRuleFormatExtension,
                        LockRuleGenerator.Build(mServerPath, LockRuleGenerator.RuleType.Extension)));

                mEventExceptionsCatcher.SetClickEvent(mExtensionCheckbox, Checkbox_Click);

                mNameCheckbox = ControlBuilder.Buttons.CreateRadioButton(
                    PlasticLocalization.GetString(PlasticLocalization.Name.GetLockRuleFormatName,
                        LockRuleGenerator.Build(mServerPath, LockRuleGenerator.RuleType.Name)));

                mEventExceptionsCatcher.SetClickEvent(mNameCheckbox, Checkbox_Click);

                mDirectoryCheckbox = ControlBuilder.Buttons.CreateRadioButton(
                    PlasticLocalization.GetString(PlasticLocalization.Name.GetLockRuleFormatDirectory,
                        Environment.NewLine,
                        LockRuleGenerator.Build(mServerPath, LockRuleGenerator.RuleType.Directory))
                );

                mEventExceptionsCatcher.SetClickEvent(mDirectoryCheckbox, Checkbox_Click);

                mFullPathCheckbox = ControlBuilder.Buttons.CreateRadioButton(
                    PlasticLocalization.GetString(PlasticLocalization.Name.GetLockRuleFormatFullPath,
                        Environment.NewLine,
                        LockRuleGenerator.Build(mServerPath, LockRuleGenerator.RuleType.FullPath)));

                mEventExceptionsCatcher.SetClickEvent(mFullPathCheckbox, Checkbox_Click);

                mManualEditCheckbox = ControlBuilder.Buttons.CreateRadioButton(
                    PlasticLocalization.GetString(PlasticLocalization.Name.GetLockRuleFormatManual));

                mEventExceptionsCatcher.SetClickEvent(mManualEditCheckbox, Checkbox_Click);

                // The entry starts enabled here; SetupComponents then selects a generated option,
                // which fills it and disables it.
                mRuleEntry = ControlBuilder.TextBoxes.CreateTextBox();

                mLearnMoreLink = ControlBuilder.Buttons.CreateLinkLabel(
                    PlasticLocalization.GetString(PlasticLocalization.Name.LockRuleLearnMore));

                mLearnMoreLink.HorizontalAlignment = HorizontalAlignment.Left;
                mEventExceptionsCatcher.SetClickEvent(mLearnMoreLink, LearnMoreLink_Click);

                return EntriesPacker.CreateVPanel(
                     mExtensionCheckbox, mNameCheckbox,
                     mDirectoryCheckbox, mFullPathCheckbox,
                     mManualEditCheckbox, mRuleEntry, mLearnMoreLink);
            }

            /// <summary>
            /// Every click handler is registered and later removed through this single instance.
            /// </summary>
            readonly EventExceptionsCatcher mEventExceptionsCatcher =
                new EventExceptionsCatcher();

            IProgressControls mProgressControls;
            RadioButton mExtensionCheckbox;
            RadioButton mNameCheckbox;
            RadioButton mDirectoryCheckbox;
            RadioButton mFullPathCheckbox;
            RadioButton mManualEditCheckbox;

            TextBox mRuleEntry;
            Button mLearnMoreLink;

            Button mOkButton;
            Button mCancelButton;

            readonly string mServerPath;

            /// <summary>
            /// Fixed dialog width, assigned to Width in the constructor.
            /// </summary>
            const int DIALOG_WIDTH = 600;
        }
    }
}
