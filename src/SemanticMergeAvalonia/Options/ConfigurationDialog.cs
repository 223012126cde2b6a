/*
 * Shows a modal dialog for three SemanticToolInfo settings: two check boxes and a tab-size text
 * box. On Ok it returns a clone of the given settings holding the edited values. On any other
 * result it returns null, and the passed object is not modified here.
 */
using System.Threading.Tasks;

using Avalonia.Controls;

using AppUiFramework;

using Codice.CM.SemanticMerge.Gui;
using Codice.CM.SemanticMerge.Gui.Model;

using PlasticGui;

namespace SemanticMergeAvalonia.Options
{
    internal class ConfigurationDialog : PlasticDialog
    {
        internal CheckBox ProcessAllMergesCheckBox { get { return mProcessAllMergesCheckBox; } }

        internal static async Task<SemanticToolInfo> ShowConfigurationDialog(
            Window owner, SemanticToolInfo toolInfo)
        {
            ConfigurationDialog dialog = new ConfigurationDialog(toolInfo);

            DialogResult result = await dialog.ShowDialog<DialogResult>(owner);

            if (result != DialogResult.Ok)
                return null;

            // A non-null return is always a new object from Clone, never the toolInfo that was
            // passed in.
            return dialog.BuildConfiguration(toolInfo);
        }

        ConfigurationDialog(SemanticToolInfo toolInfo)
        {
            Width = DIALOG_WIDTH;
            Title = SemanticLocalization.GetString(SemanticLocalization.Name.Configuration);

            // Each check box label is built from the property name through nameof and
            // TextFromName, so renaming the property also changes the displayed label.
            mMergeDeclarationsCheckBox = BuildCheckBox(
                nameof(SemanticToolInfo.MergeDeclarations), toolInfo.MergeDeclarations);
            mProcessAllMergesCheckBox = BuildCheckBox(
                nameof(SemanticToolInfo.ProcessAllMerges), toolInfo.ProcessAllMerges);

            mTabSpacesTextBox = ControlBuilder.TextBoxes.CreateTextBox();
            mTabSpacesTextBox.Text = toolInfo.TabSpaces.ToString();

            Button okButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.OkButton));
            okButton.IsDefault = true;
            okButton.Click += (sender, e) => Close(DialogResult.Ok);

            Button cancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            cancelButton.IsCancel = true;
            cancelButton.Click += (sender, e) => Close(DialogResult.Cancel);

            AddComponents(
                mMergeDeclarationsCheckBox,
                mProcessAllMergesCheckBox,
                ControlBuilder.TextBlocks.CreateTextBlock(
                    TextFromName.Build(nameof(SemanticToolInfo.TabSpaces))),
                mTabSpacesTextBox);
            AddButtons(okButton, cancelButton);
        }

        /// <summary>
        /// A check box counts as true only when IsChecked is exactly true, so an indeterminate null
        /// reads as false. The tab size changes only for a positive integer: "4" sets 4, while "0",
        /// "-2", "abc" or an empty box keep the cloned value.
        /// </summary>
        SemanticToolInfo BuildConfiguration(SemanticToolInfo toolInfo)
        {
            SemanticToolInfo result = toolInfo.Clone();
            result.MergeDeclarations = mMergeDeclarationsCheckBox.IsChecked == true;
            result.ProcessAllMerges = mProcessAllMergesCheckBox.IsChecked == true;

            if (int.TryParse(mTabSpacesTextBox.Text, out int tabSpaces) && tabSpaces > 0)
                result.TabSpaces = tabSpaces;

            return result;
        }

        static CheckBox BuildCheckBox(string name, bool isChecked)
        {
            CheckBox result = new CheckBox();
            result.Content = TextFromName.Build(name);
            result.IsChecked = isChecked;
            return result;
        }

        readonly CheckBox mMergeDeclarationsCheckBox;
        readonly CheckBox mProcessAllMergesCheckBox;
        readonly TextBox mTabSpacesTextBox;

        const double DIALOG_WIDTH = 400;
    }
}
