/*
 * Shows a modal dialog with one text box prefilled with a declaration's identifier. It returns the
 * edited text, or null when the dialog closes with anything other than Ok.
 */
using System.Threading.Tasks;

using Avalonia.Controls;

using AppUiFramework;

using Codice.CM.SemanticMerge.Gui;

using PlasticGui;

namespace SemanticMergeAvalonia.Merge
{
    internal class RenameDeclarationDialog : PlasticDialog
    {
        internal TextBox NameTextBox { get { return mNameTextBox; } }

        internal static async Task<string> RenameDeclarationAsync(Window owner, string identifier)
        {
            RenameDeclarationDialog dialog = new RenameDeclarationDialog(identifier);

            DialogResult result = await dialog.ShowDialog<DialogResult>(owner);

            if (result != DialogResult.Ok)
                return null;

            // The text is returned exactly as typed, with no checks, so it may equal the original
            // identifier or be empty.
            return dialog.mNameTextBox.Text;
        }

        RenameDeclarationDialog(string identifier)
        {
            Width = DIALOG_WIDTH;
            Title = SemanticLocalization.GetString(SemanticLocalization.Name.EditButtonText);

            mNameTextBox = ControlBuilder.TextBoxes.CreateTextBox();
            mNameTextBox.Text = identifier;

            Button okButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.OkButton));
            // IsDefault lets Enter close the dialog with Ok, and IsCancel on the cancel button
            // lets Escape close it with Cancel.
            okButton.IsDefault = true;
            okButton.Click += (sender, e) => Close(DialogResult.Ok);

            Button cancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            cancelButton.IsCancel = true;
            cancelButton.Click += (sender, e) => Close(DialogResult.Cancel);

            AddComponents(mNameTextBox);
            AddButtons(okButton, cancelButton);
        }

        readonly TextBox mNameTextBox;

        const double DIALOG_WIDTH = 400;
    }
}
