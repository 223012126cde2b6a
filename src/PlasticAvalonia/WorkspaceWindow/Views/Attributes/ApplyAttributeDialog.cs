/*
 * A modal dialog where the user picks an attribute name from a combo box and types or picks a
 * value in an editable drop-down, then confirms. ApplyAttributeAsync builds the dialog, awaits
 * ShowDialog, and packs the chosen name, the value text and whether the dialog closed with OK into
 * an ApplyAttributeData. The constructor builds every control before starting the attribute load,
 * because that load needs mProgressControls. Loading names, fetching values and creating new
 * attributes go through ApplyAttributeDialogOperations, which gets the dialog itself as the
 * IApplyAttributeDialog target. FillAttributes, FillValues and AddAttribute fill the controls.
 * Apply runs validation instead of closing the dialog directly.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using PlasticAvalonia.Ui;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Attributes;
using static PlasticGui.WorkspaceWindow.Attributes.ApplyAttributeDialogOperations;
using Codice.CM.Common;
using Codice.Client.BaseCommands;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Attributes;
using System.Threading.Tasks;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

namespace PlasticAvalonia.WorkspaceWindow.Views.Attributes
{
    internal class ApplyAttributeDialog : PlasticDialog, IApplyAttributeDialog, IDisposable
    {
        private ProgressControlsForDialogs mProgressControls;
        private ComboBox mAttributeNamesComboBox;
        private DropDownTextBox mAttributeValuesDropDown;
        private Button mNewAttributeButton;
        private Button mApplyButton;
        private Button mCancelButton;
        readonly RepositorySpec mRepSpec;
        readonly IWorkspaceWindow mWorkspaceWindow;
        /// <summary>
        /// One shared instance is passed to every Set and matching Unset call, so Dispose can
        /// remove the same handlers that were added.
        /// </summary>
        readonly ProtectedEventsTranslator mEventsTranslator =
            new ProtectedEventsTranslator();

        const int DIALOG_WIDTH = 475;
        /// <summary>
        /// Label column width for both the name row and the value row, so their input controls line
        /// up.
        /// </summary>
        const int HORIZONTAL_ALIGNMENT = 100;

        internal static async Task<ApplyAttributeData> ApplyAttributeAsync(
            RepositorySpec repSpec,
            IWorkspaceWindow workspaceWindow,
            Window window)
        {
            try
            {
                using (ApplyAttributeDialog dialog = new ApplyAttributeDialog(
                    repSpec, workspaceWindow, window))
                {
                    // Resumes only once the dialog has closed, whether through Apply, Cancel or
                    // another close.
                    DialogResult dialogResult = await dialog.ShowDialog<DialogResult>(window);

                    // The controls are read after closing even on Cancel, so the name and value
                    // are always filled in. Only Result tells callers whether to use them;
                    // SelectedItem may be null when no attribute exists.
                    ApplyAttributeData data = new ApplyAttributeData(
                        (string)dialog.mAttributeNamesComboBox.SelectedItem,
                        dialog.mAttributeValuesDropDown.Text);
                    data.Result = dialogResult == DialogResult.OK;

                    return data;
                }
            }
            catch (Exception ex)
            {
                PlasticExceptionHandler.HandleException(ex);
                // Any failure while building or showing the dialog is reported here, and the
                // caller gets default(ApplyAttributeData) instead of an exception.
                return default(ApplyAttributeData);
            }
        }

        private ApplyAttributeDialog(
            RepositorySpec repSpec,
            IWorkspaceWindow workspaceWindow,
            Window window)
            : base(window)
        {
            mRepSpec = repSpec;
            mWorkspaceWindow = workspaceWindow;

            Title = PlasticLocalization.GetString(PlasticLocalization.Name.ApplyAttributeTitle);
            Width = DIALOG_WIDTH;

            // Must run before LoadAttributes, which is handed mProgressControls and the filled-in
            // combo boxes.
            BuildComponents();

            ApplyAttributeDialogOperations.LoadAttributes(
                mRepSpec, mProgressControls, this);
        }

        /// <summary>
        /// Removes each of the four handlers attached in BuildComponents and
        /// CreateAttributeNameArea. The using block in ApplyAttributeAsync calls this once the
        /// dialog has closed.
        /// </summary>
        void IDisposable.Dispose()
        {
            EventExceptionsCatcher.UnsetSelectionChangedEvent(mAttributeNamesComboBox,
                AttributeNameComboBox_Changed, mEventsTranslator);

            EventExceptionsCatcher.UnsetClickEvent(mNewAttributeButton,
                NewAttributeButton_Clicked, mEventsTranslator);

            EventExceptionsCatcher.UnsetClickEvent(mApplyButton,
                ApplyButton_Clicked, mEventsTranslator);

            EventExceptionsCatcher.UnsetClickEvent(mCancelButton,
                CancelButton_Clicked, mEventsTranslator);
        }

        /// <summary>
        /// Called after a new attribute is created. It appends the name, selects it in the combo
        /// box and requests its values. It relies on FillAttributes having already created
        /// mAttributeNames.
        /// </summary>
        void IApplyAttributeDialog.AddAttribute(AttributeInfo attrInfo)
        {
            mAttributeNames.Add(attrInfo.Name);
            mAttributeNamesComboBox.UpdateItems(mAttributeNames, attrInfo.Name);

            ApplyAttributeDialogOperations.GetValuesForAttribute(
                mRepSpec,
                attrInfo.Name,
                mProgressControls,
                this);
        }

        void IApplyAttributeDialog.FillAttributes(System.Collections.IList attributes)
        {
            // A new list replaces the old one, so a repeated fill does not pile up duplicate
            // names.
            mAttributeNames = new List<string>();

            foreach (AttributeInfo attribute in attributes)
                mAttributeNames.Add(attribute.Name);

            mAttributeNamesComboBox.ItemsSource = mAttributeNames;

            // With at least one attribute the first is selected, which raises the
            // selection-changed handler and requests that attribute's values. An empty list leaves
            // nothing selected.
            if (attributes.Count > 0)
                mAttributeNamesComboBox.SelectedIndex = 0;
        }

        void IApplyAttributeDialog.FillValues(IList values)
        {
            mAttributeValuesDropDown.FillItems(values.Cast<string>().ToArray());
            // Index -1 clears the selection when the attribute has no stored values.
            mAttributeValuesDropDown.SelectedIndex = values.Count > 0 ? 0 : (-1);
        }

        /// <summary>
        /// Each change of the selected name starts a new value fetch for that name.
        /// </summary>
        private void AttributeNameComboBox_Changed(object sender, EventArgs e)
        {
            ApplyAttributeDialogOperations.GetValuesForAttribute(
                mRepSpec,
                (string)mAttributeNamesComboBox.SelectedItem,
                mProgressControls,
                this);
        }

        /// <summary>
        /// This is async void, so exceptions cannot reach the caller. The catch sends them to
        /// GUIExceptionHandler instead.
        /// </summary>
        private async void NewAttributeButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Waits for the nested create dialog. Its result goes to CreateAttribute together
                // with the workspace window.
                AttributeData attrInfo = await AttributeDataDialog.CreateAttributeInRepoAsync(mRepSpec, this);

                ApplyAttributeDialogOperations.CreateAttribute(
                    attrInfo,
                    mWorkspaceWindow,
                    mProgressControls,
                    this);
            }
            catch (Exception ex)
            {
                GUIExceptionHandler.HandleException(ex);
            }
        }

        private void ApplyButton_Clicked(object sender, EventArgs e)
        {
            ApplyAttributeData data = new ApplyAttributeData(
                (string)mAttributeNamesComboBox.SelectedItem,
                mAttributeValuesDropDown.Text);

            // The dialog stays open here. Closing, or showing a message in the validation area,
            // depends on the result of Validation.
            ApplyAttributeValidation.Validation(data, this, mProgressControls);
        }

        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        private void BuildComponents()
        {
            SetTitle(PlasticLocalization.GetString(
                PlasticLocalization.Name.ApplyAttributeTitle));

            SetExplanation(PlasticLocalization.GetString(
                PlasticLocalization.Name.ApplyAttributeExplanation));

            AddComponents(
                CreateAttributeNameArea(),
                CreateAttributeValueArea());

            ValidationArea validationArea = new ValidationArea();
            AddLeftPanelInButtonsArea(validationArea);

            // IsDefault lets Enter trigger Apply, and IsCancel on the Cancel button lets Escape
            // trigger Cancel.
            mApplyButton = Buttons.CreatePrimaryButton(PlasticLocalization.GetString(
                PlasticLocalization.Name.ApplyButton));
            mApplyButton.IsDefault = true;

            EventExceptionsCatcher.SetClickEvent(mApplyButton,
                ApplyButton_Clicked, mEventsTranslator);

            mCancelButton = Buttons.CreateButton(PlasticLocalization.GetString(
                PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;

            EventExceptionsCatcher.SetClickEvent(mCancelButton,
                CancelButton_Clicked, mEventsTranslator);

            AddButtons(mApplyButton, mCancelButton, null);

            // Built last because it wraps the validation area's progress bar and label along with
            // mApplyButton, all of which must already exist.
            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress, validationArea.Label,
                mApplyButton);
        }

        private Panel CreateAttributeNameArea()
        {
            mAttributeNamesComboBox = ComboBoxes.CreateComboBox(false);

            EventExceptionsCatcher.SetSelectionChangedEvent(mAttributeNamesComboBox,
                AttributeNameComboBox_Changed, mEventsTranslator);

            mNewAttributeButton =  Buttons.CreateButton(PlasticLocalization.GetString(
                PlasticLocalization.Name.New));

            EventExceptionsCatcher.SetClickEvent(mNewAttributeButton,
                 NewAttributeButton_Clicked, mEventsTranslator);

            return EntriesPacker.CreateEntriesHPanel(
                HORIZONTAL_ALIGNMENT,
                TextBlocks.CreateTextBlock(PlasticLocalization.GetString(
                    PlasticLocalization.Name.AttributeName)),
                mAttributeNamesComboBox,
                mNewAttributeButton);
        }

        private Panel CreateAttributeValueArea()
        {
            // Starts with empty text and an empty context menu. FillValues supplies the items
            // later.
            mAttributeValuesDropDown = TextBoxes.CreateDropDownTextBox(
                string.Empty, new ContextMenu());

            return EntriesPacker.CreateEntriesHPanel(
                HORIZONTAL_ALIGNMENT,
                TextBlocks.CreateTextBlock(PlasticLocalization.GetString(
                    PlasticLocalization.Name.AttributeValue)),
                mAttributeValuesDropDown);
        }

        /// <summary>
        /// Null until FillAttributes runs.
        /// </summary>
        List<string> mAttributeNames;
    }
}
