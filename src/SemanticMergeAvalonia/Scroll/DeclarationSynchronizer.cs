/*
 * GoToLine moves the three contributor editors and the result editor so that a chosen
 * declaration's start line sits on one shared sync line, animating each scroll. The constructor
 * builds a ResultTextboxSynchronizer and a ContributorsTextBoxSynchronizer that reference each
 * other. It also builds a ContributorsScrollAnimationController, which is told how many animations
 * run and is notified through this class's listener methods. The sync line is stored in the static
 * SemanticTopLineSynchronizer.SyncLinePosition for later reads. SetDeclarationMappings must be
 * called before GoToLine, because GoToLine reads those mappings.
 */
using Avalonia.Controls;

using AvaloniaEdit;

using Codice.CM.Client.Differences.Graphic;
using Codice.CM.SemanticMerge.Gui.Model;
using Codice.CM.SemanticMerge.Gui.Model.Sync;

using SemanticMergeAvalonia.Merge;

using XDiffGui;
using XDiffGui.Semantic;

namespace SemanticMergeAvalonia.Scroll
{
    // This class orchestrates the different scroll operations over the three diffs and result textboxes
    internal class DeclarationSynchronizer : ITextPositionAnimationListener
    {
        internal DeclarationSynchronizer(
            ContributorsView contributorsView, 
            ContributorsScrollView contributorsScrollView,
            ResultView resultView)
        {
            mContributorsView = contributorsView;
            mContributorsScrollView = contributorsScrollView;
            mResultView = resultView;

            mResultSynchronizer = new ResultTextboxSynchronizer(
                mContributorsView.SrcTextBox,
                mContributorsView.BaseTextBox,
                mContributorsView.DstTextBox,
                mResultView.ResultTextBox,
                contributorsScrollView);

            mContributorsSynchronizer = new ContributorsTextBoxSynchronizer(
                mContributorsView.SrcTextBox,
                mContributorsView.BaseTextBox,
                mContributorsView.DstTextBox,
                mResultView.ResultTextBox,
                contributorsScrollView);

            // ResultTextboxSynchronizer's scroll handler disables and re-enables the contributors
            // synchronizer, so this link must exist before any scroll event reaches it.
            mResultSynchronizer.SetContributorsSynchronizer(mContributorsSynchronizer);
            mContributorsSynchronizer.SetResultSynchronizer(mResultSynchronizer);

            mAnimationController = new ContributorsScrollAnimationController(
                mContributorsView,
                mContributorsScrollView,
                mResultSynchronizer,
                mContributorsSynchronizer);
        }

        internal void SetDeclarationMappings(DeclarationThreeWayVirtualLinesMappings declarationMappings)
        {
            mDeclarationMappings = declarationMappings;
        }

        /// <summary>
        /// Order matters. The views learn the current declaration first, and the controller learns
        /// the expected animation count before any animation starts. The sync line is published
        /// before GetContributorSyncLine reads it for missing ranges, and the synchronizers receive
        /// the new ranges last.
        /// </summary>
        public void GoToLine(ContributorDeclarationRanges contributorRanges, DeclarationRange resultRange)
        {
            mContributorsView.SetCurrentDeclaration(contributorRanges);
            mResultView.SetCurrentDeclaration(resultRange);

            mAnimationController.OnAnimationBegin();
            mAnimationController.SetRunningAnimations(GetAnimationCount(contributorRanges));

            // One position is chosen from all four ranges, including the result range. Every
            // declaration start is placed on it, so the four declarations line up at the same
            // height.
            int syncLine = DeclarationSynchronizerCalculator.GetSyncLinePosition(new DeclarationRange[] {
                contributorRanges.Source, contributorRanges.Base, contributorRanges.Destination, resultRange });
            SemanticTopLineSynchronizer.SyncLinePosition = syncLine;

            GoToTextBoxLine(mContributorsView.SrcTextBox, contributorRanges.Source, syncLine);
            GoToTextBoxLine(mContributorsView.BaseTextBox, contributorRanges.Base, syncLine);
            GoToTextBoxLine(mContributorsView.DstTextBox, contributorRanges.Destination, syncLine);
            GoToTextBoxLine(mResultView.ResultTextBox, resultRange, syncLine);

            mContributorsScrollView.UpdateVirtualMapping(GetThreeWayVirtualLinesMapping(contributorRanges));

            mResultSynchronizer.SetSyncInfo(contributorRanges, resultRange);
            mContributorsSynchronizer.SetSyncInfo(contributorRanges, resultRange);
        }

