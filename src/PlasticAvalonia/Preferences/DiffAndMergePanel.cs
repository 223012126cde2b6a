/*
 * Builds the diff-and-merge preferences page as a vertical stack of three groups (comparison
 * method and encodings, merge conflict resolution, and merge view behavior), then loads stored
 * settings into those controls. The constructor must build the controls before InitializeValues
 * runs, because the fields it writes to are only assigned while each group is created.
 * SavePreferences maps the other way: it reads the controls back into the GUI configuration and
 * the client configuration and saves both. The comparison method is stored and restored by its
 * position in the combo box, while encodings are matched by their string value against the combo's
 * item list.
 */
using System;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;

using Codice.Client.Common;
using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.Merge;

using MergetoolGui;

using PlasticGui;
using Avalonia.Controls.Templates;
using AppUiFramework.Theme;

namespace PlasticAvalonia.Preferences
{
    /// <summary>
    /// Preference page that owns every diff and merge control; the internal properties below hand
    /// out the same control instances the page creates and reads.
    /// </summary>
    internal class DiffAndMergePanel : StackPanel, IPreferencesView
    {
        internal ComboBox ComparisonMethodChoice { get { return mComparisonComboBox; } }
        internal ComboBox DefaultEncodingChoice { get { return mDefaultEncodingComboBox; } }
        internal ComboBox ResultEncodingChoice { get { return mResultEncodingComboBox; } }
        internal CheckBox CloseMergeViewCheckbox { get { return mCloseMergeViewCheckbox; } }
        internal CheckBox MergeWithChangesCheckBox { get { return mMergeWithChangesCheckBox; } }
        internal RadioButton ManualConflictResolutionRadioButton { get { return mManualConflictResolutionRadioButton; } }
        internal RadioButton AutomaticConflictResolutionRadioButton { get { return mAutomaticConflictResolutionRadioButton; } }

        /// <summary>
        /// Order matters: BuildComponents assigns all control fields, and InitializeValues then
        /// selects values in them.
        /// </summary>
        internal DiffAndMergePanel(PlasticFlavor plasticFlavor)
        {
            BuildComponents(plasticFlavor);
            InitializeValues();
        }

        /// <summary>
        /// Writes the current control state into both configuration stores and always reports
        /// success.
        /// </summary>
        bool IPreferencesView.SavePreferences()
        {
            PlasticGuiConfigData data = PlasticGuiConfig.Get().Configuration;

            // The selected combo index goes straight to ComparisonMethod, so the item order set in
            // CreateComparisonMethodAndEncodingArea must match the indices that mapping expects.
            data.ComparisonMethod = ComparisonMethod.GetStringFromTypeIndex(mComparisonComboBox.SelectedIndex);
            // Encodings are stored as the selected item's string; InitializeValues sets an index
            // for both encoding combos, falling back to 0, so an item is selected whenever the
            // lists are not empty.
            data.Encoding = mDefaultEncodingComboBox.SelectedItem.ToString();
            data.ResultEncoding = mResultEncodingComboBox.SelectedItem.ToString();
            data.MergeResolutionType = GetMergeResolutionString(mAutomaticConflictResolutionRadioButton);
            data.CloseMergeAndOpenPendingChanges = mCloseMergeViewCheckbox.IsChecked.Value;

            // The merge-with-pending-changes flag lives in the client configuration, not the GUI
            // configuration, so it is saved separately before the GUI settings.
            ClientConfigData clientConfigData = ClientConfig.Get().GetClientConfigData();

            clientConfigData.SetMergeWithPendingChanges(mMergeWithChangesCheckBox.IsChecked.Value);

            ClientConfig.Get().Save(clientConfigData);
            PlasticGuiConfig.Get().Save();

            return true;
        }

        /// <summary>
        /// Reads the GUI configuration and the client configuration and selects the matching values
        /// in the controls.
        /// </summary>
        void InitializeValues()
        {
            PlasticGuiConfigData data = PlasticGuiConfig.Get().Configuration;

            mComparisonComboBox.SelectedIndex = ComparisonMethod.GetTypeIndexFromString(data.ComparisonMethod);

            SelectItemInComboBox(mDefaultEncodingComboBox, data.Encoding);
            SelectItemInComboBox(mResultEncodingComboBox, data.ResultEncoding);

            // Any stored value other than the CONFLICT name, including null, selects the automatic
            // (smart merge) option.
            SetConflictResolutionMode(data.MergeResolutionType,
                                      mManualConflictResolutionRadioButton,
                                      mAutomaticConflictResolutionRadioButton);

            mCloseMergeViewCheckbox.IsChecked = data.CloseMergeAndOpenPendingChanges;
            // The close-merge-view and merge-with-changes values are loaded even when the behavior
            // area is hidden, so saving writes them back unchanged.
            mMergeWithChangesCheckBox.IsChecked = ClientConfig.Get().MergeWithPendingChanges();
        }

