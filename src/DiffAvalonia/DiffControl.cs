/*
 * Shows two text editors side by side, computes line differences between their text, and keeps
 * highlighting, the connecting splitter, navigation and scrolling in step. Each edit to the right
 * editor restarts a 300 ms timer. Its tick, like changes of comparison method or encoding and
 * discarding edits, runs CalculateDifferences, which rebuilds mDifferences and both sides' drawing
 * info. UpdateDrawing then pushes that info to the two background renderers and the splitter and
 * refreshes the navigation bar. Scrolling is mirrored between the editors through MapLine, with
 * mbSyncingScroll stopping a programmatic scroll from echoing back. Theme and editor-setting
 * listeners are registered in the constructor and removed in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Threading;

using AvaloniaEdit;

using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.CodeReview;
using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Client.Gui;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.Diff.Annotate;
using PlasticGui.WorkspaceWindow.Diff;

using DiffAvalonia.CodeReview;
using DiffAvalonia.Options;
using PlasticAvalonia.Preferences.CodeEditor;
using static PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.DiffPanel;
using SemanticMergeAvalonia.Merge;
using XDiffGui;
using XDiffGui.Drawing;
using XDiffGui.Options;

namespace DiffAvalonia
{
    internal partial class DiffControl : DockPanel,
        IComparisonMethodListener,
        ISyntaxHighlightListener,
        IEncodingListener,
        ISaveChangesListener,
        MergedAnnotateMenu.IMergedAnnotateListener,
        CodeEditorSettingsUpdater.IChangeListener,
        AppTheme.IChangeListener
    {
        internal TextEditor SrcTextView { get { return mSrcPanel.TextEditor; } }
        internal TextEditor DstTextView { get { return mDstPanel.TextEditor; } }
        internal List<LineDifference> Differences { get { return mDifferences; } }
        internal int CurrentDifference { get { return mCurrentDifference; } }
        internal TextBlock DifferencesLabel { get { return mDifferencesLabel; } }
        internal Button NextDifferenceButton { get { return mNextButton; } }
        internal Button PreviousDifferenceButton { get { return mPreviousButton; } }
        internal OptionsContextMenuButton OptionsContextMenuButton { get { return mOptionsButton; } }
        internal SaveChangesPanel SaveChangesPanel { get { return mSaveChangesPanel; } }
        internal Button CloseButton { get { return mCloseButton; } }

        /// <summary>
        /// Builds the whole UI first because later steps use its controls: the annotate command
        /// needs mOptionsButton, and LoadTextEditorOptions needs both editors.
        /// </summary>
        internal DiffControl(
            Window parentWindow,
            WorkspaceInfo wkInfo,
            ISelectedDiffViewEntryProvider selection,
            ComparisonMethodTypes comparisonMethod,
            IComparisonMethodListener comparisonMethodSaver,
            ICodeReviewIconsBarListener codeReviewIconsBarListener,
            IDiffAnnotateLoader<DiffAnnotation> annotateLoader,
            IMultiFileSemanticDiffInfoUpdater multiFileSemanticDiffInfoUpdater,
            IFileNavigator fileNavigator,
            bool bUseSemanticDiffByDefault,
            IDiffViewerContainer diffViewerContainer = null,
            Action<long> openChangesetAction = null)
        {
            mWkInfo = wkInfo;
            mSelection = selection;
            mComparisonMethod = comparisonMethod;
            mComparisonMethodSaver = comparisonMethodSaver;
            mDiffViewerContainer = diffViewerContainer;
            mMultiFileSemanticDiffInfoUpdater = multiFileSemanticDiffInfoUpdater;
            mbUseSemanticDiff = bUseSemanticDiffByDefault;

            BuildComponents(parentWindow, codeReviewIconsBarListener);

            // Annotations need both a selection provider and a loader. Without either,
            // mAnnotateCommand stays null and ShowData skips annotating.
            if (selection != null && annotateLoader != null)
                mAnnotateCommand = new AnnotateCommand(selection, mOptionsButton.MergedAnnotateMenu, null, annotateLoader);

            mRecalculateTimer = new DispatcherTimer(
                TimeSpan.FromMilliseconds(RECALCULATE_DELAY_MS), DispatcherPriority.Background, RecalculateTimer_Tick);
            // Avalonia's DispatcherTimer starts as soon as it is constructed with a callback, so
            // it is stopped here. It runs only after an edit restarts it.
            mRecalculateTimer.Stop();

            LoadTextEditorOptions();

            AppTheme.AddChangeListener(this);
            CodeEditorSettingsUpdater.AddChangeListener(this);
        }

        internal void ShowData(DiffViewerData data)
        {
            // Stored before the big-file check because accepting a big file calls ShowData(mData)
            // again.
            mData = data;

            if (ShowBigFileMessageIfNeeded(data))
                return;

            mMessagePanel.HandleMessage(data.Message);
            ShowEntry(mSrcPanel, mSrcHeader, data.Left, null);
            // Only the right entry gets the edit path, which is why dirty tracking, saving and
            // debounced recalculation concern the right panel only.
            ShowEntry(mDstPanel, mDstHeader, data.Right, data.PathForEdition);
            ShowSemanticOutline(data);

            mOptionsButton.SetInfo(mComparisonMethod, mDstPanel.CurrentLanguage, data);

            mAnnotateCommand?.LaunchAnnotations(
                mWkInfo, mSelection.GetSelectedDiffViewEntry()?.Right, data.PathForEdition);
        }

        internal bool HasUnsavedChanges()
        {
            return mDstPanel.IsTextDirty;
        }

        internal void SaveChanges()
        {
            mDstPanel.SaveChanges(mAfterSaveChangesListener);
        }

        internal void SetAfterSaveChangesListener(IAfterSaveChangesListener listener)
        {
            mAfterSaveChangesListener = listener;
        }

        internal void GoToDifference(int index)
        {
            // Out-of-range indexes are ignored, so Next at the last difference and Previous at the
            // first do nothing.
            if (index < 0 || index >= mDifferences.Count)
                return;

            mCurrentDifference = index;
            LineDifference difference = mDifferences[index];

            // While set, the scroll handlers leave the other editor alone, so each side keeps the
            // line given here instead of one mapped by MapLine.
            mbSyncingScroll = true;
            mSrcPanel.TextEditor.TextArea.SetLineOnTop(difference.SrcLine + 1 - CONTEXT_LINES);
            mDstPanel.TextEditor.TextArea.SetLineOnTop(difference.DstLine + 1 - CONTEXT_LINES);
            mbSyncingScroll = false;

            UpdateDrawing();
        }

        /// <summary>
        /// Detaches this control from the static theme and editor-settings registries joined in the
        /// constructor, and unhooks its event handlers before disposing the child controls.
        /// </summary>
        internal void Dispose()
        {
            AppTheme.RemoveChangeListener(this);
            CodeEditorSettingsUpdater.RemoveChangeListener(this);

            mRecalculateTimer.Stop();
            mDstPanel.DirtyStateChanged -= DstPanel_DirtyStateChanged;
            mDstPanel.TextEditor.TextChanged -= DstTextEditor_TextChanged;
            mSrcPanel.TextEditor.TextArea.TextView.ScrollOffsetChanged -= SrcTextView_ScrollOffsetChanged;
            mDstPanel.TextEditor.TextArea.TextView.ScrollOffsetChanged -= DstTextView_ScrollOffsetChanged;

            mEventExceptionsCatcher.UnsetClickEvent(mNextButton, NextButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mPreviousButton, PreviousButton_Click);

            if (mCloseButton != null)
                mEventExceptionsCatcher.UnsetClickEvent(mCloseButton, CloseButton_Click);

            mSplitter.Dispose();
            mSaveChangesPanel.Dispose();
            mOptionsButton.Dispose();
            mSrcPanel.Dispose();
            mDstPanel.Dispose();
            mCodeReviewIconsBar?.Dispose();
            mSemanticOutlinePanel.Dispose();
        }

        void IComparisonMethodListener.OnComparisonMethodChanged(ComparisonMethodTypes comparisonMethod)
        {
            // Updates the menu check marks and notifies the saver before recalculating with the
            // new method.
            mComparisonMethod = comparisonMethod;
            mOptionsButton.ComparisonMenu.UpdateIsCheckedValueForMenuItems(comparisonMethod);
            mComparisonMethodSaver?.OnComparisonMethodChanged(comparisonMethod);

            CalculateDifferences();
        }

        void ISyntaxHighlightListener.OnSyntaxHighlightChanged(string languageString)
        {
            Language language = LanguageString.FromString(languageString);
            mSrcPanel.SetLanguage(language);
            mDstPanel.SetLanguage(language);
        }

        bool IEncodingListener.OnEncodingChanged(TextBoxContributor contributor, Encoding encoding)
        {
            bool bIsLeft = contributor == TextBoxContributor.Left;

            // Changing the right side's encoding reloads its file, so the change is refused while
            // edits are unsaved. Returning false tells the caller the encoding was not applied.
            if (!bIsLeft && mDstPanel.IsTextDirty)
            {
                mMessagePanel.HandleMessage(
                    PlasticLocalization.GetString(PlasticLocalization.Name.UnsavedDiffChangesMessage));
                return false;
            }

            EntryData entry = bIsLeft ? mData.Left : mData.Right;
            // The encoding is written onto the entry held by mData, so the reload below and any
            // later ShowData(mData) read the file with it.
            entry.Encoding = encoding;

            if (bIsLeft)
                ShowEntry(mSrcPanel, mSrcHeader, entry, null);
            else
                ShowEntry(mDstPanel, mDstHeader, entry, mData.PathForEdition);

            CalculateDifferences();
            return true;
        }

        void ISaveChangesListener.OnSaveChanges()
        {
            if (mDstPanel.IsTextDirty)
                SaveChanges();
        }

        void ISaveChangesListener.OnDiscardChanges()
        {
            // The editor text reverts, so the differences are recalculated against the restored
            // text.
            mDstPanel.DiscardChanges();
            CalculateDifferences();
        }

        void MergedAnnotateMenu.IMergedAnnotateListener.OnMergedAnnotationsChanged(List<DiffAnnotation> data)
        {
            mMergedAnnotations = data;
            UpdateDrawing();
        }

        void CodeEditorSettingsUpdater.IChangeListener.OnFontFamilyChanged(string font)
        {
            foreach (TextEditor editor in GetEditors())
                editor.FontFamily = ThemeFontFamilies.GetFromName(font, ThemeFontFamilies.Name.CodeFont);
        }

        void CodeEditorSettingsUpdater.IChangeListener.OnTabSizeChanged(int tabSize)
        {
            // Tab sizes below 1 are ignored and the editors keep their current size.
            if (tabSize < 1)
                return;

            foreach (TextEditor editor in GetEditors())
                editor.Options.IndentationSize = tabSize;
        }

        void CodeEditorSettingsUpdater.IChangeListener.OnColumnGuidesChanged(IEnumerable<int> columnGuides)
        {
            foreach (TextEditor editor in GetEditors())
            {
                // A null list of guides turns the rulers off.
                editor.Options.ShowColumnRulers = columnGuides != null;
                editor.Options.ColumnRulerPositions = columnGuides;
            }
        }

        void CodeEditorSettingsUpdater.IChangeListener.OnConvertTabsToWhitespacesChanged(bool value)
        {
            foreach (TextEditor editor in GetEditors())
                editor.Options.ConvertTabsToSpaces = value;
        }

        void CodeEditorSettingsUpdater.IChangeListener.OnViewWhitespacesChanged(bool value)
        {
            foreach (TextEditor editor in GetEditors())
            {
                editor.Options.ShowSpaces = value;
                editor.Options.ShowTabs = value;
            }
        }

        void CodeEditorSettingsUpdater.IChangeListener.OnViewEOLChanged(bool value)
        {
            foreach (TextEditor editor in GetEditors())
                editor.Options.ShowEndOfLine = value;
        }

        void AppTheme.IChangeListener.OnAppThemeChanged(AppTheme.Name theme)
        {
            mSrcPanel.OnAppThemeChanged(theme);
            mDstPanel.OnAppThemeChanged(theme);
        }

        void NextButton_Click(object sender, EventArgs e)
        {
            GoToDifference(mCurrentDifference + 1);
        }

        void PreviousButton_Click(object sender, EventArgs e)
        {
            GoToDifference(mCurrentDifference - 1);
        }

        void CloseButton_Click(object sender, EventArgs e)
        {
            mDiffViewerContainer.SetDiffViewerVisible(false, true);
        }

        void DstPanel_DirtyStateChanged(bool bIsDirty)
        {
            // The save/discard panel and the edited mark on the right header both follow the right
            // panel's dirty state.
            mSaveChangesPanel.IsVisible = bIsDirty;

            if (bIsDirty)
                EditedTextBlockMarker.AddMark(mDstHeader);
            else
                EditedTextBlockMarker.RemoveMark(mDstHeader);
        }

        void DstTextEditor_TextChanged(object sender, EventArgs e)
        {
            // Stop then Start restarts the 300 ms countdown, so a burst of typing triggers a
            // single recalculation 300 ms after the last change.
            mRecalculateTimer.Stop();
            mRecalculateTimer.Start();
        }

        void RecalculateTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first so each burst of edits leads to exactly one recalculation.
            mRecalculateTimer.Stop();
            CalculateDifferences();
        }

        void SrcTextView_ScrollOffsetChanged(object sender, EventArgs e)
        {
            SyncScroll(mSrcPanel.TextEditor, mDstPanel.TextEditor, true);
        }

        void DstTextView_ScrollOffsetChanged(object sender, EventArgs e)
        {
            SyncScroll(mDstPanel.TextEditor, mSrcPanel.TextEditor, false);
        }

        void SyncScroll(TextEditor source, TextEditor target, bool bFromSrc)
        {
            // mbSyncingScroll breaks the loop in which scrolling the target would fire its own
            // handler and scroll the source back.
            if (mbSyncingScroll || !source.TextArea.TextView.VisualLinesValid)
                return;

            mbSyncingScroll = true;
            // The horizontal offset is copied as-is. The vertical position converts the one-based
            // first visible line to zero-based, maps it to the other side and converts it back.
            target.ScrollToHorizontalOffset(source.HorizontalOffset);
            target.TextArea.SetLineOnTop(MapLine(source.TextArea.TextView.GetFirstVisibleLine() - 1, bFromSrc) + 1);
            mbSyncingScroll = false;
        }

        int MapLine(int line, bool bFromSrc)
        {
            int delta = 0;

            foreach (LineDifference difference in mDifferences)
            {
                int start = bFromSrc ? difference.SrcLine : difference.DstLine;
                int count = bFromSrc ? difference.SrcCount : difference.DstCount;
                int otherStart = bFromSrc ? difference.DstLine : difference.SrcLine;

                // Relies on mDifferences being sorted by line: once a difference starts below the
                // line, no later one can apply.
                if (line < start)
                    break;

                // A line inside a changed block maps to the start of the matching block on the
                // other side.
                if (line < start + count)
                    return otherStart;

                // After passing a block, the shift is the other side's block end minus this side's
                // block end: 10 + 5 - (10 + 2) = 3.
                delta = otherStart + (bFromSrc ? difference.DstCount : difference.SrcCount) - (start + count);
            }

            return line + delta;
        }

        void ShowEntry(TextEditorPanel panel, TextBox header, EntryData entry, string pathForEdition)
        {
            header.Text = entry.SymbolicName;

            // An entry without a file path shows its in-memory Content with no syntax language.
            if (string.IsNullOrEmpty(entry.File))
            {
                panel.ShowContent(entry.Content, Language.Empty, false);
                return;
            }

            panel.ShowFileContent(entry.File, entry.Encoding, pathForEdition);
        }

        void CalculateDifferences()
        {
            List<string> srcLines = LineDifferences.SplitLines(mSrcPanel.TextEditor.Text);
            List<string> dstLines = LineDifferences.SplitLines(mDstPanel.TextEditor.Text);

            // The diff is computed from the full texts, while the drawing calculator works on the
            // split lines of the same texts.
            mDifferences = LineDifferences.Calculate(
                mSrcPanel.TextEditor.Text, mDstPanel.TextEditor.Text, mComparisonMethod);

            DiffDrawingCalculator.Calculate(
                srcLines, dstLines, mDifferences, out mSrcDrawingInfo, out mDstDrawingInfo);

            // Keeps the selected difference if it still exists. Otherwise it resets to the first
            // difference, or to -1 when there are none.
            if (mCurrentDifference >= mDifferences.Count || mCurrentDifference < 0)
                mCurrentDifference = mDifferences.Count > 0 ? 0 : -1;

            UpdateDrawing();
            // Runs after every recalculation, including those caused by edits and option changes.
            mRunAfterSetDifferencesInfo?.Run();
        }

        void UpdateDrawing()
        {
            // Nothing is drawn before the first CalculateDifferences has produced drawing info.
            if (mSrcDrawingInfo == null)
                return;

            // The merged annotations are applied to the right side's drawing info on every redraw,
            // so both recalculations and annotation changes keep them.
            GraphicMergedAnnotateManager.UpdateColorTextRegions(mDstDrawingInfo, mMergedAnnotations);

            mSrcRenderer.SetDrawingInfo(mSrcDrawingInfo, mCurrentDifference);
            mDstRenderer.SetDrawingInfo(mDstDrawingInfo, mCurrentDifference);
            mSplitter.SetDrawingInfo(mSrcDrawingInfo, mDstDrawingInfo);

            // Invalidating the background layer makes each text view call its renderer's Draw
            // again with the new info.
            mSrcPanel.TextEditor.TextArea.TextView.InvalidateLayer(AvaloniaEdit.Rendering.KnownLayer.Background);
            mDstPanel.TextEditor.TextArea.TextView.InvalidateLayer(AvaloniaEdit.Rendering.KnownLayer.Background);

            UpdateNavigation();
        }

        void UpdateNavigation()
        {
            mDifferencesLabel.Text = mDifferences.Count == 0 ?
                PlasticLocalization.GetString(PlasticLocalization.Name.FileChangesNoDifferences) :
                string.Format("{0} / {1}", mCurrentDifference + 1, mDifferences.Count);

            // Previous is disabled at the first difference and Next at the last. With no
            // differences (index -1, count 0) both are disabled.
            mPreviousButton.IsEnabled = mCurrentDifference > 0;
            mNextButton.IsEnabled = mCurrentDifference < mDifferences.Count - 1;
        }

        void LoadTextEditorOptions()
        {
            // Applies the stored configuration once through the same listener methods used for
            // live changes. Font and column guides are not set here.
            PlasticGuiConfig.GuiConfiguration config = PlasticGuiConfig.Get().Configuration;
            CodeEditorSettingsUpdater.IChangeListener listener = this;

            listener.OnViewWhitespacesChanged(config.EditorOptionsShowWhiteSpaces);
            listener.OnViewEOLChanged(config.EditorOptionsShowEOL);
            listener.OnConvertTabsToWhitespacesChanged(config.EditorOptionsConvertTabsToSpaces);
            listener.OnTabSizeChanged(config.EditorOptionsTabSize);
        }

        TextEditor[] GetEditors()
        {
            return new TextEditor[] { mSrcPanel.TextEditor, mDstPanel.TextEditor };
        }

        /// <summary>
        /// Order matters: the renderers and splitter need the editors, the splitter must exist
        /// before BuildSidesGrid uses it, and mOptionsButton must exist before BuildToolbar adds
        /// it.
        /// </summary>
        void BuildComponents(Window parentWindow, ICodeReviewIconsBarListener codeReviewIconsBarListener)
        {
            mMessagePanel = new MessagePanel();

            mSrcPanel = new TextEditorPanel(parentWindow, this);
            mDstPanel = new TextEditorPanel(parentWindow, this);

            mSrcRenderer = new DiffBackgroundRenderer();
            mDstRenderer = new DiffBackgroundRenderer();
            mSrcPanel.TextEditor.TextArea.TextView.BackgroundRenderers.Add(mSrcRenderer);
            mDstPanel.TextEditor.TextArea.TextView.BackgroundRenderers.Add(mDstRenderer);

            mSplitter = new DiffSplitter(mSrcPanel.TextEditor, mDstPanel.TextEditor);

            if (codeReviewIconsBarListener != null)
            {
                mCodeReviewIconsBar = new CodeReviewIconsBar(codeReviewIconsBarListener, mDstPanel.TextEditor);
                mDstPanel.TextEditorScroll.SetCodeReviewIconsBar(mCodeReviewIconsBar);
            }

            mDstPanel.DirtyStateChanged += DstPanel_DirtyStateChanged;
            mDstPanel.TextEditor.TextChanged += DstTextEditor_TextChanged;
            mSrcPanel.TextEditor.TextArea.TextView.ScrollOffsetChanged += SrcTextView_ScrollOffsetChanged;
            mDstPanel.TextEditor.TextArea.TextView.ScrollOffsetChanged += DstTextView_ScrollOffsetChanged;

            mOptionsButton = new OptionsContextMenuButton(parentWindow, this, this, this, this);

            Control toolbar = BuildToolbar();
            Grid headers = BuildSidesGrid(mSrcHeader = BuildHeader(), mDstHeader = BuildHeader());
            // The editors grid is wrapped in its own panel so that a big-file message panel can be
            // added beside it, and Children[0] can be hidden while that message is shown.
            mEditorsArea = new Panel { Children = { BuildSidesGrid(mSrcPanel, mDstPanel) } };
            DockPanel sides = new DockPanel();
            sides.AddChildren(new Control[] { headers }, null, mEditorsArea);

            this.AddChildren(
                new Control[] { mMessagePanel, toolbar },
                null,
                BuildOutlineGrid(sides),
                null,
                null);
        }

        Control BuildToolbar()
        {
            mPreviousButton = ControlBuilder.Buttons.CreateButton("\u25B2");
            mNextButton = ControlBuilder.Buttons.CreateButton("\u25BC");
            mDifferencesLabel = ControlBuilder.TextBlocks.CreateTextBlock();
            mSaveChangesPanel = new SaveChangesPanel(this);

            mEventExceptionsCatcher.SetClickEvent(mPreviousButton, PreviousButton_Click);
            mEventExceptionsCatcher.SetClickEvent(mNextButton, NextButton_Click);

            StackPanel navigation = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 5 };
            navigation.Children.Add(mPreviousButton);
            navigation.Children.Add(mNextButton);
            navigation.Children.Add(mDifferencesLabel);

            StackPanel actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 5 };
            actions.Children.Add(mSaveChangesPanel);
            actions.Children.Add(mOptionsButton.GetComponent());

            // A close button exists only when there is a container to hide the viewer; Dispose
            // checks mCloseButton for null for the same reason.
            if (mDiffViewerContainer != null)
            {
                mCloseButton = ControlBuilder.Buttons.CreateSmallFlatButton(
                    AppUiFramework.PlasticImages.GetImage(AppUiFramework.PlasticImages.Name.Close),
                    PlasticLocalization.GetString(PlasticLocalization.Name.Close));
                mEventExceptionsCatcher.SetClickEvent(mCloseButton, CloseButton_Click);
                actions.Children.Add(mCloseButton);
            }

            DockPanel result = new DockPanel { Margin = new Thickness(5) };
            result.AddChildren(null, navigation, null, actions, null);
            return result;
        }

        Grid BuildSidesGrid(Control left, Control right)
        {
            Grid result = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,*") };

            // The real splitter sits between the editors. The header row gets an empty Border of
            // the same width so each header lines up above its editor.
            Control middle = left is TextEditorPanel ? mSplitter : new Border { Width = mSplitter.Width };

            Grid.SetColumn(left, 0);
            Grid.SetColumn(middle, 1);
            Grid.SetColumn(right, 2);

            result.Children.Add(left);
            result.Children.Add(middle);
            result.Children.Add(right);
            return result;
        }

        static TextBox BuildHeader()
        {
            TextBox result = ControlBuilder.TextBoxes.CreateSelectableLabel();
            result.Margin = new Thickness(5, 0);
            return result;
        }

        MessagePanel mMessagePanel;
        TextEditorPanel mSrcPanel;
        TextEditorPanel mDstPanel;
        TextBox mSrcHeader;
        TextBox mDstHeader;
        DiffBackgroundRenderer mSrcRenderer;
        DiffBackgroundRenderer mDstRenderer;
        DiffSplitter mSplitter;
        CodeReviewIconsBar mCodeReviewIconsBar;
        OptionsContextMenuButton mOptionsButton;
        SaveChangesPanel mSaveChangesPanel;
        Button mPreviousButton;
        Button mNextButton;
        Button mCloseButton;
        TextBlock mDifferencesLabel;

        DiffViewerData mData;
        ComparisonMethodTypes mComparisonMethod;
        /// <summary>
        /// Starts empty so MapLine and navigation work before the first calculation.
        /// </summary>
        List<LineDifference> mDifferences = new List<LineDifference>();
        TextBoxDrawingInfo mSrcDrawingInfo;
        TextBoxDrawingInfo mDstDrawingInfo;
        List<DiffAnnotation> mMergedAnnotations;
        IAfterSaveChangesListener mAfterSaveChangesListener;
        /// <summary>
        /// Index into mDifferences of the selected difference, or -1 when none is selected.
        /// </summary>
        int mCurrentDifference = -1;
        /// <summary>
        /// True while this control scrolls the editors itself, so the scroll handlers skip
        /// mirroring.
        /// </summary>
        bool mbSyncingScroll;

        readonly WorkspaceInfo mWkInfo;
        readonly ISelectedDiffViewEntryProvider mSelection;
        readonly IComparisonMethodListener mComparisonMethodSaver;
        readonly IDiffViewerContainer mDiffViewerContainer;
        readonly AnnotateCommand mAnnotateCommand;
        readonly DispatcherTimer mRecalculateTimer;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        const int CONTEXT_LINES = 3;
        const int RECALCULATE_DELAY_MS = 300;
    }
}
