/*
 * Builds the code editor preferences page, where the user picks a font, a tab size and column
 * guides, toggles tab conversion and the display of whitespace and line endings, and sees each
 * change right away in a sample text editor. BuildComponents fills every control from
 * PlasticGuiConfig, and each change handler copies the new value into the sample editor's options.
 * Nothing is stored until SavePreferences runs; it first announces the differences through
 * CodeEditorSettingsUpdater, then writes them to the config and saves it. The view also listens to
 * that updater and to the column guides menu, so changes made elsewhere reach its controls.
 * Dispose undoes these registrations.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using DiffAvalonia;
using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using AvaloniaEdit;
using CodiceApp;
using Codice.Client.Common.Threading;
using MergetoolGui;
using PlasticGui;
using AppUiFramework.Theme.Style;

namespace PlasticAvalonia.Preferences.CodeEditor
{
    class CodeEditorView : StackPanel,
        IPreferencesView,
        IColumnGuidesListener,
        CodeEditorSettingsUpdater.IChangeListener
    {
        public ComboBox EditorFontComboBox { get { return mEditorFontComboBox; } }
        public ComboBox TabsComboBox { get { return mTabsComboBox; } }
        public CheckBox ConvertTabsCheckBox { get { return mConvertTabsCheckBox; } }
        public CheckBox ViewWhitespacesCheckBox { get { return mViewWhitespacesCheckBox; } }
        public CheckBox ViewLineEndingsCheckBox { get { return mViewLineEndingsCheckBox; } }
        public Button RestoreToDefaultButton { get { return mRestoreToDefaultButton; } }
        public Button ColumnGuidesDropDownButton { get { return mColumnGuidesDropDownButton; } }
        public ColumnGuidesMenu ColumnGuidesMenu { get { return mColumnGuidesMenu; } }

        /// <summary>
        /// The controls are built and their handlers attached before the view registers with the
        /// updater, so any callback always finds every control present.
        /// </summary>
        public CodeEditorView()
        {
            BuildComponents();

            CodeEditorSettingsUpdater.AddChangeListener(this);
        }

        /// <summary>
        /// UpdateCodeEditorSettings has to run before the config fields are overwritten, because it
        /// compares the stored values with the UI; after the assignments every comparison would
        /// find them equal and no change would be announced. The column guides are read back by
        /// parsing the drop-down caption. Always returns true.
        /// </summary>
        public bool SavePreferences()
        {
            PlasticGuiConfigData configData = PlasticGuiConfig.Get().Configuration;

            UpdateCodeEditorSettings(configData);

            configData.TextEditorFontFamily = ((FontFamily) mEditorFontComboBox.SelectedItem)?.Name;
            configData.EditorOptionsTabSize = mTabSizes[mTabsComboBox.SelectedIndex];
            configData.EditorOptionsColumnGuides = GetSelectedColumnGuides(mColumnGuidesDropDownButton.Content.ToString());
            configData.EditorOptionsConvertTabsToSpaces = mConvertTabsCheckBox.IsChecked.Value;
            configData.EditorOptionsShowWhiteSpaces = mViewWhitespacesCheckBox.IsChecked.Value;
            configData.EditorOptionsShowEOL = mViewLineEndingsCheckBox.IsChecked.Value;

            PlasticGuiConfig.Get().Save();
            return true;
        }

        /// <summary>
        /// Removes this view from the updater and detaches every handler attached through the
        /// exception catcher, so the updater and the controls no longer call back into a view that
        /// has been closed.
        /// </summary>
        internal void Dispose()
        {
            mColumnGuidesMenu.Dispose();
            CodeEditorSettingsUpdater.RemoveChangeListener(this);

            mEventExceptionsCatcher.UnsetClickEvent(
                mRestoreToDefaultButton, RestoreToDefaultButton_Click);
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mEditorFontComboBox, EditorFontComboBox_SelectionChanged);
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mTabsComboBox, TabsComboBox_SelectionChanged);
            mEventExceptionsCatcher.UnsetIsCheckedChangedEvent(
                mConvertTabsCheckBox, ConvertTabsCheckBox_IsCheckedChanged);
            mEventExceptionsCatcher.UnsetIsCheckedChangedEvent(
                mViewWhitespacesCheckBox, ViewWhitespacesCheckBox_IsCheckedChanged);
            mEventExceptionsCatcher.UnsetIsCheckedChangedEvent(
                mViewLineEndingsCheckBox, ViewLineEndingsCheckBox_IsCheckedChanged);
        }

        /// <summary>
        /// Called by the column guides menu when the user picks guides; it only refreshes the
        /// caption and the sample editor, since the menu already holds the selection.
        /// </summary>
        void IColumnGuidesListener.OnColumnGuidesChanged(IEnumerable<int> columnGuides)
        {
            UpdateSelectedColumnGuides(columnGuides);
        }

        /// <summary>
        /// GetFromName falls back to the TextLight theme font when the name is unknown. Fonts are
        /// compared by Name rather than by reference because the combo holds its own FontFamily
        /// instances, so an equal font is left alone and no selection change event fires.
        /// </summary>
        void CodeEditorSettingsUpdater.IChangeListener.OnFontFamilyChanged(string font)
        {
            FontFamily fontToSelect = ThemeFontFamilies.GetFromName(
                font, ThemeFontFamilies.Name.TextLight);

            if (((FontFamily)mEditorFontComboBox.SelectedItem)?.Name == fontToSelect.Name)
                return;

            mEditorFontComboBox.SelectedItem = fontToSelect;
        }

        void CodeEditorSettingsUpdater.IChangeListener.OnTabSizeChanged(int tabSize)
        {
            UpdateSelectedTabSize(tabSize);
        }

        void CodeEditorSettingsUpdater.IChangeListener.OnColumnGuidesChanged(
            IEnumerable<int> columnGuides)
        {
            UpdateSelectedColumnGuides(columnGuides);
        }

        /// <summary>
        /// Each of these checkbox callbacks skips the assignment when the value already matches, so
        /// no redundant IsCheckedChanged runs when the broadcast came from this same view.
        /// </summary>
        void CodeEditorSettingsUpdater.IChangeListener.OnConvertTabsToWhitespacesChanged(bool value)
        {
            if (mConvertTabsCheckBox.IsChecked == value)
                return;

            mConvertTabsCheckBox.IsChecked = value;
        }

        void CodeEditorSettingsUpdater.IChangeListener.OnViewWhitespacesChanged(bool value)
        {
            if (mViewWhitespacesCheckBox.IsChecked == value)
                return;

            mViewWhitespacesCheckBox.IsChecked = value;
        }

        void CodeEditorSettingsUpdater.IChangeListener.OnViewEOLChanged(bool value)
        {
            if (mViewLineEndingsCheckBox.IsChecked == value)
                return;

            mViewLineEndingsCheckBox.IsChecked = value;
        }

        /// <summary>
        /// Resets the controls to their defaults (theme font, tab size 4, no guides, tab conversion
        /// on, whitespace and line endings hidden) without saving; the values are only stored when
        /// SavePreferences runs. The font is reset only when ItemCount is above zero, that is,
        /// after LoadAvailableFonts has filled the list, and GetExistingFont picks the matching
        /// entry among the loaded items.
        /// </summary>
        void RestoreToDefaultButton_Click(object sender, EventArgs e)
        {
            if (mEditorFontComboBox.ItemCount > 0)
            {
                mEditorFontComboBox.SelectedItem = ThemeFontFamilies.GetFontFamily(
                    ThemeFontFamilies.Name.TextLight).GetExistingFont(
                        mEditorFontComboBox.Items);
            }

            UpdateSelectedTabSize(DEFAULT_TABS_SIZE);
            UpdateSelectedColumnGuides(new List<int>());

            // UpdateSelectedColumnGuides changes only the caption and the sample editor, so the
            // menu's checked items must be cleared here as well.
            mColumnGuidesMenu.UpdateSelection(new List<int>());
            mConvertTabsCheckBox.IsChecked = true;
            mViewWhitespacesCheckBox.IsChecked = false;
            mViewLineEndingsCheckBox.IsChecked = false;
        }

        void EditorFontComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            mSampleTextEditor.FontFamily = (FontFamily) mEditorFontComboBox.SelectedItem;
        }

        /// <summary>
        /// The combo items are built from mTabSizes in the same order, so SelectedIndex maps
        /// straight to a size: index 1 gives 4.
        /// </summary>
        void TabsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int tabSize = mTabSizes[mTabsComboBox.SelectedIndex];

            if (tabSize < 0)
                return;

            mSampleTextEditor.Options.IndentationSize = tabSize;
        }

        void ConvertTabsCheckBox_IsCheckedChanged(object sender, EventArgs e)
        {
            mSampleTextEditor.Options.ConvertTabsToSpaces = mConvertTabsCheckBox.IsChecked == true;
        }

        /// <summary>
        /// A single checkbox controls both spaces and tabs in the sample editor.
        /// </summary>
        void ViewWhitespacesCheckBox_IsCheckedChanged(object sender, EventArgs e)
        {
            mSampleTextEditor.Options.ShowSpaces = mViewWhitespacesCheckBox.IsChecked == true;
            mSampleTextEditor.Options.ShowTabs = mViewWhitespacesCheckBox.IsChecked == true;
        }

        void ViewLineEndingsCheckBox_IsCheckedChanged(object sender, EventArgs e)
        {
            mSampleTextEditor.Options.ShowEndOfLine = mViewLineEndingsCheckBox.IsChecked == true;
        }

        /// <summary>
        /// IndexOf returns -1 for a size not in mTabSizes, which leaves the combo with no
        /// selection; CreateComboBoxesArea therefore swaps unknown configured sizes for
        /// DEFAULT_TABS_SIZE before calling this.
        /// </summary>
        void UpdateSelectedTabSize(int configuredTabSize)
        {
            mTabsComboBox.SelectedIndex = mTabSizes.IndexOf(configuredTabSize);
        }

        /// <summary>
        /// The drop-down caption doubles as the stored selection, because GetSelectedColumnGuides
        /// parses it back. For guides 80 and 120 the caption becomes "80, 120" and rulers are shown
        /// at both columns; null or empty shows the localized "none" text and hides the rulers.
        /// </summary>
        void UpdateSelectedColumnGuides(IEnumerable<int> columnGuides)
        {
            bool bHasColumnsGuides = columnGuides != null && columnGuides.Count() > 0;
            mColumnGuidesDropDownButton.Content = bHasColumnsGuides ?
                string.Join(", ", columnGuides) : PlasticLocalization.GetString(
                    PlasticLocalization.Name.CodeEditorColumnGuidesNone);

            mSampleTextEditor.Options.ShowColumnRulers = bHasColumnsGuides;
            mSampleTextEditor.Options.ColumnRulerPositions = columnGuides;
        }

        /// <summary>
        /// Announces through CodeEditorSettingsUpdater only the settings whose UI value differs
        /// from the stored config. The font is skipped while no font is selected, for instance
        /// before the font list has loaded.
        /// </summary>
        void UpdateCodeEditorSettings(PlasticGuiConfigData guiConfigData)
        {
            FontFamily selectedFontFamily = (FontFamily) mEditorFontComboBox.SelectedItem;

            if (selectedFontFamily != null && guiConfigData.TextEditorFontFamily != selectedFontFamily.Name)
                CodeEditorSettingsUpdater.ChangeFontFamily(selectedFontFamily.Name);

            int tabSize = mTabSizes[mTabsComboBox.SelectedIndex];
            if (guiConfigData.EditorOptionsTabSize != tabSize)
                CodeEditorSettingsUpdater.ChangeTabSize(tabSize);

            IEnumerable<int> columnGuides = GetSelectedColumnGuides(
                mColumnGuidesDropDownButton.Content.ToString());

            // The two Except calls compare the guides as sets, so order and duplicates are
            // ignored: stored 120,80 against selected 80,120 counts as unchanged, while 80 against
            // 80,100 counts as a change.
            if (guiConfigData.EditorOptionsColumnGuides.Except(columnGuides).Any() ||
                columnGuides.Except(guiConfigData.EditorOptionsColumnGuides).Any())
            {
                CodeEditorSettingsUpdater.ChangeColumnGuides(columnGuides);
            }

            if (guiConfigData.EditorOptionsConvertTabsToSpaces !=
                mConvertTabsCheckBox.IsChecked.Value)
            {
                CodeEditorSettingsUpdater.ChangeConvertTabsToWhitespaces(
                    mConvertTabsCheckBox.IsChecked.Value);
            }

            if (guiConfigData.EditorOptionsShowWhiteSpaces !=
                mViewWhitespacesCheckBox.IsChecked.Value)
            {
                CodeEditorSettingsUpdater.ChangeViewWhitespaces(
                    mViewWhitespacesCheckBox.IsChecked.Value);
            }

            if (guiConfigData.EditorOptionsShowEOL !=
                mViewLineEndingsCheckBox.IsChecked.Value)
            {
                CodeEditorSettingsUpdater.ChangeViewEOL(
                    mViewLineEndingsCheckBox.IsChecked.Value);
            }
        }

        /// <summary>
        /// The sample editor is created before the two areas because building them sets selections
        /// and IsChecked values, which run handlers that write to mSampleTextEditor.Options. Until
        /// LoadAvailableFonts finishes, the editor shows a localized text and stays read-only.
        /// </summary>
        void BuildComponents()
        {
            TextBlock codeEditorLabel = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.CodeEditorTitleLabel));
            codeEditorLabel.FontWeight = FontWeight.Bold;

            mRestoreToDefaultButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CodeEditorRestoreDefaultButton));
            mRestoreToDefaultButton.HorizontalAlignment = HorizontalAlignment.Left;
            mRestoreToDefaultButton.Margin = new Thickness(0, 20, 0, 0);
            mEventExceptionsCatcher.SetClickEvent(
                mRestoreToDefaultButton, RestoreToDefaultButton_Click);

            mSampleTextEditor = DiffTextViewBuilder.CreateTextEditor();
            mSampleTextEditor.Options.AllowScrollBelowDocument = false;
            mSampleTextEditor.Text = PlasticLocalization.GetString(PlasticLocalization.Name.CodeEditorSampleText);
            mSampleTextEditor.Margin = AppUiFramework.ControlBuilder.Margin.DefaultVertical;
            mSampleTextEditor.Padding = new Thickness(10);
            mSampleTextEditor.Height = SAMPLE_TEXTBOX_HEIGHT;
            mSampleTextEditor.BorderThickness = new Thickness(1);
            mSampleTextEditor.BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.BorderControlBrush);
            mSampleTextEditor.CornerRadius = ThemeCornerRadius.GetCornerRadius(
                ThemeCornerRadius.Name.CornerRadiusLight);
            mSampleTextEditor.IsReadOnly = true;
            mSampleTextEditor.VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto;

            PlasticGuiConfigData config = PlasticGuiConfig.Get().Configuration;

            Children.Add(codeEditorLabel);
            Children.Add(CreateComboBoxesArea(config));
            Children.Add(CreateCheckboxesArea(config));
            Children.Add(mSampleTextEditor);
            Children.Add(mRestoreToDefaultButton);
        }

        Panel CreateComboBoxesArea(PlasticGuiConfigData config)
        {
            StackPanel panel = new StackPanel();
            panel.Margin = new Thickness(0, 20, 0, 0);

            TextBlock fontLabel = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.CodeEditorFontLabel));
            fontLabel.Width = LABELS_WIDTH;

            mEditorFontComboBox = ComboBoxes.CreateComboBox(false);
            mEditorFontComboBox.Margin = new Thickness(5);
            mEditorFontComboBox.Width = COMBO_BOX_WIDTH;

            // Each font item is drawn in its own font, so the list previews every font.
            mEditorFontComboBox.ItemTemplate = new FuncDataTemplate<FontFamily>((fontFamily, _) => CreateEditorFontComboItem(fontFamily));

            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mEditorFontComboBox, EditorFontComboBox_SelectionChanged);

            // Starts the background font load; the combo stays disabled and empty until it
            // completes.
            LoadAvailableFonts(ThemeFontFamilies.GetFromName(
                config.TextEditorFontFamily, ThemeFontFamilies.Name.TextLight));

            TextBlock codeEditorTabsLabel = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.CodeEditorTabsLabel));
            codeEditorTabsLabel.Width = LABELS_WIDTH;

            mTabsComboBox = ComboBoxes.CreateComboBox(false);
            mTabsComboBox.Margin = new Thickness(5);
            mTabsComboBox.Width = COMBO_BOX_WIDTH;
            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mTabsComboBox, TabsComboBox_SelectionChanged);

            // The item texts are built from mTabSizes, so item positions match the list indexes
            // that the tab handlers and SavePreferences use.
            mTabsComboBox.ItemsSource = mTabSizes.ConvertAll(
                x => MergetoolLocalization.GetString(MergetoolLocalization.Name.TabSizeNBullets, x));

            int selectedTabSize = config.EditorOptionsTabSize;
            if (!mTabSizes.Contains(selectedTabSize))
                selectedTabSize = DEFAULT_TABS_SIZE;
            UpdateSelectedTabSize(selectedTabSize);

            TextBlock columnGuidesLabel = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.CodeEditorColumnGuidesLabel));
            columnGuidesLabel.Width = LABELS_WIDTH;

            // The menu gets this view as its listener, so picking guides calls
            // OnColumnGuidesChanged.
            mColumnGuidesMenu = ColumnGuidesMenu.BuildForContextMenu(this);
            mColumnGuidesMenu.ContextMenu.Width = CONTEXT_MENU_WIDTH;
            mColumnGuidesMenu.UpdateSelection(config.EditorOptionsColumnGuides);

            // Created with empty content; UpdateSelectedColumnGuides sets the caption just below.
            mColumnGuidesDropDownButton = Buttons.CreateDropDownButton(
                string.Empty, mColumnGuidesMenu.ContextMenu);
            mColumnGuidesDropDownButton.Margin = new Thickness(5);
            mColumnGuidesDropDownButton.Width = COMBO_BOX_WIDTH;
            UpdateSelectedColumnGuides(config.EditorOptionsColumnGuides);

            panel.Children.Add(EntriesPacker.CreateHPanel(0, fontLabel, mEditorFontComboBox));
            panel.Children.Add(EntriesPacker.CreateHPanel(0, codeEditorTabsLabel, mTabsComboBox));
            panel.Children.Add(EntriesPacker.CreateHPanel(0, columnGuidesLabel, mColumnGuidesDropDownButton));
            return panel;
        }

        /// <summary>
        /// Each checkbox gets its handler before its IsChecked is set from the config, so the
        /// stored value also reaches the sample editor options.
        /// </summary>
        Panel CreateCheckboxesArea(PlasticGuiConfigData config)
        {
            StackPanel panel = new StackPanel();
            panel.Margin = new Thickness(0, 20, 0, 0);

            mConvertTabsCheckBox = Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.CodeEditorConvertTabsLabel));
            mEventExceptionsCatcher.SetIsCheckedChangedEvent(
                mConvertTabsCheckBox, ConvertTabsCheckBox_IsCheckedChanged);
            mConvertTabsCheckBox.IsChecked = config.EditorOptionsConvertTabsToSpaces;

            mViewWhitespacesCheckBox = Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.CodeEditorViewWhitespacesLabel));
            mEventExceptionsCatcher.SetIsCheckedChangedEvent(
                mViewWhitespacesCheckBox, ViewWhitespacesCheckBox_IsCheckedChanged);
            mViewWhitespacesCheckBox.IsChecked = config.EditorOptionsShowWhiteSpaces;

            mViewLineEndingsCheckBox = Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.CodeEditorViewLineEndingsLabel));
            mEventExceptionsCatcher.SetIsCheckedChangedEvent(
                mViewLineEndingsCheckBox, ViewLineEndingsCheckBox_IsCheckedChanged);
            mViewLineEndingsCheckBox.IsChecked = config.EditorOptionsShowEOL;

            panel.Children.Add(mConvertTabsCheckBox);
            panel.Children.Add(mViewWhitespacesCheckBox);
            panel.Children.Add(mViewLineEndingsCheckBox);

            return panel;
        }

        /// <summary>
        /// Enumerates the installed fonts through a ThreadWaiter; the second delegate handles the
        /// result once the first has finished. If enumeration fails, the exception is logged and
        /// the combo stays disabled, with the placeholder sample text still read-only.
        /// </summary>
        void LoadAvailableFonts(FontFamily fontToSelect)
        {
            mEditorFontComboBox.IsEnabled = false;
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            IEnumerable<FontFamily> availableFonts = null;

            waiter.Execute(
                delegate
                {
                    availableFonts = GetInstalledFontFamilies.OrderedByName(true);
                },
                delegate
                {
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.LogException("LoadAvailableFonts", waiter.Exception);
                        return;
                    }

                    // GetExistingFont resolves the requested font against the installed list, so
                    // the selected item is one the combo actually holds.
                    FontFamily fontUsedToRenderSampleText = fontToSelect.GetExistingFont(availableFonts);

                    mSampleTextEditor.Text = SAMPLE_TEXT;
                    mSampleTextEditor.IsReadOnly = false;
                    mSampleTextEditor.FontFamily = fontUsedToRenderSampleText;
                    // ItemsSource is assigned before SelectedItem so the item to select is already
                    // in the list.
                    mEditorFontComboBox.ItemsSource = availableFonts;
                    mEditorFontComboBox.IsEnabled = true;
                    mEditorFontComboBox.SelectedItem = fontUsedToRenderSampleText;
                });
        }

        /// <summary>
        /// Returns null for a null item, so an empty entry draws nothing.
        /// </summary>
        static Control CreateEditorFontComboItem(FontFamily fontFamily)
        {
            if (fontFamily == null)
                return null;

            TextBlock item = TextBlocks.CreateTextBlock();
            item.Text = fontFamily.Name;
            item.FontFamily = fontFamily;

            return item;
        }

        /// <summary>
        /// Parses the drop-down caption written by UpdateSelectedColumnGuides: the localized "none"
        /// text gives an empty sequence, and "80, 120" is split on commas into 80 and 120.
        /// int.Parse accepts the leading space after each comma. The Select is deferred, so parsing
        /// happens only when the result is enumerated.
        /// </summary>
        static IEnumerable<int> GetSelectedColumnGuides(string values)
        {
            if (values.Equals(PlasticLocalization.GetString(
                PlasticLocalization.Name.CodeEditorColumnGuidesNone)))
            {
                return Enumerable.Empty<int>();
            }

            return values.Split(',').Select(int.Parse);
        }

        /// <summary>
        /// The only tab sizes offered, shared by every instance; their order sets the order of the
        /// combo items.
        /// </summary>
        static List<int> mTabSizes = new List<int> {
            2,4,8
        };

        /// <summary>
        /// Shown once the fonts are loaded, and covers letters, digits, symbol sequences, a
        /// tab-indented line and a space-indented line, so font, tab size and whitespace settings
        /// can be seen.
        /// </summary>
        static string SAMPLE_TEXT = "abcdefghijklmnopqrstuvwxyz" + Environment.NewLine +
                                    "ABCDEFGHIJKLMNOPQRSTUVWXYZ" + Environment.NewLine +
                                    "0123456789 (){}[]\r\n+-*/= .,;:!? #&$%@|^" + Environment.NewLine +
                                    Environment.NewLine +
                                    "<!-- -- != := === >= >- >=> |-> -> <$>" + Environment.NewLine +
                                    "</> #[ |||> |= ~@" + Environment.NewLine +
                                    Environment.NewLine +
                                    "\tText after tab" + Environment.NewLine +
                                    "    Text after spaces";

        const int DEFAULT_TABS_SIZE = 4;
        const int LABELS_WIDTH = 150;
        const int COMBO_BOX_WIDTH = 350;
        const int CONTEXT_MENU_WIDTH = 365;
        const int SAMPLE_TEXTBOX_HEIGHT = 185;

        Button mRestoreToDefaultButton;
        TextEditor mSampleTextEditor;
        ComboBox mEditorFontComboBox;
        ComboBox mTabsComboBox;
        CheckBox mConvertTabsCheckBox;
        CheckBox mViewWhitespacesCheckBox;
        CheckBox mViewLineEndingsCheckBox;
        Button mColumnGuidesDropDownButton;
        ColumnGuidesMenu mColumnGuidesMenu;
        /// <summary>
        /// Attaches and detaches every control event handler; Dispose detaches each one attached in
        /// the builders.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
