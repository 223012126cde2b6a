/*
 * Shows a modal confirmation that lets the user review and edit filter rules before they are added
 * or removed. The rules are shown one per line in an editable text box, along with a checkbox for
 * applying them to every workspace. AskForConfirmation builds the dialog, blocks until it closes,
 * and then reads the final rule text and checkbox state. The click handlers registered while
 * building the controls are removed again in Dispose, which the using block calls.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using PlasticAvalonia;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Items;

namespace PlasticAvalonia.WorkspaceWindow.Views.Items.Dialogs
{
    internal class FilterRulesConfirmationDialog : PlasticDialog, System.IDisposable
    {
        internal CheckBox ApplyRulesToAllWorkspacesCheckBox { get { return mApplyRulesToAllWorkspacesCheckBox; } }
        internal Button OkButton { get { return mOkButton; } }
        internal Button CancelButton { get { return mCancelButton; } }
        internal TextBox Rules { get { return mRulesArea; } }

        /// <summary>
        /// Returns the rules as they stand when the dialog closes, so edits made in the text box
        /// are included. The checkbox value is read even when the box is hidden, and Result is true
        /// only when the dialog closed with DialogResult.Ok.
        /// </summary>
        internal static FilterRulesConfirmationData AskForConfirmation(
            Window parent,
            string[] rules,
            bool isAddOperation,
            bool isApplicableToAllWorkspaces)
        {
            using (FilterRulesConfirmationDialog dialog = new FilterRulesConfirmationDialog(
                rules, isAddOperation, isApplicableToAllWorkspaces))
            {
                var res = dialog.ShowDialogSync<DialogResult>(parent);

                return new FilterRulesConfirmationData(
                    dialog.mApplyRulesToAllWorkspacesCheckBox.IsChecked.Value,
                    dialog.GetRules())
                {
                    Result = res == DialogResult.Ok
                };
            }
        }

        /// <summary>
        /// Reverses GetRulesStr. For example, the joined text "*.tmp" + NewLine + "bin/" splits
        /// back into { "*.tmp", "bin/" }. Empty or null text yields an empty array rather than one
        /// blank rule.
        /// </summary>
        internal string[] GetRules()
        {
            if (string.IsNullOrEmpty(mRulesArea.Text))
                return new string[0];

            return mRulesArea.Text.Split(System.Environment.NewLine);
        }

        /// <summary>
        /// Explicit implementation, so it only runs through the interface, as the using block in
        /// AskForConfirmation does. It removes the handlers that BuildComponents attached through
        /// the same catcher.
        /// </summary>
        void System.IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mOkButton, OkButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Click);
        }

        /// <summary>
        /// Private, so the dialog is created only through AskForConfirmation.
        /// </summary>
        FilterRulesConfirmationDialog(
            string[] rules,
            bool isAddOperation,
            bool isApplicableToAllWorkspaces)
        {
            Title = PlasticLocalization.GetString(PlasticLocalization.Name.FilterRulesConfirmationDialogTitle);

            Width = DIALOG_WIDTH;

            BuildComponents(rules, isAddOperation, isApplicableToAllWorkspaces);

            // Runs after BuildComponents because mRulesArea does not exist until then.
            mRulesArea.FocusAsync();
        }

        void OkButton_Click(object sender, System.EventArgs e)
        {
            ((IPlasticDialogCloser)this).CloseDialog();
        }

        /// <summary>
        /// Cancel closes with an explicit DialogResult.Cancel, so AskForConfirmation reports Result
        /// as false.
        /// </summary>
        void CancelButton_Click(object sender, System.EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        /// <summary>
        /// A null rules array becomes empty text, which GetRules turns back into an empty array.
        /// </summary>
        string GetRulesStr(string[] rules)
        {
            if (rules == null)
                return string.Empty;

            return string.Join(System.Environment.NewLine, rules);
        }

        void BuildComponents(string[] rules, bool isAddOperation, bool isApplicableToAllWorkspaces)
        {
            SetTitle(Title);

            // The explanation text depends on whether the rules are being added or removed.
            SetExplanation(PlasticLocalization.GetString(isAddOperation ?
                    PlasticLocalization.Name.FilterRulesAddHelp :
                    PlasticLocalization.Name.FilterRulesRemoveHelp));

            mRulesArea = ControlBuilder.TextBoxes.CreateTextBoxMultiline(string.Empty);
            mRulesArea.FontFamily = ThemeFontFamilies.GetFontFamily(
                    ThemeFontFamilies.Name.Developer);

            mRulesArea.Text = GetRulesStr(rules);
            mRulesArea.Height = RULES_HEIGHT;

            mApplyRulesToAllWorkspacesCheckBox = ControlBuilder.Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.FilterRulesApplyAllWorkspaces));
            // The checkbox is hidden, not omitted, when the option does not apply, so reading it
            // later never meets a missing control.
            mApplyRulesToAllWorkspacesCheckBox.IsVisible = isApplicableToAllWorkspaces;

            AddComponents(
                EntriesPacker.CreateVPanel(
                    new Control[] { mRulesArea, mApplyRulesToAllWorkspacesCheckBox }));

            mOkButton = ControlBuilder.Buttons.CreatePrimaryButton(
                    PlasticLocalization.GetString(PlasticLocalization.Name.OkButton));
            // IsDefault and IsCancel let Enter and Escape trigger the OK and Cancel buttons.
            mOkButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(mOkButton, OkButton_Click);

            mCancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Click);

            AddButtons(mOkButton, mCancelButton);
        }

        CheckBox mApplyRulesToAllWorkspacesCheckBox;
        Button mOkButton;
        Button mCancelButton;
        TextBox mRulesArea;

        const int DIALOG_WIDTH = 620;
        const double RULES_HEIGHT = 125;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
