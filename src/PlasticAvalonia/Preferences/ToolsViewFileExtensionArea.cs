/*
 * Builds one horizontal row for the tools preferences view: a three-option radio group (all files,
 * directory, extension) followed by an extension text box. Both controls are kept in fields of the
 * partial class, and their click and text-change handlers are wired here, before the row is
 * returned.
 */
using System.Collections.Generic;

using Avalonia.Controls;

using AppUiFramework;
using AppUiFramework.Controls;

using PlasticGui;

using PlasticAvalonia.Ui;

namespace PlasticAvalonia.Preferences
{
    internal partial class ToolsView
    {
        Panel CreateFileExtensionArea()
        {
            // The group name is prefixed with mViewType, so each ToolsView instance gets its own
            // radio group and its buttons stay separate from those of other instances.
            mTypeRadioButtonGroup = ControlBuilder.Buttons.CreateRadioButtonGroup(
                mViewType + "ToolTypeGroup",
                new List<string>
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.AllFiles),
                    PlasticLocalization.GetString(PlasticLocalization.Name.Directory),
                    PlasticLocalization.GetString(PlasticLocalization.Name.Extension)
                });

            mTypeRadioButtonGroup.AddClickEvent(TypeRadioGroup_Changed);

            mFileExtensionField = ControlBuilder.TextBoxes.CreateTextBox();
            mFileExtensionField.Width = EXTENSION_FIELD_WIDTH;

            mEventExceptionsCatcher.SetObservableTextProperty(
                mFileExtensionField, FileExtensionField_TextChanged);

            // The radio buttons come first and the text box last, which sets their left-to-right
            // order in the row.
            List<Control> controls = new List<Control>(mTypeRadioButtonGroup.RadioButtons);
            controls.Add(mFileExtensionField);

            return EntriesPacker.CreateHPanel(UiConstants.ENTRY_SPACE, controls.ToArray());
        }

        const int EXTENSION_FIELD_WIDTH = 150;
    }
}
