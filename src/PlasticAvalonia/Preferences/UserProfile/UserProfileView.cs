/*
 * Renders a profile template supplied as a list of entries as Avalonia controls, and collects the
 * edited values back into matching result objects. BuildComponents derives a result list from the
 * template with ProfileUIResult.Build. Builder then walks the template and result lists index by
 * index, creates a checkbox, text box or combo box for each entry, and recurses into groups. Each
 * leaf control is recorded in a dictionary keyed by its result object. Every control's change
 * event calls the owner's dirty handler, while IsProfileValid and GetProfileResult first copy the
 * on-screen values into the results. Dispose detaches those handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;

using PlasticGui.Profile;

using WebAdmin.WebApi.Controllers.ConfigUi;

namespace PlasticAvalonia.Preferences.UserProfile
{
    internal class UserProfileView : StackPanel
    {
        internal UserProfileView(Action configurationDirtyHandler, List<object> uiTemplateEntries)
        {
            mConfigurationDirtyHandler = configurationDirtyHandler;
            BuildComponents(uiTemplateEntries);
        }

        internal bool IsProfileValid(out string errorMessage)
        {
            // Control values are pushed into the result objects first, because the validator
            // inspects those objects, which are the dictionary keys, and not the controls.
            UpdateResultFromControls(mControls);
            return ProfileUIResultValidator.IsValid(mControls.Keys.ToList(), out errorMessage);
        }

        internal List<object> GetProfileResult()
        {
            UpdateResultFromControls(mControls);
            // Only the top-level list is returned, but nested group items are filled too, because
            // every leaf result, including those inside groups, is a key in mControls.
            return mUiResultEntries;
        }

        internal void Dispose()
        {
            // Only leaf controls are in the dictionary, so group panels and labels have no
            // handlers to remove.
            foreach (Control control in mControls.Values)
            {
                UnsetEvent(control);
            }
        }

        /// <summary>
        /// Every edit handler only raises the dirty signal; the actual values are read from the
        /// controls later.
        /// </summary>
        void CheckBox_Click(object sender, RoutedEventArgs args)
        {
            mConfigurationDirtyHandler.Invoke();
        }

        /// <summary>
        /// The new text is ignored, because the value is read back through Builder.GetValue when
        /// results are needed.
        /// </summary>
        void TextBox_Changed(string newText)
        {
            mConfigurationDirtyHandler.Invoke();
        }

        void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            mConfigurationDirtyHandler.Invoke();
        }

        void BuildComponents(List<object> uiTemplateEntries)
        {
            // The result list mirrors the template entry for entry, so index i in one matches
            // index i in the other, which CreateControls depends on.
            mUiResultEntries = ProfileUIResult.Build(uiTemplateEntries);
            mControls = new Dictionary<object, Control>();
            // The top level starts with an empty description, so it gets no description label, and
            // the dictionary collects leaf controls from every nesting level.
            Builder.CreateControls(
                this, string.Empty, uiTemplateEntries, mUiResultEntries, mControls);

            foreach (Control control in mControls.Values)
            {
                SetEvent(control);
            }
        }

        void SetEvent(Control control)
        {
            // Checkboxes report edits through Click, text boxes through the catcher's observable
            // Text hook, and combo boxes through SelectionChanged.
            CheckBox checkBox = control as CheckBox;
            if (checkBox != null)
            {
                mEventExceptionsCatcher.SetClickEvent(checkBox, CheckBox_Click);
                return;
            }

            TextBox textBox = control as TextBox;
            if (textBox != null)
            {
                mEventExceptionsCatcher.SetObservableTextProperty(textBox, TextBox_Changed);
            }

            ComboBox comboBox = control as ComboBox;
            if (comboBox != null)
            {
                mEventExceptionsCatcher.SetSelectionChangedEvent(
                    comboBox, ComboBox_SelectionChanged);
            }
        }

        /// <summary>
        /// Removes the same handler for each control type that SetEvent attached.
        /// </summary>
        void UnsetEvent(Control control)
        {
            CheckBox checkBox = control as CheckBox;
            if (checkBox != null)
            {
                mEventExceptionsCatcher.UnsetClickEvent(checkBox, CheckBox_Click);
                return;
            }

            TextBox textBox = control as TextBox;
            if (textBox != null)
            {
                mEventExceptionsCatcher.UnsetObservableTextProperty(textBox, TextBox_Changed);
                return;
            }

            ComboBox comboBox = control as ComboBox;
            if (comboBox != null)
            {
                mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                    comboBox, ComboBox_SelectionChanged);
            }
        }

        static void UpdateResultFromControls(Dictionary<object, Control> controls)
        {
            foreach (KeyValuePair<object, Control> pair in controls)
            {
                // For example, a checkbox gives "True" or "False" (empty when IsChecked is unset),
                // a text box its Text, and a combo box its selected item.
                string value = Builder.GetValue(pair.Value);

                // Only input and combo box results accept a value.
                if (pair.Key is InputResult)
                {
                    ((InputResult)pair.Key).SetResult(value);
                }
                else if (pair.Key is ComboboxResult)
                {
                    ((ComboboxResult)pair.Key).SetResult(value);
                }
                else//ignore group
                    continue;
            }
        }

        List<object> mUiResultEntries;
        /// <summary>
        /// Maps each leaf result object to the control that edits it, and groups get no entry.
        /// </summary>
        Dictionary<object, Control> mControls;

        readonly Action mConfigurationDirtyHandler;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        static class Builder
        {
            /// <summary>
            /// Builds the controls for one template level, collects them, and adds them to
            /// parentView in a single AddRange call at the end.
            /// </summary>
            internal static void CreateControls(
                Panel parentView,
                string description,
                List<object> uiTemplateEntries,
                List<object> uiResultEntries,
                Dictionary<object, Control> controls)
            {
                List<Control> uiControls = new List<Control>();

                // Only group levels pass a description, and it is shown in italics above their
                // entries.
                if (!string.IsNullOrEmpty(description))
                {
                    TextBlock descriptionLabel = CreateDescriptionLabel(description);
                    descriptionLabel.Margin = new Thickness(0, 15, 0, 0);
                    uiControls.Add(descriptionLabel);
                }

                for (int i = 0; i < uiTemplateEntries.Count; i++)
                {
                    if (uiTemplateEntries[i] is Input)
                    {
                        Input input = (Input)uiTemplateEntries[i];

                        Control inputControl;
                        // A YesNo input comes back as a bare checkbox; any other input comes back
                        // as a label and a text box in a horizontal panel.
                        Control inputArea = CreateInputArea(input, out inputControl);

                        // ShouldAddPadding receives the whole list, the index and the name size,
                        // and when it returns true the entry gets a 15-unit top gap.
                        if (ProfileUILayout.ShouldAddPadding(
                            uiTemplateEntries, i, input.Texts.NameSize))
                        {
                            inputArea.Margin = new Thickness(0, 15, 0, 0);
                        }

                        uiControls.Add(inputArea);
                        // The key is the result at the same index, so the two lists must have the
                        // same shape.
                        controls.Add(uiResultEntries[i], inputControl);
                    }
                    else if (uiTemplateEntries[i] is Combobox)
                    {
                        Combobox comboBox = (Combobox)uiTemplateEntries[i];

                        ComboBox comboBoxControl;
                        Panel comboBoxArea = CreateComboBoxArea(comboBox, out comboBoxControl);

                        if (ProfileUILayout.ShouldAddPadding(
                            uiTemplateEntries, i, comboBox.Texts.NameSize))
                        {
                            comboBoxArea.Margin = new Thickness(0, 15, 0, 0);
                        }

                        uiControls.Add(comboBoxArea);
                        controls.Add(uiResultEntries[i], comboBoxControl);
                    }
                    else if (uiTemplateEntries[i] is Group)
                    {
                        Group group = (Group)uiTemplateEntries[i];

                        StackPanel groupPanel = new StackPanel();

                        TextBlock displayNameLabel = CreateLabel(group.Texts);
                        displayNameLabel.FontWeight = FontWeight.Bold;
                        groupPanel.Children.Add(displayNameLabel);

                        // Recurses with the group's own panel, description, child entries and the
                        // nested result items of the GroupResult at the same index. The group
                        // itself gets no dictionary entry.
                        CreateControls(
                            groupPanel,
                            group.Texts.Description,
                            group.UIElements,
                            ((GroupResult)uiResultEntries[i]).Items,
                            controls);

                        groupPanel.Margin = new Thickness(0, 15, 0, 0);

                        uiControls.Add(groupPanel);
                    }
                }

                // Template entries that are not an Input, a Combobox or a Group produce no
                // control.
                parentView.Children.AddRange(uiControls);
            }

            internal static string GetValue(Control control)
            {
                CheckBox checkBox = control as CheckBox;
                if (checkBox != null)
                    return checkBox.IsChecked.ToString();

                TextBox textBox = control as TextBox;
                if (textBox != null)
                    return textBox.Text;

                ComboBox comboBox = control as ComboBox;
                // The cast expects the combo box items to be strings.
                if (comboBox != null)
                    return (string)comboBox.SelectedItem;

                // Any other control type yields null.
                return null;
            }

            static Control CreateInputArea(Input input, out Control inputControl)
            {
                if (input.InputType == Input.Type.YesNo)
                {
                    // The checkbox carries the display name as its own text, so it serves as both
                    // the area and the control, with no separate label.
                    inputControl = CreateCheckBox(input);
                    return inputControl;
                }

                TextBlock inputLabel = CreateLabel(input.Texts);
                inputControl = CreateTextBox(input);
                return EntriesPacker.CreateEntriesHPanel(
                    HORIZONTAL_ALIGNMENT, inputLabel, inputControl);
            }

            static Panel CreateComboBoxArea(Combobox comboBox, out ComboBox comboBoxControl)
            {
                TextBlock label = CreateLabel(comboBox.Texts);

                comboBoxControl = CreateComboBox(comboBox);

                // A null description becomes an empty italic label, placed right-aligned below the
                // combo box.
                TextBlock description = CreateDescriptionLabel(
                    comboBox.Texts.Description);
                description.HorizontalAlignment = HorizontalAlignment.Right;

                return EntriesPacker.CreateVPanel(label, comboBoxControl, description);
            }

            static ComboBox CreateComboBox(Combobox comboBox)
            {
                ComboBox ui = ControlBuilder.ComboBoxes.CreateComboBox(false);
                ui.ItemsSource = comboBox.Values;
                // The initial selection comes from the template's SelectedIndex, indexing into its
                // Values.
                ui.SelectedIndex = comboBox.SelectedIndex;
                return ui;
            }

            static CheckBox CreateCheckBox(Input input)
            {
                CheckBox ui = ControlBuilder.Checkboxes.CreateCheckBox(
                    input.Texts.DisplayName);
                // ConvertInput.ToBool turns the input into the initial checked state.
                ui.IsChecked = ConvertInput.ToBool(input);
                return ui;
            }

            static TextBox CreateTextBox(Input input)
            {
                // Password inputs get a password text box, and every other non-YesNo input gets a
                // plain one.
                TextBox ui = input.InputType == Input.Type.Password ?
                    ControlBuilder.TextBoxes.CreatePasswordTextBox() :
                    ControlBuilder.TextBoxes.CreateTextBox();

                // The tooltip is only set when the description has text.
                if (!string.IsNullOrEmpty(input.Texts.Description))
                    ToolTip.SetTip(ui, input.Texts.Description);

                ui.Text = input.Value;
                return ui;
            }

            static TextBlock CreateDescriptionLabel(string description)
            {
                TextBlock uiDescription = ControlBuilder.TextBlocks.CreateTextBlock(
                    description ?? string.Empty);
                uiDescription.FontStyle = FontStyle.Italic;
                return uiDescription;
            }

            static TextBlock CreateLabel(Texts texts)
            {
                return ControlBuilder.TextBlocks.CreateTextBlock(texts.DisplayName);
            }

            const int HORIZONTAL_ALIGNMENT = 150;
        }
    }
}