        internal void Dispose()
        {
            mResultSynchronizer.Dispose();
            mContributorsSynchronizer.Dispose();
        }

        /// <summary>
        /// Runs on each scroll-offset change during an animation, so the splitters and diff icon
        /// bars follow the editors frame by frame.
        /// </summary>
        void ITextPositionAnimationListener.OnAnimationUpdated()
        {
            mContributorsView.RefreshSplitters();
            mContributorsView.RefreshDiffIconBars();
        }

        /// <summary>
        /// Each finished animation is forwarded to the controller, which was given the expected
        /// count in GoToLine.
        /// </summary>
        void ITextPositionAnimationListener.OnAnimationFinished()
        {
            mAnimationController.OnAnimationFinished();
        }

        /// <summary>
        /// A null range leaves that editor where it is. TextPositionAnimation.GoToLine treats its
        /// argument as 1-based and uses toLine - 1 as the document line index. Each call creates a
        /// fresh animation that reports to this listener.
        /// </summary>
        void GoToTextBoxLine(TextEditor textBox, DeclarationRange declarationRange, int syncLinePosition)
        {
            if (declarationRange == null)
                return;

            int textBoxCurrentLine = DeclarationSynchronizerCalculator.GetSyncTopLinePosition(
                declarationRange.StartLine, syncLinePosition) + 1;

            TextPositionAnimation animation = new(this);
            animation.GoToLine(textBox, textBoxCurrentLine);
        }

        /// <summary>
        /// A contributor without a range uses the line currently at the sync position instead. If
        /// the declaration has no precomputed mapping, the mapping comes from the three sync lines
        /// and line counts alone; otherwise the precomputed mapping is combined with them.
        /// </summary>
        ThreeWayVirtualLinesMapping GetThreeWayVirtualLinesMapping(ContributorDeclarationRanges contributorRanges)
        {
            int srcSyncLine = GetContributorSyncLine(mContributorsView.SrcTextBox, contributorRanges.Source);
            int baseSyncLine = GetContributorSyncLine(mContributorsView.BaseTextBox, contributorRanges.Base);
            int dstSyncLine = GetContributorSyncLine(mContributorsView.DstTextBox, contributorRanges.Destination);

            int numberOfLinesSrc = GetTextBoxLineCount(mContributorsView.SrcTextBox);
            int numberOfLinesBase = GetTextBoxLineCount(mContributorsView.BaseTextBox);
            int numberOfLinesDst = GetTextBoxLineCount(mContributorsView.DstTextBox);

            var declarationMapping = mDeclarationMappings.GetThreeWayVirtualLinesMapping(
                contributorRanges.Declaration.Id);

            if (declarationMapping == null)
            {
                return SyncCodeBlocksThreeWayMappingCalculator.CalculateMappingBasedOnSyncLine(
                    srcSyncLine,
                    baseSyncLine,
                    dstSyncLine,
                    numberOfLinesSrc,
                    numberOfLinesBase,
                    numberOfLinesDst);
            }

            return SyncCodeBlocksThreeWayMappingCalculator.CalculateMappingBasedOnDeclarationMapping(
                declarationMapping,
                srcSyncLine,
                baseSyncLine,
                dstSyncLine,
                numberOfLinesSrc,
                numberOfLinesBase,
                numberOfLinesDst);
        }

        int GetContributorSyncLine(TextEditor textBox, DeclarationRange declarationRange)
        {
            if (declarationRange != null)
                return declarationRange.StartLine;

            return DiffAvalonia.TextEditorExtensions.GetFirstVisibleLine(textBox.TextArea.TextView) + 
                SemanticTopLineSynchronizer.SyncLinePosition;
        }

        int GetTextBoxLineCount(TextEditor textBox)
        {
            return textBox.Document.Lines.Count;
        }

        /// <summary>
        /// Counts the non-null contributor ranges; GoToTextBoxLine skips each null range and starts
        /// no animation for it.
        /// </summary>
        int GetAnimationCount(ContributorDeclarationRanges contributorRanges)
        {
            int result = 0;

            if (contributorRanges.Source != null)
                result++;

            if (contributorRanges.Base != null)
                result++;

            if (contributorRanges.Destination != null)
                result++;

            return result;
        }

        ResultTextboxSynchronizer mResultSynchronizer;
        ContributorsTextBoxSynchronizer mContributorsSynchronizer;

        DeclarationThreeWayVirtualLinesMappings mDeclarationMappings;
        readonly ContributorsView mContributorsView;
        readonly ContributorsScrollView mContributorsScrollView;
        readonly ResultView mResultView;

        readonly ContributorsScrollAnimationController mAnimationController;
    }
}
