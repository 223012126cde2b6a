/*
 * Builds the "other options" preferences page as a vertical stack of three areas: a default
 * workspace root path with a browse button, a column of check boxes, and a language picker. The
 * constructor creates every control first and only then loads the current values from ClientConfig
 * and PlasticGuiConfig into them, because the control fields are assigned inside the Create*
 * methods. SavePreferences copies the control states back into both configuration stores and saves
 * each one. While doing so it records whether the chosen language differs from the stored one.
 * Dispose detaches the browse click handler that BuildComponents registered through the shared
 * EventExceptionsCatcher.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Layout;

using Codice.Client.Common;
using Codice.Client.Common.Threading;
using PlasticGui;
using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

namespace PlasticAvalonia.Preferences
{
    internal class OtherOptionsView : StackPanel, IPreferencesView
    {
        internal CheckBox ReadOnlyAfterCiUpdateCheck
        {
            get { return mSetReadOnlyAfterCiUpdate; }
        }

        internal CheckBox CompareContentsCheck
        {
            get { return mCompareChangedContents; }
        }

        internal CheckBox UpdateSetsTimestampsCheck
        {
            get { return mUpdateSetsTimestamps; }
        }

        internal CheckBox EnableSharedWkCheck
        {
            get { return mEnableSharedWk; }
        }

        internal CheckBox DisplaySameCaseErrorCheck
        {
            get { return mDisplaySameCaseError; }
        }

        internal CheckBox HandleMetaFilesCheck
        {
            get { return mHandleMetaFiles; }
        }

        internal ComboBox LanguagesComboBox
        {
            get { return mLanguagesComboBox; }
        }

        /// <summary>
        /// Stays false until SavePreferences runs. After that it is true only when the selected
        /// culture name differs from the language stored before saving, e.g. stored "en" and
        /// selected "ja" gives true. If nothing is selected, the flag keeps its previous value.
        /// </summary>
        internal bool IsLanguageChanged { get => mIsLanguageChanged; }

        /// <summary>
        /// The window is kept as the owner of the folder picker opened by the browse button. The
        /// components must be built before InitializeValues, which writes into the fields they
        /// assign.
        /// </summary>
        internal OtherOptionsView(Window preferencesWindow)
        {
            mPreferencesWindow = preferencesWindow;
            BuildComponents();
            InitializeValues();
        }

        /// <summary>
        /// Undoes the SetClickEvent registration made in CreateDefaultWorkspaceRootArea, so the
        /// button no longer invokes this view's handler.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mBrowseDefaultWorkspaceRoot,
                BrowseButton_Click);
        }

        /// <summary>
        /// Reads the current client config data, overwrites its fields from the controls and saves
        /// it, then does the same for the GUI config. Each IsChecked.Value relies on the check box
        /// holding true or false rather than null. Every path that completes returns true.
        /// </summary>
        bool IPreferencesView.SavePreferences()
        {
            ClientConfigData clientConfigData = ClientConfig.Get().GetClientConfigData();

            clientConfigData.SetKeepFilesAsReadOnly(
                mSetReadOnlyAfterCiUpdate.IsChecked.Value);

            clientConfigData.SetCheckFileContentForChanged(
                mCompareChangedContents.IsChecked.Value);

            clientConfigData.SetKeepOriginalCreationFileDate(
                mUpdateSetsTimestamps.IsChecked.Value);

            clientConfigData.SetSupportSmbWorkspaces(
                mEnableSharedWk.IsChecked.Value);

            clientConfigData.SetSameFileDifferentCase(
                mDisplaySameCaseError.IsChecked.Value);

            // The language is written into the same data object before the Save below, so it is
            // persisted together with the check box values.
            UpdateConfigDataLanguage(clientConfigData);

            ClientConfig.Get().Save(clientConfigData);

            PlasticGuiConfig plasticGuiConfigData = PlasticGuiConfig.Get();
            // The text box content is stored as typed; nothing here checks that the directory
            // exists.
            plasticGuiConfigData.Configuration.DefaultWorkspaceRoot = mDefaultWorkspaceRoot.Text;
            plasticGuiConfigData.Configuration.HandleMetaFiles = mHandleMetaFiles.IsChecked.Value;
            plasticGuiConfigData.Save();

            return true;
        }

        /// <summary>
        /// Being async void, an exception after the await would not reach any caller, so everything
        /// is caught here and passed to ExceptionsHandler.
        /// </summary>
        async void BrowseButton_Click(object sender, EventArgs args)
        {
            try
            {
                string path = await FileSystemOperation.GetDirectory(
                    mPreferencesWindow,
                    GetDefaultDirectory(mDefaultWorkspaceRoot.Text));

                // A null or empty result means no folder was chosen, so the current text is left
                // unchanged.
                if (string.IsNullOrEmpty(path))
                    return;

                mDefaultWorkspaceRoot.Text = path;
                mDefaultWorkspaceRoot.Focus();
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        /// <summary>
        /// The picker opens at the typed path only when it names an existing directory. An empty
        /// value, or a path that no longer exists such as a deleted folder, falls back to the home
        /// path.
        /// </summary>
        static string GetDefaultDirectory(string currentPath)
        {
            if (string.IsNullOrEmpty(currentPath)
                || !Directory.Exists(currentPath))
                return Platform.GetHomePath();

            return currentPath;
        }

        /// <summary>
        /// With no CultureInfo selected in the combo box, it returns without touching either the
        /// stored language or mIsLanguageChanged.
        /// </summary>
        void UpdateConfigDataLanguage(ClientConfigData configData)
        {
            CultureInfo cultureInfo = mLanguagesComboBox.SelectedItem as CultureInfo;

            if (cultureInfo == null)
                return;

            // The comparison is made before the assignment, since afterwards both sides would
            // match. For example, stored "zh-Hant" with zh-Hans selected gives true.
            mIsLanguageChanged = configData.Language != cultureInfo.Name;
            configData.Language = cultureInfo.Name;
        }

        /// <summary>
        /// Copies the stored settings into the controls built by BuildComponents. A language is
        /// selected only when the stored name maps to one of the cultures LoadLanguages put in the
        /// combo box. Otherwise the box stays empty, and its template shows the Undefined text.
        /// </summary>
        void InitializeValues()
        {
            ClientConfig clientConfig = ClientConfig.Get();
            ClientConfigData config = clientConfig.GetClientConfigData();

            mSetReadOnlyAfterCiUpdate.IsChecked = config.GetKeepFilesAsReadOnly();
            mCompareChangedContents.IsChecked = config.GetCheckFileContentForChanged();
            mUpdateSetsTimestamps.IsChecked = config.GetKeepRevisionFileDate();
            mEnableSharedWk.IsChecked = config.GetSupportSmbWorkspaces();
            mDisplaySameCaseError.IsChecked = config.GetSameFileDifferentCaseError();

            PlasticGuiConfig plasticGuiConfig = PlasticGuiConfig.Get();
            mDefaultWorkspaceRoot.Text = plasticGuiConfig.Configuration.DefaultWorkspaceRoot;
            mHandleMetaFiles.IsChecked = plasticGuiConfig.Configuration.HandleMetaFiles;

            // With no stored language, the combo box keeps no selection.
            if (config.Language == null)
                return;

            CultureInfo cultureInfo = CultureInfo.GetCultureInfo(config.Language);
            // Contains uses CultureInfo equality, so the stored name must match one of the listed
            // cultures; e.g. "fr" matches none and leaves the box unselected. The Cast relies on
            // every item being a CultureInfo, which holds for the list set in LoadLanguages.
            if (mLanguagesComboBox.Items.Cast<CultureInfo>().Contains(cultureInfo))
                mLanguagesComboBox.SelectedItem = cultureInfo;
        }

        /// <summary>
        /// The order of these calls fixes the top-to-bottom order of the three areas.
        /// </summary>
        void BuildComponents()
        {
            Children.Add(CreateDefaultWorkspaceRootArea());
            Children.Add(CreateMiscellaneousArea());
            Children.Add(CreateLanguagesArea());
        }

        Panel CreateDefaultWorkspaceRootArea()
        {
            DockPanel defaultWorkspaceRootPanel = new DockPanel();

            TextBlock defaultWorkspaceRootLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.PreferencesDefaultWorkspaceRootLabel));

            mDefaultWorkspaceRoot = ControlBuilder.TextBoxes.CreateTextBox();
            mDefaultWorkspaceRoot.Margin = new Thickness(HORIZONTAL_MARGIN, 5, 0, 0);

            mBrowseDefaultWorkspaceRoot = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.BrowseButton));
            // The handler is attached through mEventExceptionsCatcher and is removed through the
            // same object in Dispose.
            mEventExceptionsCatcher.SetClickEvent(
                mBrowseDefaultWorkspaceRoot, BrowseButton_Click);
            mBrowseDefaultWorkspaceRoot.Margin = new Thickness(5, 5, 0, 0);
            defaultWorkspaceRootPanel.AddChildren(
                defaultWorkspaceRootLabel,
                null,
                mDefaultWorkspaceRoot,
                mBrowseDefaultWorkspaceRoot);
            return defaultWorkspaceRootPanel;
        }

        /// <summary>
        /// Each check box is indented by HORIZONTAL_MARGIN under the section label. Three of them
        /// carry tool tips that explain the option.
        /// </summary>
        Panel CreateMiscellaneousArea()
        {
            StackPanel stackPanel = new StackPanel();
            stackPanel.Margin = new Thickness(0, 20, 0, 0);

            TextBlock miscellaneousLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.Miscellaneous));

            mSetReadOnlyAfterCiUpdate = ControlBuilder.Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.ChangeFilesToReadOnlyMode));
            mSetReadOnlyAfterCiUpdate.Margin = new Thickness(HORIZONTAL_MARGIN, 0, 0, 0);

            mCompareChangedContents = ControlBuilder.Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.CompareContentsOnUpdate));
            mCompareChangedContents.Margin = new Thickness(HORIZONTAL_MARGIN, 0, 0, 0);
            ToolTip.SetTip(mCompareChangedContents,
                PlasticLocalization.GetString(PlasticLocalization.Name.CompareContentsOnUpdateToolTip));

            mUpdateSetsTimestamps = ControlBuilder.Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.UpdateSetsTimestampsToCreation));
            mUpdateSetsTimestamps.Margin = new Thickness(HORIZONTAL_MARGIN, 0, 0, 0);

            mEnableSharedWk = ControlBuilder.Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.EnableSharedWorkspaces));
            mEnableSharedWk.Margin = new Thickness(HORIZONTAL_MARGIN, 0, 0, 0);

            mDisplaySameCaseError = ControlBuilder.Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.DisplaySameCaseError));
            mDisplaySameCaseError.Margin = new Thickness(HORIZONTAL_MARGIN, 0, 0, 0);
            ToolTip.SetTip(mDisplaySameCaseError,
                PlasticLocalization.GetString(PlasticLocalization.Name.DisplaySameCaseErrorToolTip));

            mHandleMetaFiles = ControlBuilder.Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.PreferencesNewMetaHandling));
            mHandleMetaFiles.Margin = new Thickness(HORIZONTAL_MARGIN, 0, 0, 0);
            ToolTip.SetTip(mHandleMetaFiles,
                PlasticLocalization.GetString(PlasticLocalization.Name.PreferencesNewMetaHandlingTooltip));

            // The order in which children are added is the order they appear on screen.
            stackPanel.Children.Add(miscellaneousLabel);
            stackPanel.Children.Add(mSetReadOnlyAfterCiUpdate);
            stackPanel.Children.Add(mCompareChangedContents);
            stackPanel.Children.Add(mUpdateSetsTimestamps);
            stackPanel.Children.Add(mEnableSharedWk);
            stackPanel.Children.Add(mDisplaySameCaseError);
            stackPanel.Children.Add(mHandleMetaFiles);
            return stackPanel;
        }

        /// <summary>
        /// Builds the language section: a label, then a row holding the caption and the combo box,
        /// then a row holding an info icon and a notice text.
        /// </summary>
        Panel CreateLanguagesArea()
        {
            StackPanel languageStackPanel = new StackPanel();
            languageStackPanel.Margin = new Thickness(0, 20, 0, 0);

            TextBlock languageLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.Language));

            TextBlock languageBoxLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.LanguageComboBoxLabel));
            languageBoxLabel.Width = LABELS_WIDTH;

            mLanguagesComboBox = ControlBuilder.ComboBoxes.CreateComboBox(false);
            mLanguagesComboBox.Margin = new Thickness(5);
            mLanguagesComboBox.Width = COMBO_BOX_WIDTH;

            // Each CultureInfo item appears as its DisplayName, then " - ", then its NativeName. A
            // null item shows the localized Undefined string.
            mLanguagesComboBox.ItemTemplate = new FuncDataTemplate<CultureInfo>((culture, _) =>
            {
                return new TextBlock
                {
                    Text = culture != null ?
                        culture.DisplayName + " - " + culture.NativeName :
                        PlasticLocalization.GetString(PlasticLocalization.Name.Undefined)
                };
            });

            // The items must be loaded here because InitializeValues, which runs after
            // BuildComponents, searches them.
            LoadLanguages();

            Avalonia.Controls.Image infoImage = ControlBuilder.Images.CreateImage(
                PlasticImages.GetImage(PlasticImages.Name.InfoEditIcon, ThemeBrushes.Name.Light),
                16);
            infoImage.Margin = new Thickness(5);

            TextBlock reloadLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.LanguageNotificationMessageLabel));
            reloadLabel.Margin = new Thickness(5);

            Panel languageComboBoxPanel = EntriesPacker.CreateHPanel(
                0,
                languageBoxLabel,
                mLanguagesComboBox);
            languageComboBoxPanel.Margin = new Thickness(HORIZONTAL_MARGIN, 0, 0, 0);

            Panel languageSummaryPanel = EntriesPacker.CreateHPanel(
                0,
                infoImage,
                reloadLabel);
            // 130 equals HORIZONTAL_MARGIN plus LABELS_WIDTH (30 + 100), so the notice row starts
            // at the same x position as the combo box in the row above.
            languageSummaryPanel.Margin = new Thickness(130, 0, 0, 0);

            languageStackPanel.Children.Add(languageLabel);
            languageStackPanel.Children.Add(languageComboBoxPanel);
            languageStackPanel.Children.Add(languageSummaryPanel);
            return languageStackPanel;
        }

        /// <summary>
        /// Supplies the fixed list of five cultures the picker offers. InitializeValues can select
        /// only these, and UpdateConfigDataLanguage stores the Name of whichever is chosen, e.g.
        /// "zh-Hans".
        /// </summary>
        void LoadLanguages()
        {
            List<CultureInfo> cultures = new List<CultureInfo>
            {
                CultureInfo.GetCultureInfo("en"),
                CultureInfo.GetCultureInfo("ja"),
                CultureInfo.GetCultureInfo("ko"),
                CultureInfo.GetCultureInfo("zh-Hans"),
                CultureInfo.GetCultureInfo("zh-Hant"),
            };

            mLanguagesComboBox.ItemsSource = cultures;
        }

        /// <summary>
        /// Set only by UpdateConfigDataLanguage and exposed through IsLanguageChanged.
        /// </summary>
        bool mIsLanguageChanged;
        CheckBox mSetReadOnlyAfterCiUpdate;
        CheckBox mCompareChangedContents;
        CheckBox mUpdateSetsTimestamps;
        CheckBox mEnableSharedWk;
        CheckBox mDisplaySameCaseError;
        CheckBox mHandleMetaFiles;
        ComboBox mLanguagesComboBox;
        TextBox mDefaultWorkspaceRoot;
        Button mBrowseDefaultWorkspaceRoot;
        /// <summary>
        /// Holds the browse button's click subscription for as long as the view lives.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly Window mPreferencesWindow;

        /// <summary>
        /// Left indent of the options under their section labels; it is also part of the 130 offset
        /// of the language notice.
        /// </summary>
        const int HORIZONTAL_MARGIN = 30;
        const int COMBO_BOX_WIDTH = 350;
        const int LABELS_WIDTH = 100;
    }
}
