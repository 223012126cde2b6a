/*
 * Hosts the merge result in an AvaloniaEdit editor, with diff-icon, line-number and
 * current-declaration margins and a header for the synced declaration. GetPanel builds these
 * controls once, and most other members use fields it assigns, so it has to run before them.
 * Callers push in text, drawing regions and the current conflict. User edits come back through
 * TextBox_DocumentChanged, which shifts the result regions, redraws and hands a save to a delayed
 * runner. Left clicks report the caret line to the conflict updater, and editor preference changes
 * arrive through the IChangeListener callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;
using AppUiFramework.Theme;
using AppUiFramework.Threading;

using AvaloniaEdit;
using AvaloniaEdit.Document;
using AvaloniaEdit.TextMate;

using DiffAvalonia;
using DiffAvalonia.Semantic.IconPrinters;
using DiffAvalonia.SyntaxHighlight;

using Codice.CM.Client.Differences.Graphic;
using Codice.CM.SemanticMerge;
using Codice.CM.SemanticMerge.Gui.Controller;
using Codice.CM.SemanticMerge.Gui.Model;
using Codice.CM.SemanticMerge.Gui.Model.Sync;
using Codice.Tree;

using PlasticAvalonia.Preferences.CodeEditor;

using SemanticMergeAvalonia.CurrentDeclaration;
using SemanticMergeAvalonia.Merge.DiffIcons;
using SemanticMergeAvalonia.ToolBar;

using XDiffGui.Drawing;
using XDiffGui.Options;
using XDiffGui.Semantic;

namespace SemanticMergeAvalonia.Merge
{
    internal class ResultView : CodeEditorSettingsUpdater.IChangeListener
    {
        internal TextEditor ResultTextBox
        {
            get { return mTextBox; }
        }

        public ResultView(
            Window parentWindow,
            ICurrentConflictUpdater currentConflictUpdater,
            IConflictResolver conflictResolver,
            ISyncDeclarationListener syncDeclarationListener,
            IHeaderPrinter headerPrinter,
            IIconPrinter iconPrinter,
            IExplanationUpdater explanationUpdater,
            IMoveExplanationCalculator moveExplanationCalculator,
            IManualEditionSaver manualEditionSaver,
            SemanticToolInfo toolInfo,
            IDifferencesExecutor diffExecutor,
            IFileNavigator fileNavigator)
        {
            mParentWindow = parentWindow;
            mCurrentConflictUpdater = currentConflictUpdater;
            mConflictResolver = conflictResolver;
            mSyncDeclarationListener = syncDeclarationListener;
            mHeaderPrinter = headerPrinter;
            mExplanationUpdater = explanationUpdater;
            mMoveExplanationCalculator = moveExplanationCalculator;
            mManualEditionSaver = manualEditionSaver;
            mToolInfo = toolInfo;
            mDiffExecutor = diffExecutor;
            mFileNavigator = fileNavigator;
            mSyncedDeclarationInfoBuilder = new SyncedDeclarationInfoBuilder(headerPrinter, iconPrinter);

            // Registers for editor preference changes at construction. Dispose removes the
            // registration.
            CodeEditorSettingsUpdater.AddChangeListener(this);
        }

        internal void OnAppThemeChanged(AppTheme.Name theme)
        {
            // mTextMateInstallation is only assigned when GetPanel builds the editor.
            mTextMateInstallation.OnAppThemeChanged(theme);
        }

        internal Panel GetPanel(
            RowDefinition contributorsRow,
            RowDefinition contributorsHeaderRow,
            RowDefinition resultRow,
            GridSplitter resultSplitter)
        {
            // The panel is built once and cached. Later calls return the same instance whatever
            // rows and splitter they pass.
            if (mResultView != null)
            {
                return mResultView;
            }

            mResultView = BuildComponents();
            return mResultView;
        }

        void CodeEditorSettingsUpdater.IChangeListener.OnFontFamilyChanged(string font)
        {
            FontFamily fontFamily = ThemeFontFamilies.GetFromName(font, ThemeFontFamilies.Name.CodeFont);
            SetFont(fontFamily);
        }

        void CodeEditorSettingsUpdater.IChangeListener.OnTabSizeChanged(int tabSize)
        {
            SetTabSpaces(tabSize);
        }

        void CodeEditorSettingsUpdater.IChangeListener.OnColumnGuidesChanged(IEnumerable<int> columnGuides)
        {
            SetColumnGuides(columnGuides);
        }

        void CodeEditorSettingsUpdater.IChangeListener.OnConvertTabsToWhitespacesChanged(
            bool value)
        {
            SetAutoConvertTabsToSpaces(value);
        }

        void CodeEditorSettingsUpdater.IChangeListener.OnViewWhitespacesChanged(
            bool value)
        {
            SetWhitespacesVisible(value);
        }

        void CodeEditorSettingsUpdater.IChangeListener.OnViewEOLChanged(
            bool value)
        {
            SetEOLVisible(value);
        }

        internal void SetText(string text)
        {
            // The flag is held for the whole swap so that TextBox_DocumentChanged ignores these
            // changes and neither shifts regions nor schedules a save. The finally block clears it
            // even if loading throws.
            mbIsUpdatingTextBox = true;

            try
            {
                // Saves the top visible line before the document is replaced, so SetLineOnTop
                // below keeps the view at the same scroll position.
                int recoverFirstVisibleLine = mTextBox.TextArea.TextView.GetFirstVisibleLine();

                if (!string.IsNullOrEmpty(mTextBox.Text))
                    mTextBox.Document = new TextDocument(string.Empty);

                mTextBox.Document = new TextDocument(text);
                // Each call creates a new TextDocument, so the change handler has to be attached
                // to the new document here.
                mEventExceptionsCatcher.SetDocumentChangedEvent(
                    mTextBox.Document,
                    TextBox_DocumentChanged);

                mTextBox.TextArea.SetLineOnTop(recoverFirstVisibleLine, 0);
            }
            finally
            {
                mbIsUpdatingTextBox = false;
            }
        }

        internal void SetEditable()
        {
            // The editor is built read-only. This is the only member here that makes it editable.
            mTextBox.IsReadOnly = false;
        }

        internal string GetContent()
        {
            // The null-conditional gives null when GetPanel never built the editor.
            return mTextBox?.Text;
        }

        internal void SetSyntaxLanguage(XDiffGui.Options.Language language)
        {
            mTextMateInstallation.SetLanguage(language);
        }

        internal void SetCurrentDeclaration(DeclarationRange declarationRange)
        {
            mCurrentDeclarationMargin.SetCurrentDeclaration(declarationRange);
        }

        internal void SetDrawingInfo(DrawingInfo drawingInfo)
        {
            // Kept because later edits update these region lists in place through AddLines and
            // AddChars.
            mDrawingInfo = drawingInfo;

            UpdateTextBoxDrawingInfo();
            // The icons come from the result side of the merge icons.
            SetResultDiffIcons(drawingInfo.MergeIcons.Result);
        }

        internal void SetResultDiffIcons(List<DiffIcon> diffIcons)
        {
            CreateDiffIconsButtonsForResultTextBox(
                mParentWindow,
                mDiffIconsBar,
                diffIcons,
                mConflictResolver,
                mMoveExplanationCalculator,
                mHeaderPrinter,
                mToolInfo,
                mDiffExecutor,
                mFileNavigator);
        }

        internal void UpdateInfoForSyncedDeclaration(
            List<Conflict> conflicts,
            List<Difference> srcDiffs,
            List<Difference> dstDiffs)
        {
            // This only feeds the builder. The header changes on the next
            // SetCurrentDeclaration(Declaration) call, which builds its info from this data.
            mSyncedDeclarationInfoBuilder.UpdateConflicts(conflicts);
            mSyncedDeclarationInfoBuilder.UpdateDifferences(srcDiffs, dstDiffs);
        }

        internal void SetCurrentDeclaration(Declaration currentDeclaration)
        {
            mSyncedDeclarationPanel.SetCurrentDeclaration(
                mSyncedDeclarationInfoBuilder.BuildFor(currentDeclaration));
        }

        internal void SetCurrentConflict(
            DeclarationRange resultRange,
            bool hasUnsolvedConflicts)
        {
            // Relies on UpdateTextBoxDrawingInfo having stored a TextBoxDrawingInfo in Tag, so
            // SetDrawingInfo must have run first. Otherwise the cast or the next line fails.
            TextBoxDrawingInfo tbInfo = ((TextBoxDrawingInfo)mTextBox.Tag);
            tbInfo.CurrentLines = CurrentLines.From(resultRange);

            InvalidateViews();
        }

        internal void ActivateSearch()
        {
        }

        internal void SetEOLVisible(bool value)
        {
            mTextBox.Options.ShowEndOfLine = value;
        }

        internal void SetAutoConvertTabsToSpaces(bool value)
        {
            mTextBox.Options.ConvertTabsToSpaces = value;
        }

        internal void SetWhitespacesVisible(bool value)
        {
            mTextBox.Options.ShowSpaces = value;
            mTextBox.Options.ShowTabs = value;
        }

        internal void SetTabSpaces(int value)
        {
            // Non-positive sizes are ignored, so 0 or -4 leaves the current indentation size
            // unchanged.
            if (value <= 0)
                return;

#pragma warning disable CA1416
            // CA1416 is the platform-compatibility analyzer warning, and it is suppressed for this
            // assignment only.
            mTextBox.Options.IndentationSize = value;
#pragma warning restore CA1416
        }

        internal void SetColumnGuides(IEnumerable<int> columnGuides)
        {
            // Rulers show only for a non-null, non-empty list. A null list hides them and is still
            // stored as the ruler positions.
            bool showColumnRuler = columnGuides != null && columnGuides.Count() > 0;
            mTextBox.Options.ShowColumnRulers = showColumnRuler;

            mTextBox.Options.ColumnRulerPositions = columnGuides;
        }

        internal void SetFont(FontFamily fontFamily)
        {
            mTextBox.FontFamily = fontFamily;
        }

        internal void Dispose()
        {
            // There is nothing to tear down if GetPanel never built the controls, because every
            // field used below is assigned during that build.
            if (mResultView == null)
                return;

            CodeEditorSettingsUpdater.RemoveChangeListener(this);

            mLineNumbers.Dispose();
            mTextMateInstallation.Dispose();

            // Detaches the handlers that BuildComponents, BuildTextBox and SetText attached
            // through the same catcher.
            mEventExceptionsCatcher.UnsetScrollOffsetChangedEvent(
                mTextBox.TextArea.TextView, TextView_ScrollOffsetChanged);
            mEventExceptionsCatcher.UnsetDocumentChangedEvent(
                mTextBox.Document, TextBox_DocumentChanged);
            mEventExceptionsCatcher.UnsetPointerPressedEvent(
                mTextBox.TextArea.TextView, TextEditorTextView_PointerPressed);
            mEventExceptionsCatcher.UnsetPointerEnteredEvent(
                mTextBox, TextBox_PointerEntered);
            mEventExceptionsCatcher.UnsetPointerExitedEvent(
                mTextBox, TextBox_PointerExited);
            mEventExceptionsCatcher.RemoveHandler(
                mTextBox.TextArea, Control.ContextRequestedEvent, TextEditor_ContextRequested);

            mContextMenu.Dispose();
        }

        static void CreateDiffIconsButtonsForResultTextBox(
            Window parentWindow,
            DiffIconsBar diffIconsBar,
            List<global::XDiffGui.Semantic.DiffIcon> icons,
            IConflictResolver conflictResolver,
            IMoveExplanationCalculator moveExplanationCalculator,
            IHeaderPrinter headerPrinter,
            SemanticToolInfo toolInfo,
            IDifferencesExecutor diffExecutor,
            IFileNavigator fileNavigator)
        {
            // Builds one button data entry per icon, in the icons' order, and then hands the whole
            // list to the bar at once.
            List<DiffIconButtonData> buttons = new List<DiffIconButtonData>();
            foreach (global::XDiffGui.Semantic.DiffIcon icon in icons)
            {
                buttons.Add(DiffIconButtonDataCalculator.GetDiffIconButtonData(
                    parentWindow,
                    icon, null, null, fileNavigator, null, 
                    conflictResolver,
                    moveExplanationCalculator,
                    headerPrinter,
                    toolInfo,
                    diffExecutor));
            }

            diffIconsBar.SetIconButtons(buttons);
        }

        void InvalidateViews()
        {
            // Redraws every layer that paints from the drawing info, so the margins and the icons
            // bar stay in step with the text view.
            mTextBox.TextArea.TextView.InvalidateVisual();
            mLineNumbers.InvalidateVisual();
            mDiffIconsBar.InvalidateVisual();
            mCurrentDeclarationMargin.InvalidateVisual();
        }

        void TextBox_DocumentChanged(
            object sender,
            AvaloniaEdit.Document.DocumentChangeEventArgs e)
        {
            // Changes made by SetText are loads rather than user edits, so they neither move
            // regions nor schedule a save.
            if (mbIsUpdatingTextBox)
                return;

            if (e.InsertionLength == 0
                && e.RemovalLength == 0)
                return;

            if (e.InsertionLength > 0)
            {
                // Line count minus one is the number of line breaks inserted. For example,
                // inserting "a\nb" gives 2 - 1 = 1 and goes to AddLines, while inserting "ab"
                // gives 0 and shifts columns by 2 through AddChars.
                int insertedNumLines = LineCount.GetLineCount(e.InsertedText.Text) - 1;

                if (insertedNumLines > 0)
                {
                    AddLines(e.Offset, insertedNumLines);
                }
                else
                {
                    AddChars(e.Offset, e.InsertionLength);
                }
            }

            // A replacement reports both lengths, so the insertion is applied first and then the
            // removal at the same offset. Removals pass negative counts, so deleting one line
            // break calls AddLines(offset, -1).
            if (e.RemovalLength > 0)
            {
                int removedNumLines = LineCount.GetLineCount(e.RemovedText.Text) - 1;

                if (removedNumLines > 0)
                {
                    AddLines(e.Offset, -removedNumLines);
                }
                else
                {
                    AddChars(e.Offset, -e.RemovalLength);
                }
            }

            // The save goes through the runner built with DELAYED_TIMER_INTERVAL rather than
            // running on each change.
            mDelayedTextChangedDocumentRunner.Run();
        }

        void AddLines(int offset, int numLines)
        {
            AvaloniaEdit.Document.DocumentLine documentLine
                = mTextBox.Document.GetLineByOffset(offset);

            // Both the merge regions and the inside-line regions move, because whole lines were
            // added or removed.
            ResultRegionsUpdater.AddLines(
                mDrawingInfo.MergeRegions.Result,
                mDrawingInfo.InsideLineRegions.Result,
                documentLine.LineNumber - 1,
                offset - documentLine.Offset,
                numLines);

            UpdateTextBoxDrawingInfo();
        }

        void AddChars(int offset, int numChars)
        {
            AvaloniaEdit.Document.DocumentLine documentLine
                = mTextBox.Document.GetLineByOffset(offset);

            // An edit within one line can only affect the inside-line regions. When none of them
            // changed, the recalculation and redraw are skipped.
            bool hasUpdatedRegions = ResultRegionsUpdater.AddChars(
                mDrawingInfo.InsideLineRegions.Result,
                documentLine.LineNumber - 1,
                offset - documentLine.Offset,
                numChars);

            if (!hasUpdatedRegions)
            {
                return;
            }

            UpdateTextBoxDrawingInfo();
        }

        void UpdateTextBoxDrawingInfo()
        {
            // Rebuilt from the result-side regions on every update. It is stored in the editor's
            // Tag, where SetCurrentConflict reads it, and is also given to the icons bar.
            TextBoxDrawingInfo tbInfo =
                Codice.CM.SemanticMerge.Gui.Model.TextBoxDrawingInfoCalculator.CalculateTextBoxDrawingInfo(
                    mDrawingInfo.MergeRegions.Result,
                    mDrawingInfo.InsideLineRegions.Result,
                    new List<int>());

            mTextBox.Tag = tbInfo;
            mDiffIconsBar.SetDrawingInfo(tbInfo);

            InvalidateViews();
        }

        void DelayedDocumentTextChanged()
        {
            // Saves the whole current text, not only the changed part.
            mManualEditionSaver.SaveResultFileManualEdition(GetContent());
        }

        void TextEditorTextView_PointerPressed(object sender, Avalonia.Input.PointerPressedEventArgs e)
        {
            // Only left-button presses change the current conflict.
            if (!e.GetCurrentPoint(null).Properties.IsLeftButtonPressed)
                return;

            // Posted rather than run inline, so the caret is read after the press has been
            // processed. The priority is one step below Render.
            PlasticDispatcher.Post(
                () =>
                {
                    int currentLine = mTextBox.TextArea.Caret.Line;

                    if (currentLine == -1)
                        return;

                    mCurrentConflictUpdater.SetCurrentConflictFromResult(currentLine - 1);
                },
                DispatcherPriority.Render - 1);
        }

        void TextBox_PointerEntered(object sender, Avalonia.Input.PointerEventArgs e)
        {
            // While the pointer is over the result editor, the explanation shows the result-text
            // entry. Leaving the editor restores the previous explanation.
            mExplanationUpdater.UpdateExplanation(GUIOption.ResultText);
        }

        void TextBox_PointerExited(object sender, Avalonia.Input.PointerEventArgs e)
        {
            mExplanationUpdater.RestoreExplanation();
        }

        void TextEditor_ContextRequested(
            object sender, ContextRequestedEventArgs e)
        {
            Control target = (Control)sender;
            // If no position is available, popupPosition keeps its default of (0, 0).
            e.TryGetPosition(target, out Point popupPosition);
            mContextMenu.Popup(target, popupPosition);
        }

        Panel BuildComponents()
        {
            DockPanel mainContainer = new DockPanel();

            DockPanel headerPanel = BuildHeaderPanel();
            DockPanel.SetDock(headerPanel, Dock.Top);

            // The editor must exist before the syntax installation, margins and icons bar, which
            // all take it. It starts read-only until SetEditable is called.
            mTextBox = BuildTextBox();
            mTextMateInstallation = mTextBox.InstallTextMate();
            mTextBox.IsReadOnly = true;

            mLineNumbers = new DiffAvalonia.LineNumbersView(mTextBox);
            mDiffIconsBar = new DiffIconsBar(mTextBox, DiffIconsBar.Position.Left);

            // Scrolling redraws the icons bar so that its icons follow the visible lines.
            mEventExceptionsCatcher.SetScrollOffsetChangedEvent(
                mTextBox.TextArea.TextView, TextView_ScrollOffsetChanged);

            mCurrentDeclarationMargin = new CurrentDeclarationMargin(mTextBox);

            // TextBox_DocumentChanged calls Run on this runner, which invokes
            // DelayedDocumentTextChanged using DELAYED_TIMER_INTERVAL.
            mDelayedTextChangedDocumentRunner = new AppUiFramework.DelayedActionRunner(
                DELAYED_TIMER_INTERVAL, DelayedDocumentTextChanged);

            mainContainer.Children.Add(headerPanel);
            mainContainer.Children.Add(BuildTextBoxPanel(
                mTextBox, mLineNumbers, mDiffIconsBar, mCurrentDeclarationMargin));

            return mainContainer;
        }

        void TextView_ScrollOffsetChanged(
            object sender, EventArgs e)
        {
            mDiffIconsBar.InvalidateVisual();
        }

        DockPanel BuildHeaderPanel()
        {
            DockPanel headerPanel = new DockPanel();
            // The header keeps at least HEADER_MIN_HEIGHT and clips any content that does not fit.
            headerPanel.MinHeight = HEADER_MIN_HEIGHT;
            headerPanel.ClipToBounds = true;

            mSyncedDeclarationPanel = new SyncedDeclarationPanel();

            headerPanel.AddChildren(
                null,
                mSyncedDeclarationPanel,
                null,
                null,
                null);

            return headerPanel;
        }

        TextEditor BuildTextBox()
        {
            // The elapsed TickCount milliseconds for building the editor are logged at debug
            // level.
            int start = Environment.TickCount;

            TextEditor textbox = DiffTextViewBuilder.CreateTextEditor();
            textbox.TextArea.TextView.Options.ExtendSelectionOnMouseUp = false;
            InitializeTextBoxAppearance(textbox);

            mEventExceptionsCatcher.SetPointerPressedEvent(
                textbox.TextArea.TextView, TextEditorTextView_PointerPressed);
            mEventExceptionsCatcher.SetPointerEnteredEvent(
                textbox, TextBox_PointerEntered);
            mEventExceptionsCatcher.SetPointerExitedEvent(
                textbox, TextBox_PointerExited);

            // The menu is tagged with ResultEditor, so sync requests from it report this pane as
            // their source.
            mContextMenu = new SemanticTextViewContextMenu(
                mParentWindow, textbox, mSyncDeclarationListener, SyncDeclarationFrom.ResultEditor);

            mEventExceptionsCatcher.AddHandler(
                textbox.TextArea, Control.ContextRequestedEvent, TextEditor_ContextRequested);

            mLog.DebugFormat("BuildTextBox_Result time {0} ms", Environment.TickCount - start);
            return textbox;
        }

        Panel BuildTextBoxPanel(
            TextEditor textBox,
            LineNumbersView lineNumbers,
            DiffIconsBar diffIconsBar,
            CurrentDeclarationMargin currentDeclarationMargin)
        {
            DockPanel panel = new DockPanel();
            // A one-pixel top margin separates the editor from the header.
            panel.Margin = new Thickness(0, 1, 0, 0);

            // The side controls are passed in the order icons bar, line numbers, declaration
            // margin, followed by the editor.
            panel.AddChildren(
                null,
                new Control[] { diffIconsBar, lineNumbers, currentDeclarationMargin, },
                textBox,
                null,
                null);

            return panel;
        }

        void InitializeTextBoxAppearance(TextEditor textbox)
        {
            textbox.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            textbox.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        /// <summary>
        /// True only while SetText is swapping documents.
        /// </summary>
        bool mbIsUpdatingTextBox = false;

        /// <summary>
        /// The interval given to the delayed save runner.
        /// </summary>
        const int DELAYED_TIMER_INTERVAL = 2000;
        const double HEADER_MIN_HEIGHT = 38;

        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();

        AppUiFramework.DelayedActionRunner mDelayedTextChangedDocumentRunner;

        Window mParentWindow;
        DrawingInfo mDrawingInfo;
        SyncedDeclarationInfoBuilder mSyncedDeclarationInfoBuilder;
        SyncedDeclarationPanel mSyncedDeclarationPanel;

        TextEditor mTextBox;
        LineNumbersView mLineNumbers;
        AvaloniaEdit.TextMate.TextMate.Installation mTextMateInstallation;
        DiffIconsBar mDiffIconsBar;
        CurrentDeclarationMargin mCurrentDeclarationMargin;
        SemanticTextViewContextMenu mContextMenu;
        /// <summary>
        /// Non-null once GetPanel has built the controls. Dispose uses it to tell whether anything
        /// was built.
        /// </summary>
        Panel mResultView;

        ICurrentConflictUpdater mCurrentConflictUpdater;
        IConflictResolver mConflictResolver;
        ISyncDeclarationListener mSyncDeclarationListener;
        IMoveExplanationCalculator mMoveExplanationCalculator;
        global::XDiffGui.Semantic.IHeaderPrinter mHeaderPrinter;
        IExplanationUpdater mExplanationUpdater;
        IManualEditionSaver mManualEditionSaver;
        SemanticToolInfo mToolInfo;
        IDifferencesExecutor mDiffExecutor;
        IFileNavigator mFileNavigator;

        static readonly log4net.ILog mLog = log4net.LogManager.GetLogger(
            "ResultView");
    }
}
