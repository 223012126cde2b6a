/*
 * Shows the comment-related preferences and writes them back to the GUI configuration. The
 * constructor builds two areas, for the empty-comment warnings and for the auto-inserted header
 * comment, and then loads their values from PlasticGuiConfig. Building must come first because it
 * creates the controls that loading fills. The combo box's selection handler shows the
 * custom-format text box and help button only in custom mode. SavePreferences copies the controls
 * back into the configuration and saves it. ValidateFields checks the custom format string on its
 * own, and Dispose detaches the handlers that building attached through the shared exception
 * catcher.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

using AppUiFramework;
using AppUiFramework.Theme;
using Codice.Client.Common;
using Codice.CM.Client.Gui;
using PlasticGui;
using AppUiFramework.Exceptions;
using AppUiFramework.ControlBuilder;

namespace PlasticAvalonia.Preferences.Comments
{
    internal class CommentsOptionsView : StackPanel, IPreferencesView
    {
        internal ComboBox AutoTextComboBox { get { return mAutoTextComboBox; } }
        internal CheckBox ShowEmptyCheckinCommentWarningCheck { get { return mEmptyCheckinCommentWarningCheckBox; } }
        internal CheckBox ShowEmptyShelveCommentWarningCheck { get { return mEmptyShelveCommentWarningCheckBox; } }

        /// <summary>
        /// Builds the controls before reading the configuration because InitializeValues writes
        /// into the fields that BuildComponents assigns.
        /// </summary>
        internal CommentsOptionsView(PlasticFlavor plasticFlavor)
        {
            BuildComponents(plasticFlavor);

            InitializeValues();
        }

        /// <summary>
        /// Removes the same two handlers that CreateCommentsAutoTextArea registered, through the
        /// same catcher instance.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(mAutoTextComboBox, CommentsAutoTextComboBox_Changed);
            mEventExceptionsCatcher.UnsetClickEvent(mHelpButton, HelpButton_Click);
        }

        internal bool ValidateFields()
        {
            // A format is only checked while the text box is enabled; otherwise validation passes.
            if (mAutoTextTextBox.IsEnabled)
            {
                try
                {
                    // The format gets four arguments: {0} username, {1} date, {2} a line break and
                    // {3} branch name. For example, "{1} {0}" formats fine, but "{0} {4}" or an
                    // unmatched brace throws and is reported. A null text also throws and is
                    // caught the same way.
                    string.Format(
                        mAutoTextTextBox.Text,
                        "username", "date", Environment.NewLine, "branch name");
                }
                catch (Exception)
                {
                    GuiMessage.ShowError(string.Format(
                        PlasticLocalization.GetString(PlasticLocalization.Name.HeaderAutoInsertCommentFormatError),
                        mAutoTextTextBox.Text));

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Works by comparing the displayed localized text of the selected item, so it needs an
        /// item to be selected and the custom entry to be in the combo's list.
        /// </summary>
        internal bool AutoTextModeIsCustomMode()
        {
            return
                mAutoTextComboBox.SelectedItem.ToString() ==
                PlasticLocalization.GetString(PlasticLocalization.Name.HeaderAutoInsertCommentCustomMode);
        }

        internal void SetFocusAutoTextTextBox()
        {
            mAutoTextTextBox.SelectAllAndFocusAsync();
        }

        bool IPreferencesView.SavePreferences()
        {
            PlasticGuiConfigData configData = PlasticGuiConfig.Get().Configuration;

            // IsChecked is a nullable bool, and .Value needs it to hold a value; InitializeValues
            // assigns plain bools from the configuration.
            configData.ShowEmptyCommentWarning = mEmptyCheckinCommentWarningCheckBox.IsChecked.Value;
            configData.ShowEmptyShelveCommentWarning = mEmptyShelveCommentWarningCheckBox.IsChecked.Value;

            // Stores the enum name whose numeric value equals the combo index. This relies on the
            // item list in CreateCommentsAutoTextArea being in the same order as
            // HeaderCommentMode.
            configData.HeaderCommentMode = GetHeaderCommentModeString(mAutoTextComboBox.SelectedIndex);

            // The header string is only overwritten in custom mode, so a previously saved custom
            // format survives a switch to another mode.
            if (AutoTextModeIsCustomMode())
                configData.HeaderCommentStr = mAutoTextTextBox.Text;

            PlasticGuiConfig.Get().Save();

            return true;
        }

        void CommentsAutoTextComboBox_Changed(object sender, EventArgs args)
        {
            // Outside custom mode the text is cleared and hidden, so no stale custom text remains
            // visible.
            if (!AutoTextModeIsCustomMode())
            {
                mAutoTextTextBox.Text = string.Empty;
                mAutoTextTextBox.IsVisible = false;
                mHelpButton.IsVisible = false;
                return;
            }

            mAutoTextTextBox.IsVisible = true;
            // Reloads the last saved custom format rather than anything typed before the mode was
            // changed.
            mAutoTextTextBox.Text = PlasticGuiConfig.Get().Configuration.HeaderCommentStr;

            SetFocusAutoTextTextBox();

            mHelpButton.IsVisible = true;
        }

        void HelpButton_Click(object sender, EventArgs args)
        {
            GuiMessage.ShowInformation(
                PlasticLocalization.GetString(PlasticLocalization.Name.HeaderCommentModeHelp_Message),
                PlasticLocalization.GetString(PlasticLocalization.Name.HeaderCommentModeHelp_Title));
        }

        void InitializeValues()
        {
            PlasticGuiConfigData configData = PlasticGuiConfig.Get().Configuration;

            mEmptyCheckinCommentWarningCheckBox.IsChecked = configData.ShowEmptyCommentWarning;
            mEmptyShelveCommentWarningCheckBox.IsChecked = configData.ShowEmptyShelveCommentWarning;

            // Maps the saved mode name back to an index; a missing name selects the first item.
            mAutoTextComboBox.SelectedIndex = GetHeaderCommentModeIndex(
                PlasticGuiConfig.Get().Configuration.HeaderCommentMode);

            // Only custom mode puts the saved format in the text box; other modes leave it as
            // built.
            if (mAutoTextComboBox.SelectedItem.ToString() ==
                PlasticLocalization.GetString(PlasticLocalization.Name.HeaderAutoInsertCommentCustomMode))
                mAutoTextTextBox.Text = configData.HeaderCommentStr;
        }

        static string GetHeaderCommentModeString(int index)
        {
            // Casting and calling ToString yields the enum member's name, or just the number if no
            // member has that value. For example, index 4 gives whichever member is declared with
            // value 4.
            return ((HeaderCommentMode)index).ToString();
        }

        static int GetHeaderCommentModeIndex(string typeString)
        {
            // A null or empty setting falls back to index 0, the first combo entry. An
            // unrecognized name makes Enum.Parse throw.
            if (string.IsNullOrEmpty(typeString))
                return 0;

            return (int)Enum.Parse(typeof(HeaderCommentMode), typeString);
        }

        void BuildComponents(PlasticFlavor plasticFlavor)
        {
            Spacing = 10;

            // The warning area is added above the auto-text area.
            Children.Add(CreateEmptyCommentWarningArea(plasticFlavor));
            Children.Add(CreateCommentsAutoTextArea(plasticFlavor));
        }

        Panel CreateEmptyCommentWarningArea(PlasticFlavor plasticFlavor)
        {
            StackPanel emptyCommentWarningArea = new StackPanel();
            emptyCommentWarningArea.Spacing = 10;

            // Gluon gets a different explanatory label from Plastic for the same checkboxes.
            TextBlock emptyCommentWarningLabel = TextBlocks.CreateTextBlock(
                plasticFlavor.IsPlastic()
                    ? PlasticLocalization.GetString(PlasticLocalization.Name.GetCommentEmptyMessage)
                    : PlasticLocalization.GetString(PlasticLocalization.Name.GluonGetCommentMessage));

            mEmptyCheckinCommentWarningCheckBox = Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.GetCommentEmptyCheckboxMsg));
            // A minimum height of zero lets the checkboxes shrink to their content.
            mEmptyCheckinCommentWarningCheckBox.MinHeight = 0;

            mEmptyShelveCommentWarningCheckBox = Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.GetShelveCommentEmptyCheckboxMsg));
            mEmptyShelveCommentWarningCheckBox.MinHeight = 0;

            emptyCommentWarningArea.Children.Add(emptyCommentWarningLabel);
            emptyCommentWarningArea.Children.Add(mEmptyCheckinCommentWarningCheckBox);
            emptyCommentWarningArea.Children.Add(mEmptyShelveCommentWarningCheckBox);

            return emptyCommentWarningArea;
        }

        Panel CreateCommentsAutoTextArea(PlasticFlavor plasticFlavor)
        {
            StackPanel commentsAutoTextArea = new StackPanel();

            // Only for Plastic SCM (unsupported/unimplemented for Gluon)
            if (plasticFlavor.IsGluon())
                commentsAutoTextArea.IsVisible = false;

            commentsAutoTextArea.Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop;

            TextBlock commentsAutoTextLabel = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.HeaderAutoInsertCommentText));

            commentsAutoTextLabel.Margin = new Thickness(0, 0, 0, 5);

            mAutoTextComboBox = ComboBoxes.CreateComboBox(false);

            // The order of these entries must match HeaderCommentMode, because the selected index
            // is converted directly to and from that enum.
            mAutoTextComboBox.ItemsSource = new List<string>()
            {
                PlasticLocalization.GetString(PlasticLocalization.Name.HeaderAutoInsertCommentNone),
                PlasticLocalization.GetString(PlasticLocalization.Name.HeaderAutoInsertCommentUserDate),
                PlasticLocalization.GetString(PlasticLocalization.Name.HeaderAutoInsertCommentDateUser),
                PlasticLocalization.GetString(PlasticLocalization.Name.HeaderAutoInsertCommentBranchName),
                PlasticLocalization.GetString(PlasticLocalization.Name.HeaderAutoInsertCommentCustomMode),
            };
            mAutoTextComboBox.Width = COMBOBOX_WIDTH;

            // The handler goes through the exception catcher, so Dispose has to unset it through
            // the same catcher.
            mEventExceptionsCatcher.SetSelectionChangedEvent(mAutoTextComboBox, CommentsAutoTextComboBox_Changed);

            mAutoTextTextBox = TextBoxes.CreateTextBox();
            mAutoTextTextBox.Margin = new Thickness(5, 0, 0, 0);
            mAutoTextTextBox.Width = TEXTBOX_WIDTH;

            mHelpButton = CreateHelpButton();
            mEventExceptionsCatcher.SetClickEvent(mHelpButton, HelpButton_Click);
            mHelpButton.Margin = new Thickness(5, 0, 0, 0);

            commentsAutoTextArea.Children.Add(commentsAutoTextLabel);
            // The combo, text box and help button sit on one horizontal row, and the help button
            // follows the text box.
            commentsAutoTextArea.Children.Add(
                EntriesPacker.CreateHPanel(0, 
                    mAutoTextComboBox, mAutoTextTextBox, mHelpButton));

            return commentsAutoTextArea;
        }

        Button CreateHelpButton()
        {
            Button helpButton = Buttons.CreateFlatButton();
            // A minimum height of 20 keeps the flat button compact around the small icon.
            helpButton.MinHeight = 20;

            Image helpImage = Images.CreateImage(
                PlasticImages.GetImage(PlasticImages.Name.Help, ThemeBrushes.Name.IconForeground),
                HELP_IMAGE_SIZE);

            helpButton.Content = helpImage;

            return helpButton;
        }

        CheckBox mEmptyCheckinCommentWarningCheckBox;
        CheckBox mEmptyShelveCommentWarningCheckBox;

        ComboBox mAutoTextComboBox;
        TextBox mAutoTextTextBox;
        Button mHelpButton;

        /// <summary>
        /// One catcher instance serves both registration and removal of the event handlers.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// Fixed widths in device-independent units keep the combo and the wider format text box
        /// aligned on one row.
        /// </summary>
        const int COMBOBOX_WIDTH = 160;
        const int TEXTBOX_WIDTH = 350;
        const double HELP_IMAGE_SIZE = 14;
    }
}
