/*
 * Runs a modal dialog that collects find-in-files options: a search term, match case, which files
 * and which revisions to search, and an extension filter. The static entry point opens the dialog
 * and reads the controls back into a FindInFilesOptions only when it closes with OK. The controls
 * are first filled from the workspace's saved settings or from fixed defaults. Pressing Find
 * stores the chosen options for that workspace before closing. Event handlers are attached while
 * the controls are built and detached on disposal, which the entry point's using block performs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Interactivity;

using Codice.Client.Common.Threading;
using Codice.CM.Common;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.ControlBuilder;

using PlasticGui;
using PlasticGui.WorkspaceWindow.FindInFiles;

namespace PlasticAvalonia.WorkspaceWindow.FindInFiles.Dialogs
{
    internal class FindInFilesDialog : PlasticDialog, IDisposable
    {
        internal Button FindButton { get { return mFindButton; } }
        internal Button CloseButton { get { return mCloseButton; } }

        internal TextBox SearchTerm { get { return mSearchTerm; } }
        internal CheckBox MatchCaseCheckBox { get { return mMatchCaseCheckBox; } }
        internal ComboBox TargetFilesComboBox { get { return mTargetFilesComboBox; } }
        internal ComboBox TargetRevisionComboBox { get { return mTargetRevisionComboBox; } }
        internal TextBox FileExtensions { get { return mFileExtensions; } }

        /// <summary>
        /// Returns null when the dialog is closed any way other than Find, or when anything throws;
        /// exceptions go to ExceptionsHandler rather than to the caller.
        /// </summary>
        internal static async Task<FindInFilesOptions> GetFindInFilesOptionsAsync(
            WorkspaceInfo wkInfo,
            Window parent)
        {
            try
            {
                using (FindInFilesDialog dialog = new FindInFilesDialog(wkInfo))
                {
                    // ShowDialog completes only when the window closes, with the value passed to
                    // Close.
                    DialogResult result = await dialog.ShowDialog<DialogResult>(parent);
                    if (result != DialogResult.OK)
                        return null;

                    // The controls are read after the window has closed but before disposal, which
                    // only detaches handlers.
                    return dialog.GetOptions();
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
                return null;
            }
        }

        void IDisposable.Dispose()
        {
            // Detaches the three handlers attached in BuildComponents.
            mEventExceptionsCatcher.UnsetObservableTextProperty(
                mSearchTerm, SearchTermTextBox_TextChanged);
            mEventExceptionsCatcher.UnsetClickEvent(mFindButton, FindButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCloseButton, CloseButton_Click);
        }

        internal FindInFilesDialog(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;

            // Order matters: the controls must exist before they are focused and before
            // SetDefaultValues writes into them.
            InitializeWindow();
            BuildComponents();
            mSearchTerm.SelectAllAndFocusAsync();
            SetDefaultValues(wkInfo);
        }

        void InitializeWindow()
        {
            Title = PlasticLocalization.GetString(PlasticLocalization.Name.FindInFilesNodeLabel);
            Width = WIDTH;
            CanResize = false;
        }

        void FindButton_Click(object sender, EventArgs e)
        {
            // Because settings are saved here, the options persist only when a search is started,
            // not when the dialog is closed.
            SaveSettings();
            Close(DialogResult.OK);
        }

        void CloseButton_Click(object sender, EventArgs e)
        {
            Close(DialogResult.Close);
        }

        void SearchTermTextBox_TextChanged(string text)
        {
            // Driven by the text observer attached in BuildComponents, so Find is usable only
            // while the term is non-empty.
            mFindButton.IsEnabled = !string.IsNullOrEmpty(text);
        }

        FindInFilesOptions GetOptions()
        {
            FindInFilesOptions result = new FindInFilesOptions();
            result.SearchTerm = mSearchTerm.Text;
            // IsChecked is read with .Value, so the check box is expected to hold true or false,
            // which SetDefaultValues sets from a plain bool.
            result.IsMatchCase = mMatchCaseCheckBox.IsChecked.Value;
            // The indexes are cast straight to the enums, so the order of mTargetFilesOptions and
            // mTargetRevisionOptions must match the enums' numeric values.
            result.TargetFiles = (EnumTargetFiles)mTargetFilesComboBox.SelectedIndex;
            result.TargetRevision = (EnumTargetRevision)mTargetRevisionComboBox.SelectedIndex;
            result.Extensions = GetExtensionsFromText(mFileExtensions.Text);
            
            return result;
        }

        void SetDefaultValues(WorkspaceInfo wkInfo)
        {
            FindInFilesOptions options = GetDefaultOptions(wkInfo);

            mSearchTerm.Text = options.SearchTerm;
            mMatchCaseCheckBox.IsChecked = options.IsMatchCase;
            mTargetFilesComboBox.SelectedIndex = (int)options.TargetFiles;
            mTargetRevisionComboBox.SelectedIndex = (int)options.TargetRevision;

            // With no extension filter, the extensions box keeps the empty text it was created
            // with.
            if (!options.HasExtensionFilter)
                return;

            mFileExtensions.Text = GetTextFromExtensions(options.Extensions);
        }

        void SaveSettings()
        {
            // With no workspace there is no settings section to write to, so nothing is saved.
            if (mWkInfo == null)
                return;

            FindInFilesSettings.SaveFindInFilesSettings(
                PlasticGuiConfig.GetConfigFile(), mWkInfo.Id,
                GetOptions());
        }

        static FindInFilesOptions GetDefaultOptions(WorkspaceInfo wkInfo)
        {
            if (wkInfo != null)
                return FindInFilesSettings.GetFindInFilesSettings(
                    PlasticGuiConfig.GetConfigFile(), wkInfo.Id);

            // Fallback used without a workspace: all files, revisions in the current view only, no
            // term and no extension filter.
            return new FindInFilesOptions
            {
                SearchTerm = null,
                IsMatchCase = false,
                TargetFiles = EnumTargetFiles.All,
                TargetRevision = EnumTargetRevision.OnlyRevisionsInCurrentView,
                Extensions = null
            };
        }

        static string GetTextFromExtensions(List<string> extensions)
        {
            // For example, .cs and .txt become ".cs, .txt", which GetExtensionsFromText parses
            // back to the same list.
            return string.Join(", ", extensions);
        }

        /// <summary>
        /// Turns the comma-separated box text into extensions with a leading dot. For example, "
        /// cs, .txt,, md " is trimmed and split into cs, " .txt" and " md", dropping the empty
        /// entry between the two commas. Each entry is then trimmed and prefixed as needed, giving
        /// .cs, .txt and .md. Blank text gives an empty list.
        /// </summary>
        static List<string> GetExtensionsFromText(string text)
        {
            string trimmedText = text.Trim();
            if (string.IsNullOrEmpty(trimmedText))
                return new List<string>();

            string[] rawExtensions = trimmedText.Split(
                new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            List<string> result = new List<string>();

            foreach (string rawExtension in rawExtensions)
            {
                string cleanExtension = rawExtension.Trim();
                // Entries made only of spaces, such as the middle one in "a, ,b", survive the
                // split but are empty after trimming, so they are skipped here.
                if (string.IsNullOrEmpty(cleanExtension))
                    continue;

                if (!cleanExtension.StartsWith("."))
                    cleanExtension = "." + cleanExtension;

                result.Add(cleanExtension);
            }

            return result;
        }

        void BuildComponents()
        {
            mSearchArea = CreateSearchArea();
            mOptionsArea = CreateOptionsArea();

            AddComponents(mSearchArea, mOptionsArea);

            mFindButton = Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.FindButton));

            // IsDefault and IsCancel let Enter trigger Find and Escape trigger Close.
            mFindButton.IsDefault = true;

            mEventExceptionsCatcher.SetClickEvent(mFindButton, FindButton_Click);

            mCloseButton = Buttons.CreateButton(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CloseButton));

            mCloseButton.IsCancel = true;

            mEventExceptionsCatcher.SetClickEvent(mCloseButton, CloseButton_Click);

            AddButtons(mFindButton, mCloseButton, null);

            // Subscribed after the Find button exists, since the handler updates it.
            mEventExceptionsCatcher.SetObservableTextProperty(
                mSearchTerm, SearchTermTextBox_TextChanged);
        }

        Panel CreateSearchArea()
        {
            mSearchTerm = TextBoxes.CreateSearchTextBox();
            mSearchTerm.Watermark = PlasticLocalization.GetString(
                PlasticLocalization.Name.FindInFilesSearchPhrase);

            Panel panel = new Panel();
            panel.Children.Add(mSearchTerm);

            return panel;
        }

        Panel CreateOptionsArea()
        {
            Panel panel = new StackPanel();

            mMatchCaseCheckBox = Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.FindInFilesMatchCase));

            // Each combo box lists options whose position doubles as the enum value chosen.
            mTargetFilesComboBox = CreateComboBox(mTargetFilesOptions);
            mTargetRevisionComboBox = CreateComboBox(mTargetRevisionOptions);

            mFileExtensions = TextBoxes.CreateTextBox(
                string.Empty,
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.FindInFilesFileExtensionFilterWatermark));

            mFileExtensions.Margin = AppUiFramework.ControlBuilder.Margin.DefaultBottom;

            panel.Children.Add(mMatchCaseCheckBox);
            panel.Children.Add(CreateTextBlock(PlasticLocalization.GetString(
                    PlasticLocalization.Name.FindInFilesTargetFiles)));
            panel.Children.Add(mTargetFilesComboBox);
            panel.Children.Add(CreateTextBlock(PlasticLocalization.GetString(
                    PlasticLocalization.Name.FindInFilesTargetRevision)));
            panel.Children.Add(mTargetRevisionComboBox);
            panel.Children.Add(CreateTextBlock(PlasticLocalization.GetString(
                    PlasticLocalization.Name.FindInFilesFileExtensionFilter)));
            panel.Children.Add(mFileExtensions);

            return panel;
        }

        static TextBlock CreateTextBlock(string text)
        {
            TextBlock result = TextBlocks.CreateTextBlock(text);
            result.Margin = new Avalonia.Thickness(5, 10, 0, 5);
            return result;
        }

        static ComboBox CreateComboBox(List<string> items)
        {
            ComboBox result = ComboBoxes.CreateComboBox(false);
            result.Margin = new Avalonia.Thickness(0, 0, 0, 10);
            result.ItemsSource = items;
            return result;
        } 

        Control mSearchArea;
        TextBox mSearchTerm;
        Panel mOptionsArea;
        CheckBox mMatchCaseCheckBox;
        ComboBox mTargetFilesComboBox;
        ComboBox mTargetRevisionComboBox;
        TextBox mFileExtensions;
        Button mFindButton;
        Button mCloseButton;

        readonly WorkspaceInfo mWkInfo;

        const int WIDTH = 500;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// The option lists are static and shared by every dialog instance; their localized strings
        /// are read once, when the class is first initialized.
        /// </summary>
        static readonly List<string> mTargetFilesOptions = new List<string>
        {
            PlasticLocalization.GetString(
                PlasticLocalization.Name.FindInFilesTargetFilesAll),
            PlasticLocalization.GetString(
                PlasticLocalization.Name.FindInFilesTargetFilesAlreadyTracked),
            PlasticLocalization.GetString(
                PlasticLocalization.Name.FindInFilesTargetFilesOnlyLocallyChanged)
        };

        static readonly List<string> mTargetRevisionOptions = new List<string>
        {
            PlasticLocalization.GetString(
                PlasticLocalization.Name.FindInFilesTargetRevisionOnlyRevisionsInCurrentView),
            PlasticLocalization.GetString(
                PlasticLocalization.Name.FindInFilesTargetRevisionOnlyRevisionsNotInCurrentView),
            PlasticLocalization.GetString(
                PlasticLocalization.Name.FindInFilesTargetRevisionAllRevisions)
        };
    }
}
