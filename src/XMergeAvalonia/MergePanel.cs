/*
 * Hosts the merge editor in a lazily built layout. A MergeView is created in the constructor.
 * GetPanel creates the scrollable MergeScrollView around it and a ScrollSummaryView that draws
 * conflict marks. Most setters forward to the MergeView. SetMergeDrawingInfo pushes one drawing
 * result to the merge view, the scroll mapping and the summary. Calls that touch the scroll or
 * summary views need GetPanel to have run first, because those views are only created there.
 */
using System.Collections.Generic;

using Avalonia.Controls;

using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Client.Differences.Merge;

using DiffAvalonia;

using MergetoolGui.Merge;

namespace XMergeAvalonia
{
    internal class MergePanel
    {
        internal MergeView MergeView
        {
            get { return mMergeView; }
        }

        internal MergePanel(
            Window parent,
            ICurrentConflictUpdater currentConflictUpdater,
            IConflictSolvedStatusProvider conflictSolvedStatusProvider,
            IConflictsSelector conflictsSelector)
        {
            // Only the merge view exists after construction; the scroll and summary views wait for
            // BuildComponents.
            mMergeView = new MergeView(parent, currentConflictUpdater, conflictsSelector);
            mConflictSolvedStatusProvider = conflictSolvedStatusProvider;
        }

        internal Panel GetPanel()
        {
            // The layout is built once; later calls return the same panel instance.
            if (mMergePanel == null)
                mMergePanel = BuildComponents();
            return mMergePanel;
        }

        internal void Dispose()
        {
            mMergeView.Dispose();
            // mScrollView is assigned in BuildComponents, so this relies on GetPanel having been
            // called.
            mScrollView.Dispose();
        }

        internal void SetInfo(MergeToolInfo mergeToolInfo)
        {
            // The syntax language depends on the largest of the three contributor files and on the
            // extension of the left file only.
            XDiffGui.Options.Language syntaxLanguage = XDiffGui.Options.SyntaxLanguageFactory.GetSyntaxLanguage(
                MergetoolGui.FileSizeCalculator.GetMaxFileSize(new string[]
                {
                    mergeToolInfo.Left.FileName,
                    mergeToolInfo.Right.FileName,
                    mergeToolInfo.Base.FileName
                }),
                System.IO.Path.GetExtension(mergeToolInfo.Left.FileName));
            mMergeView.SetSyntaxLanguage(syntaxLanguage);
        }

        internal void SetCurrentConflict(
            ConflictManagerInfo conflict,
            bool scrollToConflict)
        {
            mMergeView.SetCurrentConflict(conflict);

            // With scrollToConflict false, the conflict is marked current but the viewport stays
            // where it is.
            if (!scrollToConflict)
                return;

            // Jumps to the conflict's start in virtual line coordinates, which the mapping from
            // UpdateVirtualMapping translates.
            mScrollView.SetVirtualPosition(conflict.VirtualInitialPosition);
        }

        internal void SetSrcTextBoxContent(string srcText)
        {
            mMergeView.SetSrcTextBoxContent(srcText);
        }

        internal void SetBaseTextBoxContent(string baseText)
        {
            mMergeView.SetBaseTextBoxContent(baseText);
        }

        internal void UpdateVirtualMapping(MergeVirtualLinesMapping mapping)
        {
            mScrollView.UpdateVirtualMapping(mapping);
        }

        internal void SetDstTextBoxContent(string dstText)
        {
            mMergeView.SetDstTextBoxContent(dstText);
        }

        internal void SetResultTextBoxContent(string resultText)
        {
            mMergeView.SetResultTextBoxContent(resultText);
        }

        internal void SetViewWhitespaces(bool isEnabled)
        {
            mMergeView.SetViewWhitespaces(isEnabled);
        }

        internal void SetViewEOL(bool isEnabled)
        {
            mMergeView.SetViewEOL(isEnabled);
        }

        internal void SetTabSize(int tabSize)
        {
            mMergeView.SetTabSize(tabSize);
        }

        internal void SetConvertTabsToSpaces(bool isEnabled)
        {
            mMergeView.SetConvertTabsToSpaces(isEnabled);
        }

        internal void SetColumnGuides(IEnumerable<int> columnGuides)
        {
            mMergeView.SetColumnGuides(columnGuides);
        }

        internal void SetMergeDrawingInfo(
            MergeDrawingInfo mergeDrawingInfo,
            List<ConflictManagerInfo> conflicts)
        {
            // The order matters: the view gets the new drawing first, then the scroll view's
            // virtual mapping, then the summary.
            mMergeView.SetMergeDrawingInfo(mergeDrawingInfo, conflicts);
            UpdateVirtualMapping(mergeDrawingInfo.Mapping);

            // The line count from the source side of the mapping becomes the total the summary
            // scales its marks against.
            UpdateConflictSummary(mergeDrawingInfo.Conflicts, mergeDrawingInfo.Mapping.Src.Count, mConflictSolvedStatusProvider);
        }

        internal void UpdateResultDrawingInfo(XDiffGui.Drawing.TextBoxDrawingInfo drawingInfo)
        {
            mMergeView.UpdateResultDrawingInfo(drawingInfo);
        }

        internal void UpdateConflictSummary(
            List<ConflictManagerInfo> conflicts,
            int totalLines,
            IConflictSolvedStatusProvider conflictSolvedStatusProvider)
        {
            // Each solved or unsolved state comes from the provider, so calling this again after a
            // conflict is resolved refreshes the marks.
            List<Codice.CM.Client.Differences.Graphic.DiffSummaryDraw> draws =
                MergeSummaryDrawBuilder.BuildSummaryDraws(conflicts, conflictSolvedStatusProvider);

            mScrollSummaryView.UpdateDrawingInfo(draws, totalLines);
        }

        internal void RedrawContributorSelectionBars()
        {
            mMergeView.RedrawContributorSelectionBars();
        }

        internal void SetFontFamily(Avalonia.Media.FontFamily fontFamily)
        {
            mMergeView.SetFontFamily(fontFamily);
        }

        Panel BuildComponents()
        {
            // Children are added in order: the summary, then the scroll viewer. DockPanel gives
            // its last child the remaining space by default.
            Panel result = new DockPanel();

            mScrollView = new MergeScrollView(
                mMergeView);

            ScrollViewer scrollViewer = new();
            scrollViewer.Content = mScrollView;
            scrollViewer.VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Visible;
            scrollViewer.HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Visible;

            // The summary view gets the scroll view so it can drive and follow its position.
            mScrollSummaryView = new ScrollSummaryView(mScrollView);

            DockPanel.SetDock(mScrollView, Avalonia.Controls.Dock.Right);

            result.Children.Add(mScrollSummaryView);
            result.Children.Add(scrollViewer);

            return result;
        }

        /// <summary>
        /// Created in the constructor and never replaced.
        /// </summary>
        MergeView mMergeView;
        /// <summary>
        /// Null until BuildComponents runs.
        /// </summary>
        ScrollSummaryView mScrollSummaryView;
        /// <summary>
        /// Null until BuildComponents runs; it is also what SetCurrentConflict and
        /// UpdateVirtualMapping scroll.
        /// </summary>
        MergeScrollView mScrollView;
        /// <summary>
        /// Cached result of BuildComponents, kept so GetPanel builds only once.
        /// </summary>
        Panel mMergePanel;
        /// <summary>
        /// Used by SetMergeDrawingInfo; UpdateConflictSummary also accepts a provider passed by the
        /// caller.
        /// </summary>
        IConflictSolvedStatusProvider mConflictSolvedStatusProvider;
    }
}
