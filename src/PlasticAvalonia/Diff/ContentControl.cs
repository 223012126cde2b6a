/*
 * Shows one side of a diff in an editable text editor, or switches to a big-file notice or a
 * purged-revision view, depending on the data passed to ShowData. BuildComponents builds the
 * normal layout: a message panel, a file-name header with a toolbar and a separator, and below
 * them a three-column grid with a semantic outline, a splitter and a content container. Views are
 * swapped at two levels: ReplaceMainView swaps this panel's single child between the normal layout
 * and the purged-revision control, and ReplaceContentView swaps the content container's child
 * between the editor and the big-file panel. ShowData checks for a big file first, then a purged
 * revision, then content with no file path, and otherwise loads the file and attaches semantic
 * diff icons and the outline. The constructor registers theme and editor-settings listeners and
 * applies the configured editor options; Dispose removes the listeners and the event handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;

using DiffAvalonia;
using DiffAvalonia.CodeReview;
using DiffAvalonia.Semantic.Outline;

using XDiffGui;
using XDiffGui.Options;
using Language = XDiffGui.Options.Language;
using XDiffGui.Semantic;
using SemanticMergeAvalonia.Merge;
using SemanticMergeAvalonia.Merge.DiffIcons;
using SemanticMergeAvalonia.Scroll;
using static SemanticMergeAvalonia.SemanticMergeLauncher;
using ImagesAvalonia.ItemPreview.Factories;

using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using AppUiFramework.ControlBuilder;

using Codice.Client.Common.Threading;
using Codice.CM.SemanticMerge;
using Codice.CM.SemanticMerge.Gui.Model;
using Codice.CM.Client.Differences.CodeReview;
using Codice.CM.Client.Differences.Merge;
using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Common;
using Codice.Tree;
using PlasticGui;

using MergetoolGui;
using PlasticAvalonia.Preferences.CodeEditor;
using AvaloniaEdit;
using AvaloniaEdit.TextMate;
using PlasticAvalonia;
using SemanticMergeAvalonia;
using static PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.DiffPanel;
using Avalonia;

namespace PlasticAvalonia.Diff
{
    /// <summary>
    /// The diff panel registers itself as the listener for saving, encoding and syntax changes,
    /// semantic navigation, scrolling, theme and editor-settings changes, and big-file actions.
    /// Other components call back through these interfaces.
    /// </summary>
    internal class ContentControl : DockPanel,
        ISaveChangesListener,
        ISemanticDifferencesNavigator,
        IScrollNavigator,
        AppUiFramework.Theme.AppTheme.IChangeListener,
        CodeEditorSettingsUpdater.IChangeListener,
        ISyntaxHighlightListener,
        IEncodingListener,
        IBigFilePanelListener
    {
        internal CodeReviewIconsBar CodeReviewIconsBar { get { return mCodeReviewIconsBar; } }
        internal TextEditor TextEditor { get { return mTextEditorPanel.TextEditor; } }
        internal ContentControlOptionsContextMenuButton
            OptionsContextMenuButton { get { return mOptionsContextMenuButton; } }

        internal SemanticOutlinePanel SemanticOutlinePanel { get { return mSemanticOutlinePanel; } }
        internal DiffIconsBar DiffIconsBar { get { return mSemanticIconsBar; } }
        internal BigFileMessagePanel BigFileMessagePanel { get { return mBigFileMessagePanel; } }

        internal Button CloseButton { get { return mCloseButton; } }

        /// <summary>
        /// The fields must be stored before BuildComponents runs, because CreateFileNameView reads
        /// mParentWindow when it builds the options button. The close button is built only when a
        /// container is passed, since the container is the only thing CloseButton_Click can act on.
        /// LoadTextEditorOptions runs after the build because it writes to the editor and to the
        /// options menu.
        /// </summary>
        internal ContentControl(
            Avalonia.Controls.Window parentWindow,
            WorkspaceInfo wkInfo,
            ICodeReviewIconsBarListener codeReviewIconsBarListener,
            IMultiFileSemanticDiffInfoUpdater multiFileSemanticDiffInfoUpdater,
            IFileNavigator fileNavigator,
            IDiffViewerContainer diffViewerContainer = null)
        {
            mParentWindow = parentWindow;
            mWkInfo = wkInfo;
            mMultiFileSemanticDiffInfoUpdater = multiFileSemanticDiffInfoUpdater;
            mFileNavigator = fileNavigator;
            mDiffViewerContainer = diffViewerContainer;

            BuildComponents(parentWindow, codeReviewIconsBarListener, diffViewerContainer != null);

            LoadTextEditorOptions();

            AppUiFramework.Theme.AppTheme.AddChangeListener(this);
            CodeEditorSettingsUpdater.AddChangeListener(this);
        }

        /// <summary>
        /// ShowData passes this to the big-file check, and the big-file button handler uses it to
        /// download. Set it before data is shown.
        /// </summary>
        internal void SetBigFileDownloader(IBigFileDownloader bigFileDownloader)
        {
            mBigFileDownloader = bigFileDownloader;
        }

        /// <summary>
        /// ShowData passes this to the big-file check, so set it before data is shown.
        /// </summary>
        internal void SetBigFileChecker(IBigFileChecker bigFileChecker)
        {
            mBigFileChecker = bigFileChecker;
        }

        /// <summary>
        /// The purged-revision control counts only while it is this panel's sole child, which means
        /// it is the visible view. In every other case the editor's dirty flag is reported,
        /// including while the big-file notice fills the content area.
        /// </summary>
        internal bool HasUnsavedChanges()
        {
            if (mPurgedRevisionControl != null &&
                Children.Count == 1 &&
                Children[0] == mPurgedRevisionControl)
                return mPurgedRevisionControl.HasUnsavedChanges();

            return mTextEditorPanel.IsTextDirty;
        }

        /// <summary>
        /// The branches run in priority order. A big file wins over a purged revision, a purged
        /// revision wins over plain content, and only a real file path gets semantic info. For
        /// example, a purged Right side whose diff is also big shows the big-file notice.
        /// </summary>
        internal void ShowData(DiffViewerData data)
        {
            mDiffViewerData = data;

            // Restores the normal layout first, in case the purged-revision control was shown for
            // earlier data. The purged branch below swaps it out again if needed.
            ReplaceMainView(mNormalContentPanel);

            // The header, the options button and the loaded content all come from the Left entry.
            // Right is consulted only for the purged check.
            EntryData entryData = data.Left;
            string message = data.Message;
            string pathForEdition = data.PathForEdition;

            mMessageView.HandleMessage(message);

            mFileTextView.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.GdiffEditStrings, 
                entryData.SymbolicName);

            mOptionsContextMenuButton.SetEntryData(entryData);

            mFile = entryData.File;
            mEncoding = entryData.Encoding;
            mPathForEdition = pathForEdition;

            if (BigFileDiffCalculator.IsBigFileDiff(
                data,
                mBigFileDownloader,
                mBigFileChecker))
            {
                // A big-file diff has no text loaded, so the outline from a previous file is
                // hidden.
                mSemanticOutlinePanel.HidePanel();
                ShowBigFileMessage();
                return;
            }

            if (data.Left?.IsPurged == true ||
                data.Right?.IsPurged == true)
            {
                ShowPurgedRevision(data);
                return;
            }

            // With no file path the entry's in-memory content is shown as plain text, and no
            // semantic outline applies.
            if (string.IsNullOrEmpty(entryData.File))
            {
                mSemanticOutlinePanel.HidePanel();
                ShowEditorPanel();
                ShowEntryDataContent(entryData.Content);
                return;
            }

            ShowEditorPanel();

            ShowFileContent(entryData.File, entryData.Encoding);

            SemanticDiffInfo semanticDiffInfo = GetSemanticDiffInfo();

            // No updater, or no semantic result, means no outline. Any outline left from earlier
            // data is hidden instead of staying stale.
            if (semanticDiffInfo == null)
            {
                mSemanticOutlinePanel.HidePanel();
                return;
            }

            SetDifferencesInfo(semanticDiffInfo);
        }

        /// <summary>
        /// Saving goes to whichever view is visible, using the same sole-child test as
        /// HasUnsavedChanges. The editor receives the after-save listener, which is null until
        /// SetAfterSaveChangesListener is called.
        /// </summary>
        internal void SaveChanges()
        {
            if (mPurgedRevisionControl != null &&
                Children.Count == 1 &&
                Children[0] == mPurgedRevisionControl)
            {
                mPurgedRevisionControl.SaveChanges();
            }
            else {
                mTextEditorPanel.SaveChanges(mAfterSaveChangesListener);
            }
        }

        /// <summary>
        /// The listener is also forwarded to the purged-revision control if it already exists.
        /// ShowPurgedRevision forwards it when it creates the control later, so the order of these
        /// calls does not matter.
        /// </summary>
        internal void SetAfterSaveChangesListener(IAfterSaveChangesListener listener)
        {
            mAfterSaveChangesListener = listener;
            if (mPurgedRevisionControl != null)
                mPurgedRevisionControl.SetAfterSaveChangesListener(listener);
        }

        /// <summary>
        /// Scrolls the editor so the given line is at the top of the view. Semantic navigation and
        /// scroll navigation both end here.
        /// </summary>
        internal void GoToLine(int line)
        {
            mTextEditorPanel.TextEditor.TextArea.SetLineOnTop(line);
        }

        /// <summary>
        /// The theme and editor-settings listeners are static registries that hold this instance,
        /// so they are removed here. The parts that are created only under some conditions
        /// (big-file panel, code review bar, purged control, close button) are null-checked before
        /// they are disposed.
        /// </summary>
        internal void Dispose()
        {
            AppUiFramework.Theme.AppTheme.RemoveChangeListener(this);
            CodeEditorSettingsUpdater.RemoveChangeListener(this);
            mTextEditorPanel.DirtyStateChanged -= OnDirtyStateChanged;

            mEventExceptionsCatcher.UnsetLayoutUpdatedEvent(
                mTextEditorPanel.TextEditor.TextArea.TextView, TextView_LayoutUpdated);
            mTextEditorPanel.Dispose();

            mSemanticOutlinePanel.Dispose();

            mSaveChangesPanel.Dispose();
            mOptionsContextMenuButton.Dispose();

            if (mBigFileMessagePanel != null)
                mBigFileMessagePanel.Dispose();

            if (mCodeReviewIconsBar != null)
                mCodeReviewIconsBar.Dispose();

            if (mPurgedRevisionControl != null)
                mPurgedRevisionControl.Dispose();

            if (mCloseButton != null)
                mEventExceptionsCatcher.UnsetClickEvent(mCloseButton, CloseButton_Click);
        }

        // ----- IChangeListener impl -----
        void CodeEditorSettingsUpdater.IChangeListener.OnFontFamilyChanged(string font)
        {
            // Resolves the configured font name, with the monospace theme family named as the
            // fallback. The result is then assigned through the TemplatedControl FontFamily
            // property of the editor.
            Avalonia.Media.FontFamily fontFamily = ThemeFontFamilies.GetFromName(
                font, ThemeFontFamilies.Name.Monospace);

            ((TemplatedControl)mTextEditorPanel.TextEditor).FontFamily = fontFamily;
        }

        /// <summary>
        /// SetTabSize ignores values below 1, so a bad setting leaves the current indentation
        /// unchanged.
        /// </summary>
        void CodeEditorSettingsUpdater.IChangeListener.OnTabSizeChanged(int tabSize)
        {
            SetTabSize(tabSize);
        }

        void CodeEditorSettingsUpdater.IChangeListener.OnColumnGuidesChanged(
            System.Collections.Generic.IEnumerable<int> columnGuides)
        {
            SetColumnGuides(columnGuides);
        }

        void CodeEditorSettingsUpdater.IChangeListener.OnConvertTabsToWhitespacesChanged(bool value)
        {
            SetConvertTabsToSpaces(value);
        }

        void CodeEditorSettingsUpdater.IChangeListener.OnViewWhitespacesChanged(bool value)
        {
            SetViewWhitespaces(value);
        }

        void CodeEditorSettingsUpdater.IChangeListener.OnViewEOLChanged(bool value)
        {
            SetViewEOL(value);
        }

        /// <summary>
        /// The language is applied to both the editor and the options button, so the menu shows the
        /// language that is active.
        /// </summary>
        void ISyntaxHighlightListener.OnSyntaxHighlightChanged(string languageString)
        {
            Language newLanguage = LanguageString.FromString(languageString);
            mTextEditorPanel.SetLanguage(newLanguage);
            mOptionsContextMenuButton.SetLanguage(newLanguage);
        }

        /// <summary>
        /// The user is asked about unsaved edits first. Returning false when they cancel tells the
        /// caller the encoding was not applied. Otherwise the file is reloaded with the new
        /// encoding, preferring the edition path when one was given.
        /// </summary>
        bool IEncodingListener.OnEncodingChanged(TextBoxContributor contributor, Encoding encoding)
        {
            DiffUnsavedChangesHandler.HandleUnsavedChanges(
                this, out bool bCancelOperation);

            if (bCancelOperation)
                return false;

            mEncoding = encoding;

            string filePath = mPathForEdition != null ? mPathForEdition : mFile;
            mTextEditorPanel.ShowFileContent(filePath, mEncoding, mPathForEdition);
            // Reloading can change the detected language, so the options button is refreshed from
            // the editor.
            mOptionsContextMenuButton.SetLanguage(mTextEditorPanel.CurrentLanguage);
            return true;
        }

        /// <summary>
        /// Nothing is saved unless the editor has pending edits. This check reads only the editor's
        /// dirty flag, not the purged control's.
        /// </summary>
        void ISaveChangesListener.OnSaveChanges()
        {
            if (!mTextEditorPanel.IsTextDirty)
                return;

            SaveChanges();
        }

        /// <summary>
        /// The discarded text may have a different detected language, so the options button is
        /// resynced.
        /// </summary>
        void ISaveChangesListener.OnDiscardChanges()
        {
            mTextEditorPanel.DiscardChanges();
            mOptionsContextMenuButton.SetLanguage(mTextEditorPanel.CurrentLanguage);
        }

        /// <summary>
        /// Only changes that span several files are handled here. The base declaration is chosen
        /// when its file identifier matches the given one, and otherwise the other declaration is
        /// used. For example, with base file "a" and fileIdentifier "a", the view jumps to the base
        /// start line; for any other identifier it jumps to the changed declaration's start line.
        /// </summary>
        void ISemanticDifferencesNavigator.GoToDifference(
            Difference difference,
            string fileIdentifier)
        {
            DiffChanged diffChanged = difference as DiffChanged;

            if (diffChanged == null)
                return;

            if (!diffChanged.IsMultiFile())
                return;

            Declaration declaration =
                (diffChanged.BaseDeclaration.FileIdentifier == fileIdentifier) ?
                diffChanged.BaseDeclaration : diffChanged.Declaration;

            GoToLine(declaration.LocationSpan.StartLine);
        }

        void IScrollNavigator.GoToLine(int line)
        {
            GoToLine(line);
        }

        void AppUiFramework.Theme.AppTheme.IChangeListener.OnAppThemeChanged(
            AppUiFramework.Theme.AppTheme.Name theme)
        {
            mTextEditorPanel.OnAppThemeChanged(theme);
        }

        void XDiffGui.IBigFilePanelListener.OnCalculateDifferencesButtonClick()
        {
            // The panel stays disabled while the download runs, and it is re-enabled first thing
            // in the completion callback, whether or not the download failed.
            mBigFileMessagePanel.Disable();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // Runs off the UI thread. The completion delegate below then repeats
                    // ShowData's purged and file branches against the downloaded data.
                    mBigFileDownloader.DownloadFiles(mDiffViewerData, null);
                },
                /*afterOperationDelegate*/ delegate
                {
                    mBigFileMessagePanel.Enable();

                    // A failed download is reported and the big-file notice stays in place.
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    if (mDiffViewerData.Left?.IsPurged == true ||
                        mDiffViewerData.Right?.IsPurged == true)
                    {
                        ShowPurgedRevision(mDiffViewerData);
                        return;
                    }

                    // mPathForEdition is not touched here and keeps the value set by the last
                    // ShowData call.
                    mFile = mDiffViewerData.Left.File;
                    mEncoding = mDiffViewerData.Left.Encoding;

                    ShowEditorPanel();
                    ShowFileContent(mFile, mEncoding);

                    SemanticDiffInfo semanticDiffInfo = GetSemanticDiffInfo();

                    if (semanticDiffInfo == null)
                    {
                        mSemanticOutlinePanel.HidePanel();
                        return;
                    }

                    SetDifferencesInfo(semanticDiffInfo);
                });
        }

        /// <summary>
        /// Does nothing when the panel was built without a container. In that case no close button
        /// exists anyway.
        /// </summary>
        void CloseButton_Click(object sender, EventArgs args)
        {
            if (mDiffViewerContainer == null)
                return;

            mDiffViewerContainer.SetDiffViewerVisible(false, true);
        }

        /// <summary>
        /// The control is created on first use only. Any after-save listener registered earlier is
        /// forwarded, so saves from the purged view notify the same listener as editor saves.
        /// </summary>
        void ShowPurgedRevision(DiffViewerData data)
        {
            if (mPurgedRevisionControl == null)
            {
                mPurgedRevisionControl = new PurgedRevisionControl(
                    mParentWindow,
                    PreviewGeneratorFactory.Get(),
                    PlasticGui.Plastic.API.GetRepositorySpec(mWkInfo));

                if (mAfterSaveChangesListener != null)
                    mPurgedRevisionControl.SetAfterSaveChangesListener(mAfterSaveChangesListener);
            }

            mPurgedRevisionControl.ShowData(data);
            // The data is loaded before the view is swapped in, so the control appears with the
            // new revision.
            ReplaceMainView(mPurgedRevisionControl);
        }

        /// <summary>
        /// The panel is created once with this instance as its listener, so its button reaches
        /// OnCalculateDifferencesButtonClick. The message is cleared because the notice replaces
        /// it, and only the content area is swapped, so the header stays visible.
        /// </summary>
        void ShowBigFileMessage()
        {
            if (mBigFileMessagePanel == null)
                mBigFileMessagePanel = new BigFileMessagePanel(this, false);

            mBigFileMessagePanel.UpdateDisplayData(
                BigFileDisplayData.Build(mDiffViewerData, mBigFileDownloader));

            mMessageView.HandleMessage(string.Empty);
            ReplaceContentView(mBigFileMessagePanel);
        }

        void ShowEditorPanel()
        {
            ReplaceContentView(mTextEditorPanel);
        }

        /// <summary>
        /// Returns early when the view is already shown, so the same control is never added twice.
        /// mCurrentContentView starts as the editor panel, so the first call to ShowEditorPanel is
        /// a no-op.
        /// </summary>
        void ReplaceContentView(Control view)
        {
            if (mCurrentContentView == view)
                return;

            if (mCurrentContentView != null)
                mContentContainer.Children.Remove(mCurrentContentView);

            mContentContainer.Children.Add(view);
            mCurrentContentView = view;
        }

        /// <summary>
        /// Content with no file gets no syntax language, and the options button shows the same
        /// empty language.
        /// </summary>
        void ShowEntryDataContent(string content)
        {
            mTextEditorPanel.ShowContent(content, Language.Empty, false);
            mOptionsContextMenuButton.SetLanguage(Language.Empty);
        }

        void ShowFileContent(
            string file,
            Encoding encoding)
        {
            // The language comes from the editor after loading, because the editor chooses it for
            // the file.
            mTextEditorPanel.ShowFileContent(file, encoding, mPathForEdition);
            mOptionsContextMenuButton.SetLanguage(mTextEditorPanel.CurrentLanguage);
        }

        /// <summary>
        /// A null updater gives null, and every caller treats that as "hide the outline".
        /// </summary>
        SemanticDiffInfo GetSemanticDiffInfo()
        {
            if (mMultiFileSemanticDiffInfoUpdater == null)
                return null;

            return mMultiFileSemanticDiffInfoUpdater.GetSemanticDiffInfo();
        }

        void SetDifferencesInfo(SemanticDiffInfo semanticDiffInfo)
        {
            SetDiffIconsInfo(semanticDiffInfo);
            UpdateSemanticOutline(semanticDiffInfo);
        }

        void SetDiffIconsInfo(SemanticDiffInfo semanticDiffInfo)
        {
            // Icons are computed for the destination tree's file. The Left list is used when it
            // has any icons, and otherwise the Right list. For example, Left with 0 icons and
            // Right with 3 gives the three Right icons.
            DiffIcons diffIcons = DiffIconsCalculator.CalculateDiffIcons(
                semanticDiffInfo.DiffResult,
                semanticDiffInfo.DstTree.Declaration.FileIdentifier);

            List<DiffIcon> diffIconList =
                diffIcons.Left.Count > 0 ? diffIcons.Left : diffIcons.Right;

            mSemanticIconsBar.SetIconButtons(
                DiffIconButtonDataCalculator.GetDiffIconButtonsForContentControl(
                    mParentWindow,
                    diffIconList,
                    new TextEditorCollapsedLinesProvider(
                        mTextEditorPanel.TextEditor),
                    mFileNavigator,
                    this,
                    HeaderPrinterFactory.CreateHeaderPrinter(semanticDiffInfo.Language),
                    GetSemanticToolInfo(),
                    new DifferencesExecutor()));

            mSemanticIconsBar.SetDrawingInfo(null);
        }

        /// <summary>
        /// Built from a new default MergeToolInfo on each call, so no settings carry over between
        /// calls.
        /// </summary>
        static SemanticToolInfo GetSemanticToolInfo()
        {
            MergeToolInfo mergeToolInfo = new MergeToolInfo();
            SemanticToolInfo semanticToolInfo = SemanticMergeToolInfoBuilder.BuildFromMergeInfo(mergeToolInfo);

            return semanticToolInfo;
        }

        /// <summary>
        /// Clears, sets and then shows the outline. ShowPanel undoes any HidePanel from an earlier
        /// branch of ShowData.
        /// </summary>
        void UpdateSemanticOutline(SemanticDiffInfo semanticDiffInfo)
        {
            mSemanticOutlinePanel.ClearDifferencesInfo();
            mSemanticOutlinePanel.SetDifferencesInfo(semanticDiffInfo);
            mSemanticOutlinePanel.ShowPanel();
        }

        /// <summary>
        /// The icons bar is redrawn whenever the text view lays out again, so its icons follow
        /// scrolling and folding of the text.
        /// </summary>
        void TextView_LayoutUpdated(object sender, EventArgs e)
        {
            mSemanticIconsBar.InvalidateVisual();
        }

        /// <summary>
        /// The header colour, the edited marker and the save panel are all toggled together, so all
        /// three always match the editor's dirty state.
        /// </summary>
        void OnDirtyStateChanged(bool isDirty)
        {
            if (isDirty)
            {
                mFileTextView.Foreground =
                    AppUiFramework.Theme.ThemeBrushes.GetBrush(ThemeBrushes.Name.DiffTextEditView);

                EditedTextBlockMarker.AddMark(mFileTextView);
                mSaveChangesPanel.IsVisible = true;
                return;
            }

            mFileTextView.Foreground =
                    AppUiFramework.Theme.ThemeBrushes.GetBrush(ThemeBrushes.Name.DiffText);
            EditedTextBlockMarker.RemoveMark(mFileTextView);
            mSaveChangesPanel.IsVisible = false;
        }

        /// <summary>
        /// The same configured values go to the options menu, so its items show the current state,
        /// and to the editor itself.
        /// </summary>
        void LoadTextEditorOptions()
        {
            PlasticGuiConfigData configurationData = PlasticGuiConfig.Get().Configuration;

            mOptionsContextMenuButton.TextEditorOptionsMenu.SetOptions(
                configurationData.EditorOptionsShowWhiteSpaces, 
                configurationData.EditorOptionsConvertTabsToSpaces,
                configurationData.EditorOptionsShowEOL, 
                configurationData.EditorOptionsTabSize,
                configurationData.EditorOptionsColumnGuides);

            SetViewWhitespaces(configurationData.EditorOptionsShowWhiteSpaces);
            SetConvertTabsToSpaces(configurationData.EditorOptionsConvertTabsToSpaces);
            SetViewEOL(configurationData.EditorOptionsShowEOL);
            SetTabSize(configurationData.EditorOptionsTabSize);
            SetColumnGuides(configurationData.EditorOptionsColumnGuides);
        }

        void SetViewWhitespaces(bool isEnabled)
        {
            // One setting controls both visible spaces and visible tabs.
            mTextEditorPanel.TextEditor.Options.ShowSpaces = isEnabled;
            mTextEditorPanel.TextEditor.Options.ShowTabs = isEnabled;
        }

        void SetViewEOL(bool isEnabled)
        {
            mTextEditorPanel.TextEditor.Options.ShowEndOfLine = isEnabled;
        }

        /// <summary>
        /// Values below 1 are ignored. For example, 0 keeps the previous indentation size.
        /// </summary>
        void SetTabSize(int tabSize)
        {
            if (tabSize < 1)
                return;

            mTextEditorPanel.TextEditor.Options.IndentationSize = tabSize;
        }

        void SetConvertTabsToSpaces(bool isEnabled)
        {
            mTextEditorPanel.TextEditor.Options.ConvertTabsToSpaces = isEnabled;
        }

        /// <summary>
        /// Rulers are shown only for a non-null, non-empty list. The positions are assigned even
        /// when the list is empty or null.
        /// </summary>
        void SetColumnGuides(IEnumerable<int> columnGuides)
        {
            bool bIsEnabled = columnGuides != null && columnGuides.Count() > 0;
            mTextEditorPanel.TextEditor.Options.ShowColumnRulers = bIsEnabled;
            mTextEditorPanel.TextEditor.Options.ColumnRulerPositions = columnGuides;
        }

        /// <summary>
        /// Builds the message panel, the file-name header and the separator for the top area, and
        /// the split view as the main content. These are placed through the AddChildren slots of
        /// mNormalContentPanel, which becomes this panel's first and only child.
        /// </summary>
        void BuildComponents(
            Avalonia.Controls.Window parentWindow,
            ICodeReviewIconsBarListener codeReviewIconsBarListener,
            bool bShowCloseButton)
        {
            mMessageView = new MessagePanel();

            Panel fileNameView = CreateFileNameView(bShowCloseButton);

            Panel separator = ControlBuilder.Separators.CreateHorizontalSeparator();

            Panel contentPanel = CreateContentSplitView(parentWindow, codeReviewIconsBarListener);

            mNormalContentPanel = new DockPanel();
            mNormalContentPanel.AddChildren(
                new Control[] { mMessageView, fileNameView, separator },
                null,
                contentPanel,
                null,
                null);

            Children.Add(mNormalContentPanel);
        }

        /// <summary>
        /// Keeps the invariant that this panel has exactly one child. HasUnsavedChanges and
        /// SaveChanges rely on that invariant to tell which view is visible.
        /// </summary>
        void ReplaceMainView(Control panel)
        {
            if (Children.Count == 1 && Children[0] == panel)
                return;

            Children.Clear();
            Children.Add(panel);
        }

        /// <summary>
        /// The outline and content columns use equal star widths, and the splitter column sizes to
        /// its content. The outline panel is given its two column definitions and the splitter.
        /// </summary>
        Panel CreateContentSplitView(
            Avalonia.Controls.Window parentWindow,
            ICodeReviewIconsBarListener codeReviewIconsBarListener)
        {
            Grid result = new Grid();

            ColumnDefinition columnDefinitionOutline = new ColumnDefinition();
            ColumnDefinition columnDefinitionSplitter = new ColumnDefinition();
            ColumnDefinition columnDefinitionEditor = new ColumnDefinition();

            columnDefinitionOutline.Width = new GridLength(1, GridUnitType.Star);
            columnDefinitionSplitter.Width = GridLength.Auto;
            columnDefinitionEditor.Width = new GridLength(1, GridUnitType.Star);

            GridSplitter splitterLines = ControlBuilder.Splitters.CreateVerticalSplitter();

            mSemanticOutlinePanel = new SemanticOutlinePanel(
                columnDefinitionOutline,
                columnDefinitionSplitter,
                splitterLines,
                this);

            Control editorPanel = CreateEditorPanel(
                parentWindow,
                codeReviewIconsBarListener);

            // The editor is recorded as the current content view, so ReplaceContentView knows what
            // to remove when the big-file panel is shown.
            mContentContainer = new DockPanel();
            mContentContainer.Children.Add(editorPanel);
            mCurrentContentView = editorPanel;

            result.ColumnDefinitions.Add(columnDefinitionOutline);
            result.ColumnDefinitions.Add(columnDefinitionSplitter);
            result.ColumnDefinitions.Add(columnDefinitionEditor);

            Grid.SetColumn(mSemanticOutlinePanel, 0);
            Grid.SetColumn(splitterLines, 1);
            Grid.SetColumn(mContentContainer, 2);

            result.Children.Add(mSemanticOutlinePanel);
            result.Children.Add(splitterLines);
            result.Children.Add(mContentContainer);

            return result;
        }

        Control CreateEditorPanel(
            Avalonia.Controls.Window parentWindow,
            ICodeReviewIconsBarListener codeReviewIconsBarListener)
        {
            // The dirty-state handler and the layout handler added here are removed again in
            // Dispose.
            mTextEditorPanel = new TextEditorPanel(parentWindow, this);

            mTextEditorPanel.DirtyStateChanged += OnDirtyStateChanged;
            mEventExceptionsCatcher.SetLayoutUpdatedEvent(
                mTextEditorPanel.TextEditor.TextArea.TextView, TextView_LayoutUpdated);

            // The code review bar exists only when a listener is supplied. Later code checks
            // mCodeReviewIconsBar for null.
            if (codeReviewIconsBarListener != null)
            {
                mCodeReviewIconsBar = new CodeReviewIconsBar(
                    codeReviewIconsBarListener,
                    mTextEditorPanel.TextEditor);

                mTextEditorPanel.TextEditorScroll.SetCodeReviewIconsBar(mCodeReviewIconsBar);
            }

            mSemanticIconsBar = new DiffIconsBar(
            mTextEditorPanel.TextEditor,
            DiffIconsBar.Position.Left);

            DockPanel.SetDock(mSemanticIconsBar, Dock.Left);
            // Inserting at index 0 puts the semantic icons bar ahead of the existing children in
            // the scroll panel's docking order.
            mTextEditorPanel.TextEditorScroll.Children.Insert(0, mSemanticIconsBar);

            if (mCodeReviewIconsBar != null)
            {
                DockPanel.SetDock(mCodeReviewIconsBar, Dock.Right);
                // Inserting before the last child keeps whichever child was last in last place.
                // For example, with two children the bar goes in at index 1.
                int position = mTextEditorPanel.TextEditorScroll.Children.Count - 1;
                mTextEditorPanel.TextEditorScroll.Children.Insert(position, mCodeReviewIconsBar);
            }

            mTextEditorPanel.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
            mTextEditorPanel.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
            return mTextEditorPanel;
        }

        /// <summary>
        /// Reads mParentWindow, which the constructor has already assigned. The close button is
        /// added only when requested, after the save panel and the options button.
        /// </summary>
        Panel CreateFileNameView(bool bShowCloseButton)
        {
            mFileTextView = ControlBuilder.TextBoxes.CreateSelectableLabel();
            mFileTextView.VerticalContentAlignment = VerticalAlignment.Center;

            mOptionsContextMenuButton = new ContentControlOptionsContextMenuButton(
                mParentWindow,
                this,
                this);

            mOptionsContextMenuButton.GetComponent().Margin = new Avalonia.Thickness(5, 0, 0, 0);
            mSaveChangesPanel = new SaveChangesPanel(this);

            StackPanel toolbar = new StackPanel();
            toolbar.Children.Add(mSaveChangesPanel);
            toolbar.Children.Add(mOptionsContextMenuButton.GetComponent());

            if (bShowCloseButton)
            {
                mCloseButton = ControlBuilder.Buttons.CreateSmallFlatButton(
                    AppUiFramework.PlasticImages.GetImage(
                        AppUiFramework.PlasticImages.Name.Close),
                    PlasticLocalization.GetString(PlasticLocalization.Name.Close));

                mCloseButton.Margin = new Avalonia.Thickness(5, 0, 0, 0);

                // The handler is attached through the exceptions catcher, and Dispose detaches it
                // through the same catcher.
                mEventExceptionsCatcher.SetClickEvent(mCloseButton, CloseButton_Click);
                toolbar.Children.Add(mCloseButton);
            }

            toolbar.Orientation = Orientation.Horizontal;

            DockPanel result = new DockPanel();
            result.Margin = new Avalonia.Thickness(5);

            result.AddChildren(
                null,
                mFileTextView,
                null,
                toolbar,
                null);

            return result;
        }

        MessagePanel mMessageView;
        TextBox mFileTextView;
        TextEditorPanel mTextEditorPanel;
        SemanticOutlinePanel mSemanticOutlinePanel;
        DiffIconsBar mSemanticIconsBar;
        CodeReviewIconsBar mCodeReviewIconsBar;
        ContentControlOptionsContextMenuButton mOptionsContextMenuButton;
        SaveChangesPanel mSaveChangesPanel;
        IAfterSaveChangesListener mAfterSaveChangesListener;
        /// <summary>
        /// Created lazily by ShowPurgedRevision, so it stays null until a purged revision has been
        /// shown.
        /// </summary>
        PurgedRevisionControl mPurgedRevisionControl;
        DockPanel mNormalContentPanel;
        BigFileMessagePanel mBigFileMessagePanel;
        DockPanel mContentContainer;
        /// <summary>
        /// Whichever control currently sits in mContentContainer, either the editor panel or the
        /// big-file panel.
        /// </summary>
        Control mCurrentContentView;
        Button mCloseButton;
        /// <summary>
        /// Kept so the big-file download, which runs after ShowData has returned, can reach both
        /// sides of the diff.
        /// </summary>
        DiffViewerData mDiffViewerData;
        IBigFileDownloader mBigFileDownloader;
        IBigFileChecker mBigFileChecker;
        string mFile;
        Encoding mEncoding;
        /// <summary>
        /// Passed to the editor alongside the file when loading. When set, it is preferred over
        /// mFile when OnEncodingChanged reloads.
        /// </summary>
        string mPathForEdition;

        readonly Avalonia.Controls.Window mParentWindow;
        readonly WorkspaceInfo mWkInfo;
        readonly IFileNavigator mFileNavigator;
        readonly IMultiFileSemanticDiffInfoUpdater mMultiFileSemanticDiffInfoUpdater;
        readonly IDiffViewerContainer mDiffViewerContainer;

        /// <summary>
        /// Attaches and detaches the click and layout handlers in matching Set/Unset pairs.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