        static void SelectItemInComboBox(
            ComboBox comboBox,
            string value)
        {
            comboBox.SelectedIndex = GetEncodingIndex(
                comboBox, value);
        }

        /// <summary>
        /// Returns the position of value in the combo's string items, or 0 (the first item) when
        /// value is null or not in the list. For example, a stored name missing from the encoding
        /// list selects item 0. The items must be strings for the Cast to succeed.
        /// </summary>
        static int GetEncodingIndex(ComboBox comboBox, string value)
        {
            if (value == null)
                return 0;

            int encodingIndex = comboBox.ItemsSource.Cast<string>().ToList().IndexOf(value);

            if (encodingIndex == -1)
                return 0;

            return encodingIndex;
        }

        static void SetConflictResolutionMode(
            string conflictResolution,
            RadioButton manualConflictResolutionRadioButton,
            RadioButton automaticConflictResolutionRadioButton)
        {
            // The stored setting is compared with the enum member's name, matching the format
            // GetMergeResolutionString writes.
            if (conflictResolution == MergeResolutionType.CONFLICT.ToString())
            {
                manualConflictResolutionRadioButton.IsChecked = true;
                return;
            }

            automaticConflictResolutionRadioButton.IsChecked = true;
        }

        /// <summary>
        /// Inverse of SetConflictResolutionMode: automatic checked gives SMART_MERGE, anything else
        /// gives CONFLICT, so a value saved and reloaded selects the same button.
        /// </summary>
        static string GetMergeResolutionString(
            RadioButton automaticConflictResolutionRadioButton)
        {
            if (automaticConflictResolutionRadioButton.IsChecked.Value)
                return MergeResolutionType.SMART_MERGE.ToString();

            return MergeResolutionType.CONFLICT.ToString();
        }

        /// <summary>
        /// Adds the page label and the three groups in display order; the behavior group is created
        /// for every flavor but shown only when IsPlastic is true.
        /// </summary>
        void BuildComponents(PlasticFlavor plasticFlavor)
        {
            TextBlock pageLabel = ControlBuilder.TextBlocks.CreateTextBlock(PlasticLocalization.GetString(PlasticLocalization.Name.PreferencesDiffMergePageLabel));

            Panel comparisonMethodAndEncodingArea = CreateComparisonMethodAndEncodingArea();

            Panel mergeConflictResolutionArea = CreateMergeConflictResolutionArea();

            Panel mergeViewBehaviorArea = CreateMergeViewBehaviorArea();

            Children.Add(pageLabel);
            Children.Add(comparisonMethodAndEncodingArea);
            Children.Add(mergeConflictResolutionArea);
            Children.Add(mergeViewBehaviorArea);

            mergeViewBehaviorArea.IsVisible = plasticFlavor.IsPlastic();
        }

        /// <summary>
        /// Creates the comparison combo and the two encoding combos and stores them in fields; each
        /// label has a left indent of 30 and a fixed width so the combos line up.
        /// </summary>
        Panel CreateComparisonMethodAndEncodingArea()
        {
            StackPanel result = new StackPanel
            {
                Margin = new Thickness(0, 20, 0, 0)
            };

            TextBlock comparisonAndEncodingLabel = ControlBuilder.TextBlocks.CreateTextBlock(PlasticLocalization.GetString(PlasticLocalization.Name.PreferencesComparisonAndEncoding));
            comparisonAndEncodingLabel.Margin = new Thickness(0, 0, 0, 5);

            TextBlock comparisonMethodLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.ComparisonAndEncodingDefaultMethod));
            comparisonMethodLabel.Margin = new Thickness(30, 0, 0, 0);
            comparisonMethodLabel.Width = LABELS_WIDTH;

