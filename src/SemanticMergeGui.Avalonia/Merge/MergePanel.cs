using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;

using AvaloniaEdit;
using AvaloniaEdit.TextMate;

using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Codice.CM.SemanticMerge;
using Codice.CM.SemanticMerge.Gui;
using Codice.CM.SemanticMerge.Gui.Controller;
using Codice.CM.SemanticMerge.Gui.Model;
using Codice.CM.SemanticMerge.Gui.Model.Sync;

using DiffAvalonia;
using DiffAvalonia.Semantic.IconPrinters;
using DiffAvalonia.SyntaxHighlight;

using SemanticMergeAvalonia.Merge.DiffIcons;
using SemanticMergeAvalonia.Scroll;

using XDiffGui.Drawing;
using XDiffGui.Options;
using XDiffGui.Semantic;

namespace SemanticMergeAvalonia.Merge
{
    internal class MergePanel :
        IDeclarationSynchronizer,
        IMoveExplanationCalculator,
        ITextPositionAnimationListener
    {
        internal ContributorsHeaderPanel ContributorsHeaderPanel { get { return mContributorsHeaderPanel; } }
        internal TextEditor SrcTextBox { get { return mSrc; } }
        internal TextEditor BaseTextBox { get { return mBase; } }
        internal TextEditor DstTextBox { get { return mDst; } }
        internal TextEditor ResultTextBox { get { return mResult; } }

        internal MergePanel(
            Window parentWindow,
            ICurrentConflictUpdater currentConflictUpdater,
            IConflictResolver conflictResolver,
            IHeaderPrinter headerPrinter,
            IIconPrinter iconPrinter,
            IExplanationUpdater explanationUpdater,
            MergeController controller,
            SemanticToolInfo toolInfo,
            IDifferencesExecutor diffExecutor,
            IFileNavigator fileNavigator)
        {
            mParentWindow = parentWindow;
            mCurrentConflictUpdater = currentConflictUpdater;
            mHeaderPrinter = headerPrinter;
            mExplanationUpdater = explanationUpdater;
            mController = controller;
            mToolInfo = toolInfo;
            mDiffExecutor = diffExecutor;
            mFileNavigator = fileNavigator;
            mAnimation = new TextPositionAnimation(this);

            BuildComponents();
        }

        internal Panel GetPanel()
        {
            return mPanel;
        }

        internal void SetFileTrees(
            List<SemanticMergeSource.FileTrees> trees, SemanticMergeSource.FileTrees currentTrees)
        {
            mFileTrees = currentTrees;
        }

        internal void SetSrcTextBoxText(string text)
        {
            mSrc.Text = text;
        }

        internal void SetBaseTextBoxText(string text)
        {
            mBase.Text = text;
        }

        internal void SetDstTextBoxText(string text)
        {
            mDst.Text = text;
        }

        internal void SetResultTextBoxText(string text)
        {
            if (mResult.Text != text)
                mResult.Text = text;
        }

        internal void SetResultTextBoxEditable()
        {
            mResult.IsReadOnly = false;
        }

        internal string GetResultContent()
        {
            return mResult.Text;
        }

        internal void SetDrawingInfo(DrawingInfo drawingInfo)
        {
            mSrc.Tag = drawingInfo.Src;
            mBase.Tag = drawingInfo.Base;
            mDst.Tag = drawingInfo.Dst;
            mResult.Tag = drawingInfo.Result;

            mSrcIconsBar.SetDrawingInfo(drawingInfo.Src);
            mDstIconsBar.SetDrawingInfo(drawingInfo.Dst);
            mSrcIconsBar.SetIconButtons(GetIconButtons(mController.GetSrcDiffInfo(), mFileTrees.Src));
            mDstIconsBar.SetIconButtons(GetIconButtons(mController.GetDstDiffInfo(), mFileTrees.Dst));

            InvalidateEditors();
        }

        internal void UpdateInfoForSyncedDeclaration(
            List<Conflict> conflicts, List<Difference> srcDiffs, List<Difference> dstDiffs)
        {
            mResultSummary.Text = string.Join("    ",
                SemanticLocalization.GetString(SemanticLocalization.Name.ResolveConflictsUnresolved,
                    conflicts.Count(c => !c.IsResolved())),
                SemanticLocalization.GetString(SemanticLocalization.Name.FileChanges, srcDiffs.Count),
                SemanticLocalization.GetString(SemanticLocalization.Name.MergeOtherFileChanges, dstDiffs.Count));
        }

        internal void SetCurrentConflict(
            CurrentConflictContributorDeclarationRanges contributorRanges,
            DeclarationRange resultRange,
            bool hasUnsolvedConflicts)
        {
            SetCurrentLines(mSrc, contributorRanges.Source);
            SetCurrentLines(mBase, contributorRanges.BaseFromSource ?? contributorRanges.BaseFromDestination);
            SetCurrentLines(mDst, contributorRanges.Destination);
            SetCurrentLines(mResult, resultRange);

            InvalidateEditors();
        }

        internal void SyncDeclaration(SyncDeclarationFrom from, int line)
        {
            TextEditor editor = from == SyncDeclarationFrom.Src ? mSrc :
                from == SyncDeclarationFrom.Dst ? mDst : mBase;

            mAnimation.GoToLine(editor, line);
        }

        internal void SetSyntaxLanguage(Language language)
        {
            foreach (TextMate.Installation installation in mTextMateInstallations)
                installation.SetLanguage(language);
        }

        internal void SetTextEditorOptions(
            bool showWhiteSpaces,
            bool convertTabsToSpaces,
            bool showEol,
            int tabSize,
            IEnumerable<int> columnGuides)
        {
            foreach (TextEditor editor in mEditors)
            {
                editor.Options.ShowSpaces = showWhiteSpaces;
                editor.Options.ShowTabs = showWhiteSpaces;
                editor.Options.ConvertTabsToSpaces = convertTabsToSpaces;
                editor.Options.ShowEndOfLine = showEol;
                editor.Options.IndentationSize = tabSize > 0 ? tabSize : editor.Options.IndentationSize;
                editor.Options.ShowColumnRulers = columnGuides != null && columnGuides.Any();
                editor.Options.ColumnRulerPositions = columnGuides;
            }
        }

        internal void SetFontFamily(FontFamily fontFamily)
        {
            foreach (TextEditor editor in mEditors)
                editor.FontFamily = fontFamily;
        }

        internal void OnAppThemeChanged(AppTheme.Name theme)
        {
            foreach (TextMate.Installation installation in mTextMateInstallations)
                installation.OnAppThemeChanged(theme);
        }

        internal void Dispose()
        {
            foreach (TextMate.Installation installation in mTextMateInstallations)
                installation.Dispose();

            foreach (TextEditor editor in mEditors)
            {
                mEventExceptionsCatcher.UnsetPointerReleasedEvent(editor.TextArea.TextView, TextView_PointerReleased);
                mEventExceptionsCatcher.UnsetPointerEnteredEvent(editor, Editor_PointerEntered);
                mEventExceptionsCatcher.UnsetPointerExitedEvent(editor, Editor_PointerExited);
            }
        }

        void IDeclarationSynchronizer.GoToLine(
            ContributorDeclarationRanges contributorRanges, ResultDeclarationRange resultRange)
        {
            GoToRange(mSrc, contributorRanges.Source);
            GoToRange(mBase, contributorRanges.Base);
            GoToRange(mDst, contributorRanges.Destination);
            GoToRange(mResult, resultRange?.Range);
        }

        MoveMoveExplanation IMoveExplanationCalculator.GetMoveMoveExplanation(MovedMovedConflict conflict)
        {
            return new MoveMoveExplanation(conflict);
        }

        void ITextPositionAnimationListener.OnAnimationUpdated()
        {
            mSrcIconsBar.InvalidateVisual();
            mDstIconsBar.InvalidateVisual();
        }

        void ITextPositionAnimationListener.OnAnimationFinished()
        {
            InvalidateEditors();
        }

        void GoToRange(TextEditor editor, DeclarationRange range)
        {
            if (range == null)
                return;

            mAnimation.GoToLine(editor, range.StartLine + 1);
        }

        List<DiffIconButtonData> GetIconButtons(SemanticDiffInfo diffInfo, Codice.Tree.TreeNode tree)
        {
            XDiffGui.Semantic.DiffIcons icons = DiffIconsCalculator.CalculateDiffIcons(
                diffInfo.DiffResult, tree.Declaration.FileIdentifier);

            return DiffIconButtonDataCalculator.GetDiffIconButtonsForContentControl(
                mParentWindow, icons.Right, null, mFileNavigator, null, mHeaderPrinter, mToolInfo, mDiffExecutor);
        }

        static void SetCurrentLines(TextEditor editor, DeclarationRange range)
        {
            TextBoxDrawingInfo drawingInfo = editor.Tag as TextBoxDrawingInfo;

            if (drawingInfo == null)
                return;

            drawingInfo.CurrentLines = range == null ? null : CurrentLines.From(
                new Codice.CM.Client.Differences.Graphic.ColorTextRegion(range.StartLine, range.EndLine + 1, default));
        }

        void InvalidateEditors()
        {
            foreach (TextEditor editor in mEditors)
                editor.TextArea.TextView.InvalidateVisual();

            mSrcIconsBar.InvalidateVisual();
            mDstIconsBar.InvalidateVisual();
        }

        void TextView_PointerReleased(object sender, PointerReleasedEventArgs e)
        {
            TextEditor editor = mEditors.First(ed => ed.TextArea.TextView == sender);
            int line = editor.TextArea.Caret.Line - 1;

            if (editor == mResult)
            {
                mCurrentConflictUpdater.SetCurrentConflictFromResult(line);
                return;
            }

            mCurrentConflictUpdater.SetCurrentConflictFromContributors(
                editor == mSrc ? Contributor.Src : editor == mDst ? Contributor.Dst : Contributor.Base, line);
        }

        void Editor_PointerEntered(object sender, PointerEventArgs e)
        {
            GUIOption option = sender == mSrc ? GUIOption.SrcConflict :
                sender == mBase ? GUIOption.BaseConflict :
                sender == mDst ? GUIOption.DstConflict : GUIOption.ResultText;

            mExplanationUpdater.UpdateExplanation(option);
        }

        void Editor_PointerExited(object sender, PointerEventArgs e)
        {
            mExplanationUpdater.RestoreExplanation();
        }

        void BuildComponents()
        {
            mSrc = BuildEditor();
            mBase = BuildEditor();
            mDst = BuildEditor();
            mResult = BuildEditor();

            mSrcIconsBar = new DiffIconsBar(mSrc, DiffIconsBar.Position.Right);
            mDstIconsBar = new DiffIconsBar(mDst, DiffIconsBar.Position.Left);

            Grid contributors = new Grid();
            contributors.ColumnDefinitions = new ColumnDefinitions("*,Auto,*,Auto,*");
            AddToColumn(contributors, BuildPane(mSrc, null, mSrcIconsBar), 0);
            AddToColumn(contributors, ControlBuilder.Splitters.CreateVerticalSplitter(), 1);
            AddToColumn(contributors, BuildPane(mBase, null, null), 2);
            AddToColumn(contributors, ControlBuilder.Splitters.CreateVerticalSplitter(), 3);
            AddToColumn(contributors, BuildPane(mDst, mDstIconsBar, null), 4);

            mResultSummary = ControlBuilder.TextBlocks.CreateTextBlock();
            mResultSummary.Margin = ControlBuilder.Margin.DefaultAll;

            DockPanel result = new DockPanel();
            result.AddChildren(mResultSummary, null, mResult, null, null);

            mPanel = new Grid();
            mPanel.RowDefinitions = new RowDefinitions("Auto,*,Auto,*");
            AddToRow(mPanel, mContributorsHeaderPanel.GetPanel(mToolInfo), 0);
            AddToRow(mPanel, contributors, 1);
            AddToRow(mPanel, ControlBuilder.Splitters.CreateHorizontalSplitter(), 2);
            AddToRow(mPanel, result, 3);
        }

        TextEditor BuildEditor()
        {
            TextEditor result = DiffTextViewBuilder.CreateTextEditor();
            result.ShowLineNumbers = true;
            result.VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto;
            result.HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto;

            mEventExceptionsCatcher.SetPointerReleasedEvent(result.TextArea.TextView, TextView_PointerReleased);
            mEventExceptionsCatcher.SetPointerEnteredEvent(result, Editor_PointerEntered);
            mEventExceptionsCatcher.SetPointerExitedEvent(result, Editor_PointerExited);

            mEditors.Add(result);
            mTextMateInstallations.Add(result.InstallTextMate());
            return result;
        }

        static Control BuildPane(TextEditor editor, DiffIconsBar leftBar, DiffIconsBar rightBar)
        {
            DockPanel result = new DockPanel();
            result.AddChildren(
                null,
                leftBar != null ? new Control[] { leftBar } : null,
                editor,
                rightBar != null ? new Control[] { rightBar } : null,
                null);
            return result;
        }

        static void AddToColumn(Grid grid, Control control, int column)
        {
            Grid.SetColumn(control, column);
            grid.Children.Add(control);
        }

        static void AddToRow(Grid grid, Control control, int row)
        {
            Grid.SetRow(control, row);
            grid.Children.Add(control);
        }

        Grid mPanel;
        TextEditor mSrc;
        TextEditor mBase;
        TextEditor mDst;
        TextEditor mResult;
        DiffIconsBar mSrcIconsBar;
        DiffIconsBar mDstIconsBar;
        TextBlock mResultSummary;
        SemanticMergeSource.FileTrees mFileTrees;

        readonly List<TextEditor> mEditors = new List<TextEditor>();
        readonly List<TextMate.Installation> mTextMateInstallations = new List<TextMate.Installation>();
        readonly ContributorsHeaderPanel mContributorsHeaderPanel = new ContributorsHeaderPanel();
        readonly TextPositionAnimation mAnimation;
        readonly Window mParentWindow;
        readonly ICurrentConflictUpdater mCurrentConflictUpdater;
        readonly IHeaderPrinter mHeaderPrinter;
        readonly IExplanationUpdater mExplanationUpdater;
        readonly MergeController mController;
        readonly SemanticToolInfo mToolInfo;
        readonly IDifferencesExecutor mDiffExecutor;
        readonly IFileNavigator mFileNavigator;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
