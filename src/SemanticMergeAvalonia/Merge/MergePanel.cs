/*
 * Builds the merge screen as a four-row grid: a contributors header, the scrollable
 * source/base/destination view, a splitter and the result editor. Text, drawing info, theme, font
 * and editor settings are forwarded to both the contributors view and the result view. The panel
 * is also handed to those views as their declaration synchronizer, move-explanation calculator and
 * sync listener. When a line is clicked on one side, it finds the innermost declaration under that
 * line, resolves the same declaration id in the source, base, destination and result trees, and
 * has the DeclarationSynchronizer scroll all of them there. Scrolling waits until the source
 * editor has laid out its lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;

using AvaloniaEdit;
using AvaloniaEdit.Rendering;

using AppUiFramework.Theme;

using Codice.CM.SemanticMerge;
using Codice.CM.SemanticMerge.Gui;
using Codice.CM.SemanticMerge.Gui.Controller;
using Codice.CM.SemanticMerge.Gui.Model;
using Codice.CM.SemanticMerge.Gui.Model.Sync;
using Codice.Tree;

using DiffAvalonia.Semantic.IconPrinters;

using SemanticMergeAvalonia.Scroll;

using XDiffGui.Semantic;

namespace SemanticMergeAvalonia.Merge
{
    internal class MergePanel :
        IDeclarationSynchronizer,
        IMoveExplanationCalculator,
        ISyncDeclarationListener
    {
        internal ContributorsHeaderPanel ContributorsHeaderPanel { get { return mContributorsHeaderPanel; } }
        internal TextEditor ResultTextBox { get { return mResultView.ResultTextBox; } }

        /// <summary>
        /// Each view receives this panel in two argument slots, so their sync and navigation
        /// requests come back here. BuildComponents runs last because it asks both views for panels
        /// and wires the scroll view and synchronizer to them.
        /// </summary>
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
            mController = controller;
            mContributorsView = new ContributorsView(
                parentWindow, currentConflictUpdater, conflictResolver, this, headerPrinter,
                explanationUpdater, this, toolInfo, diffExecutor, fileNavigator);
            mResultView = new ResultView(
                parentWindow, currentConflictUpdater, conflictResolver, this, headerPrinter, iconPrinter,
                explanationUpdater, this, controller, toolInfo, diffExecutor, fileNavigator);

            BuildComponents(toolInfo);
        }

        internal Panel GetPanel()
        {
            return mPanel;
        }

        /// <summary>
        /// Stores the trees that GetTree and OnSyncDeclarationClicked search.
        /// </summary>
        internal void SetFileTrees(
            List<SemanticMergeSource.FileTrees> trees, SemanticMergeSource.FileTrees currentTrees)
        {
            mFileTrees = currentTrees;
        }

        internal void SetSrcTextBoxText(string text)
        {
            mContributorsView.SetSrcTextBoxText(text);
        }

        internal void SetBaseTextBoxText(string text)
        {
            mContributorsView.SetBaseTextBoxText(text);
        }

        internal void SetDstTextBoxText(string text)
        {
            mContributorsView.SetDstTextBoxText(text);
        }

        internal void SetResultTextBoxText(string text)
        {
            // Skips SetText when the editor already holds identical text, so a refresh with the
            // same content leaves the editor untouched.
            if (mResultView.GetContent() != text)
                mResultView.SetText(text);
        }

        internal void SetResultTextBoxEditable()
        {
            mResultView.SetEditable();
        }

        internal string GetResultContent()
        {
            return mResultView.GetContent();
        }

        /// <summary>
        /// Sends one DrawingInfo to every consumer: both views for painting, the synchronizer for
        /// its declaration mappings, and the scroll view for its virtual line mapping.
        /// </summary>
        internal void SetDrawingInfo(DrawingInfo drawingInfo)
        {
            mContributorsView.SetDrawingInfo(drawingInfo);
            mResultView.SetDrawingInfo(drawingInfo);
            mDeclarationSynchronizer.SetDeclarationMappings(drawingInfo.DeclarationMappings);
            mScrollView.UpdateVirtualMapping(drawingInfo.Mapping);
        }

        internal void UpdateInfoForSyncedDeclaration(
            List<Conflict> conflicts, List<Difference> srcDiffs, List<Difference> dstDiffs)
        {
            mResultView.UpdateInfoForSyncedDeclaration(conflicts, srcDiffs, dstDiffs);
        }

        internal void SetCurrentConflict(
            CurrentConflictContributorDeclarationRanges contributorRanges,
            DeclarationRange resultRange,
            bool hasUnsolvedConflicts)
        {
            mContributorsView.SetCurrentConflict(contributorRanges, hasUnsolvedConflicts);
            mResultView.SetCurrentConflict(resultRange, hasUnsolvedConflicts);
        }

        internal void SyncDeclaration(SyncDeclarationFrom from, int line)
        {
            ((ISyncDeclarationListener)this).OnSyncDeclarationClicked(from, line - 1);
        }

        internal void SetSyntaxLanguage(XDiffGui.Options.Language language)
        {
            mContributorsView.SetSyntaxLanguage(language);
            mResultView.SetSyntaxLanguage(language);
        }

        internal void SetTextEditorOptions(
            bool showWhiteSpaces,
            bool convertTabsToSpaces,
            bool showEol,
            int tabSize,
            IEnumerable<int> columnGuides)
        {
            mContributorsView.SetWhitespacesVisible(showWhiteSpaces);
            mContributorsView.SetAutoConvertTabsToSpaces(convertTabsToSpaces);
            mContributorsView.SetEOLVisible(showEol);
            mContributorsView.SetTabSpaces(tabSize);
            mContributorsView.SetColumnGuides(columnGuides);

            mResultView.SetWhitespacesVisible(showWhiteSpaces);
            mResultView.SetAutoConvertTabsToSpaces(convertTabsToSpaces);
            mResultView.SetEOLVisible(showEol);
            mResultView.SetTabSpaces(tabSize);
            mResultView.SetColumnGuides(columnGuides);
        }

        internal void SetFontFamily(FontFamily fontFamily)
        {
            mContributorsView.SetFont(fontFamily);
            mResultView.SetFont(fontFamily);
        }

        internal void OnAppThemeChanged(AppTheme.Name theme)
        {
            mContributorsView.OnAppThemeChanged(theme);
            mResultView.OnAppThemeChanged(theme);
        }

        /// <summary>
        /// Releases the synchronizer and the scroll view before the two views they were built on.
        /// </summary>
        internal void Dispose()
        {
            mDeclarationSynchronizer.Dispose();
            mScrollView.Dispose();
            mContributorsView.Dispose();
            mResultView.Dispose();
        }

        void IDeclarationSynchronizer.GoToLine(
            ContributorDeclarationRanges contributorRanges, ResultDeclarationRange resultRange)
        {
            // A null result range is passed on as null, which leaves the result side without a
            // target.
            GoToLine(contributorRanges, resultRange?.Range);
        }

        MoveMoveExplanation IMoveExplanationCalculator.GetMoveMoveExplanation(MovedMovedConflict conflict)
        {
            return new MoveMoveExplanation(conflict);
        }

        /// <summary>
        /// The line is 0-based. The declaration under it is looked up in the tree of the side that
        /// was clicked. Its id is then resolved in each contributor tree and in the controller's
        /// current result tree. A tree that lacks that id gives a null range, and nothing happens
        /// when no declaration covers the line.
        /// </summary>
        void ISyncDeclarationListener.OnSyncDeclarationClicked(SyncDeclarationFrom from, int line)
        {
            Declaration declaration = FindDeclarationAt(GetTree(from), line);

            if (declaration == null)
                return;

            GoToLine(
                new ContributorDeclarationRanges
                {
                    Source = FindRange(mFileTrees.Src, declaration.Id),
                    Base = FindRange(mFileTrees.Base, declaration.Id),
                    Destination = FindRange(mFileTrees.Dst, declaration.Id),
                    Declaration = declaration
                },
                FindRange(mController.GetResultTree(), declaration.Id));
        }

        /// <summary>
        /// Scrolling needs valid visual lines in the source editor. Until they exist, a one-shot
        /// handler waits for the next VisualLinesChanged and unhooks itself so it runs only once.
        /// It then posts a retry to the UI thread, which repeats the check instead of scrolling
        /// straight away.
        /// </summary>
        void GoToLine(ContributorDeclarationRanges contributorRanges, DeclarationRange resultRange)
        {
            TextView textView = mContributorsView.SrcTextBox.TextArea.TextView;

            if (textView.VisualLinesValid)
            {
                mDeclarationSynchronizer.GoToLine(contributorRanges, resultRange);
                return;
            }

            EventHandler onLaidOut = null;
            onLaidOut = (sender, e) =>
            {
                textView.VisualLinesChanged -= onLaidOut;
                Dispatcher.UIThread.Post(() => GoToLine(contributorRanges, resultRange));
            };
            textView.VisualLinesChanged += onLaidOut;
        }

        /// <summary>
        /// Clicks in the result editor search the controller's result tree, and the other sides use
        /// the stored file trees. Any of these may be null, which FindDeclarationAt treats as no
        /// match.
        /// </summary>
        TreeNode GetTree(SyncDeclarationFrom from)
        {
            switch (from)
            {
                case SyncDeclarationFrom.Src: return mFileTrees?.Src;
                case SyncDeclarationFrom.Base: return mFileTrees?.Base;
                case SyncDeclarationFrom.Dst: return mFileTrees?.Dst;
                case SyncDeclarationFrom.ResultEditor: return mController.GetResultTree();
                default: return null;
            }
        }

        static Declaration FindDeclarationAt(TreeNode tree, int line)
        {
            return tree?.GetDescendants()
                .Select(n => n.Declaration)
                .Where(d => d != tree.Declaration && line >= d.StartLine - 1 && line < d.LocationSpan.EndLine)
                .OrderBy(d => d.LocationSpan.EndLine - d.StartLine)
                .FirstOrDefault();
        }

        static DeclarationRange FindRange(TreeNode tree, long declarationId)
        {
            Declaration declaration = tree?.GetDescendants()
                .Select(n => n.Declaration).FirstOrDefault(d => d.Id == declarationId);

            return declaration == null ? null :
                new DeclarationRange(declaration.StartLine - 1, declaration.LocationSpan.EndLine - 1);
        }

        /// <summary>
        /// Row 0 holds the header, row 1 the contributors scroll view, row 2 the splitter and row 3
        /// the result. The Auto rows size to their content, and the two star rows share the
        /// remaining height. The scroll view must exist before SetScrollNavigator and before the
        /// synchronizer, since both take it as an argument.
        /// </summary>
        void BuildComponents(SemanticToolInfo toolInfo)
        {
            mPanel = new Grid();
            mPanel.RowDefinitions = new RowDefinitions("Auto,*,Auto,*");
            GridSplitter splitter = ControlBuilder.Splitters.CreateHorizontalSplitter();

            Control header = mContributorsHeaderPanel.GetPanel(toolInfo);
            Panel result = mResultView.GetPanel(
                mPanel.RowDefinitions[1], mPanel.RowDefinitions[0], mPanel.RowDefinitions[3], splitter);
            mScrollView = new ContributorsScrollView(mContributorsView, mContributorsHeaderPanel);
            mContributorsView.SetScrollNavigator(mScrollView);
            mDeclarationSynchronizer = new DeclarationSynchronizer(mContributorsView, mScrollView, mResultView);

            AddToRow(header, 0);
            AddToRow(mScrollView, 1);
            AddToRow(splitter, 2);
            AddToRow(result, 3);
        }

        void AddToRow(Control control, int row)
        {
            Grid.SetRow(control, row);
            mPanel.Children.Add(control);
        }

        /// <summary>
        /// mPanel, mScrollView and mDeclarationSynchronizer are assigned in BuildComponents rather
        /// than in the constructor body, so they are not readonly.
        /// </summary>
        Grid mPanel;
        ContributorsScrollView mScrollView;
        DeclarationSynchronizer mDeclarationSynchronizer;
        /// <summary>
        /// Null until SetFileTrees is called.
        /// </summary>
        SemanticMergeSource.FileTrees mFileTrees;

        /// <summary>
        /// Created at field initialization, so it already exists when BuildComponents asks it for
        /// its panel and passes it to the scroll view.
        /// </summary>
        readonly ContributorsHeaderPanel mContributorsHeaderPanel = new ContributorsHeaderPanel();
        readonly ContributorsView mContributorsView;
        readonly ResultView mResultView;
        readonly MergeController mController;
    }
}