            TextBlock defaultEncodingLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                MergetoolLocalization.GetString(MergetoolLocalization.Name.ComparisonAndEncodingDefaultEncoding));
            defaultEncodingLabel.Margin = new Thickness(30, 0, 0, 0);
            defaultEncodingLabel.Width = LABELS_WIDTH;

            TextBlock resultEncodingLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                MergetoolLocalization.GetString(MergetoolLocalization.Name.ComparisonAndEncodingResultEncoding));
            resultEncodingLabel.Margin = new Thickness(30, 0, 0, 0);
            resultEncodingLabel.Width = LABELS_WIDTH;

            mComparisonComboBox = ControlBuilder.ComboBoxes.CreateComboBox();
            // Four entries in fixed order (binary, lines, words, auto-detect); the saved
            // comparison method is just the index into this array.
            mComparisonComboBox.ItemsSource = new string[]
            {
                MergetoolLocalization.GetString(MergetoolLocalization.Name.BinaryComparison),
                MergetoolLocalization.GetString(MergetoolLocalization.Name.LinesComparison),
                MergetoolLocalization.GetString(MergetoolLocalization.Name.ComparisonAndEncodingWordsMethod),
                MergetoolLocalization.GetString(MergetoolLocalization.Name.ComparisonAndEncodingAutoDetect)
            };
            mComparisonComboBox.Margin = new Thickness(5);
            mComparisonComboBox.Width = COMBO_BOX_WIDTH;

            mDefaultEncodingComboBox = ControlBuilder.ComboBoxes.CreateComboBox();
            // Each encoding string is drawn by CreateEncodingComboItem, while the item itself
            // stays a string for GetEncodingIndex and SavePreferences.
            mDefaultEncodingComboBox.ItemTemplate = new FuncDataTemplate<string>(
                (e, _) => CreateEncodingComboItem(e));
            mDefaultEncodingComboBox.ItemsSource = EncodingManager.GetEncodingValues();
            mDefaultEncodingComboBox.Margin = new Thickness(5);
            mDefaultEncodingComboBox.Width = COMBO_BOX_WIDTH;

            mResultEncodingComboBox = ControlBuilder.ComboBoxes.CreateComboBox();
            mResultEncodingComboBox.ItemTemplate = new FuncDataTemplate<string>(
                (e, _) => CreateEncodingComboItem(e));
            mResultEncodingComboBox.ItemsSource = EncodingManager.GetEncodingValues();
            mResultEncodingComboBox.Margin = new Thickness(5);
            mResultEncodingComboBox.Width = COMBO_BOX_WIDTH;

            result.Children.Add(comparisonAndEncodingLabel);
            // Each row pairs a label with its combo in a horizontal panel.
            result.Children.Add(EntriesPacker.CreateHPanel(
                0, comparisonMethodLabel, mComparisonComboBox));
            result.Children.Add(EntriesPacker.CreateHPanel(
                0, defaultEncodingLabel, mDefaultEncodingComboBox));
            result.Children.Add(EntriesPacker.CreateHPanel(
                0, resultEncodingLabel, mResultEncodingComboBox));

            return result;
        }

        Panel CreateMergeConflictResolutionArea()
        {
            StackPanel result = new StackPanel
            {
                Margin = new Thickness(0, 20, 0, 0)
            };

            TextBlock mergeConflictResolutionLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.ComparisonAndEncodingMergeResolution));
            mergeConflictResolutionLabel.Margin = new Thickness(0, 0, 0, 5);

            // The two options form one named group; the list order makes RadioButtons[0] the
            // manual option and RadioButtons[1] the smart merge option, which the indices below
            // depend on.
            var radioGroup = ControlBuilder.Buttons.CreateRadioButtonGroup(
                "DiffAndMergeGroup",
                new System.Collections.Generic.List<string>()
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.ComparisonAndEncodingManualResolution),
                    PlasticLocalization.GetString(PlasticLocalization.Name.ComparisonAndEncodingSmartMergeResolution)
                },
                new System.Collections.Generic.List<string>()
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.ComparisonAndEncodingManualResolutionTooltip),
                    PlasticLocalization.GetString(PlasticLocalization.Name.ComparisonAndEncodingSmartMergeTooltip)
                });

            mManualConflictResolutionRadioButton = radioGroup.RadioButtons[0];
            mAutomaticConflictResolutionRadioButton = radioGroup.RadioButtons[1];

            mManualConflictResolutionRadioButton.Margin = new Thickness(30, 0, 0, 0);
            mAutomaticConflictResolutionRadioButton.Margin = new Thickness(30, 0, 0, 0);

            result.Children.Add(mergeConflictResolutionLabel);
            result.Children.Add(mManualConflictResolutionRadioButton);
            result.Children.Add(mAutomaticConflictResolutionRadioButton);

            return result;
        }

        Panel CreateMergeViewBehaviorArea()
        {
            StackPanel result = new StackPanel()
            {
                Margin = new Thickness(0, 20, 0, 0)
            };

            TextBlock behaviorLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.ComparisonAndEncodingBehavior));

            mCloseMergeViewCheckbox = ControlBuilder.Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.ComparisonAndEncodingCloseMergeView));
            mCloseMergeViewCheckbox.Margin = new Thickness(30, 5, 0, 0);

            // The label is two lines: the option text, then its explanation in parentheses on a
            // new line.
            mMergeWithChangesCheckBox = ControlBuilder.Checkboxes.CreateCheckBox(
                $"{PlasticLocalization.GetString(PlasticLocalization.Name.ComparisonAndEncodingMergeWithPendingChanges)}\n" +
                $"({PlasticLocalization.GetString(PlasticLocalization.Name.ComparisonAndEncodingMergeWithPendingChangesExplain)})");
            mMergeWithChangesCheckBox.Margin = new Thickness(30, 5, 0, 0);

            result.Children.Add(behaviorLabel);
            result.Children.Add(mCloseMergeViewCheckbox);
            result.Children.Add(mMergeWithChangesCheckBox);

            return result;
        }

        /// <summary>
        /// Picks the visual for one encoding entry: null or empty names give no control, predefined
        /// names a plain text line, and any other name a system encoding line.
        /// </summary>
        Control CreateEncodingComboItem(
            string encodingName)
        {
            if (string.IsNullOrEmpty(encodingName))
                return null;

            if (EncodingManager.IsPredefinedEncoding(encodingName))
            {
                return BuildComboItemForPredefinedEncoding(encodingName);
            }

            return BuildComboItemForSystemEncoding(encodingName);
        }

        static Control BuildComboItemForPredefinedEncoding(string encodingName)
        {
            TextBlock textBlock = ControlBuilder.TextBlocks.CreateTextBlock(encodingName);
            textBlock.VerticalAlignment = VerticalAlignment.Center;

            return textBlock;
        }

        /// <summary>
        /// Other names are resolved with Encoding.GetEncoding, which throws for names it does not
        /// recognize. The row shows the encoding's display name followed by a smaller label of the
        /// form "webname (codepage)".
        /// </summary>
        static Control BuildComboItemForSystemEncoding(string encodingName)
        {
            System.Text.Encoding encoding = System.Text.Encoding.GetEncoding(encodingName);

            StackPanel result = new StackPanel()
            {
                Orientation = Orientation.Horizontal
            };

            TextBlock textBlock = ControlBuilder.TextBlocks.CreateTextBlock(encoding.EncodingName);
            textBlock.VerticalAlignment = VerticalAlignment.Center;

            TextBlock secondaryText = ControlBuilder.TextBlocks.CreateLabelTextBlock(
                string.Format("{0} ({1})", encoding.WebName, encoding.CodePage.ToString()));
            secondaryText.Margin = ControlBuilder.Margin.DefaultLeft;
            secondaryText.VerticalAlignment = VerticalAlignment.Center;
            secondaryText.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Smaller);

            result.Children.Add(textBlock);
            result.Children.Add(secondaryText);
            return result;
        }

        ComboBox mComparisonComboBox;
        ComboBox mDefaultEncodingComboBox;
        ComboBox mResultEncodingComboBox;
        CheckBox mCloseMergeViewCheckbox;
        CheckBox mMergeWithChangesCheckBox;
        RadioButton mManualConflictResolutionRadioButton;
        RadioButton mAutomaticConflictResolutionRadioButton;

        const int HORIZONTAL_MARGIN = 30;
        /// <summary>
        /// Fixed widths in pixels: 150 for the row labels and 350 for the combo boxes.
        /// </summary>
        const int LABELS_WIDTH = 150;
        const int COMBO_BOX_WIDTH = 350;
    };
}
