/*
 * Picks which contributor drives synchronization and tests whether its declaration overlaps an
 * editor's visible lines. It also moves a target editor to the proportional line inside that
 * editor's own declaration. ResultTextboxSynchronizer calls GetLongestContributor and
 * GetDeclaration when ranges are set, then IsDeclarationVisibleInTextBox and SetTextBoxPosition on
 * each scroll.
 */
using AvaloniaEdit;

using Codice.CM.SemanticMerge.Gui.Model.Sync;

using XDiffGui.Semantic;

namespace SemanticMergeAvalonia.Scroll
{
    // Holds some common operations between the two types of textbox synchronizers
    // *TextboxSynchronizer* classes
    internal static class TextboxSyncronizerOperations
    {
        /// <summary>
        /// Only a strictly longest range wins; null ranges count as length 0 and any tie for the
        /// top goes to Dst. Example: Src 10, Base 10, Dst 5 returns Dst.
        /// </summary>
        internal static SyncContributorType GetLongestContributor(ContributorDeclarationRanges contributorRanges)
        {
            int srcLength = GetDeclarationRangeLength(contributorRanges.Source);
            int baseLength = GetDeclarationRangeLength(contributorRanges.Base);
            int dstLength = GetDeclarationRangeLength(contributorRanges.Destination);

            if (srcLength > baseLength && srcLength > dstLength)
                return SyncContributorType.Src;

            if (baseLength > srcLength && baseLength > dstLength)
                return SyncContributorType.Base;

            return SyncContributorType.Dst;
        }

        internal static DeclarationRange GetDeclaration(
            ContributorDeclarationRanges contributorRanges,
            SyncContributorType syncedContributor)
        {
            if (syncedContributor == SyncContributorType.Src)
                return contributorRanges.Source;

            if (syncedContributor == SyncContributorType.Base)
                return contributorRanges.Base;

            return contributorRanges.Destination;
        }

        internal static bool IsDeclarationVisibleInTextBox(DeclarationRange syncedDeclaration, TextEditor textBox)
        {
            if (!DiffAvalonia.TextEditorExtensions.HasValidVisualLines(textBox.TextArea.TextView))
                return false;

            int firstVisibleLine = DiffAvalonia.TextEditorExtensions.GetFirstVisibleLine(textBox.TextArea.TextView);
            int lastVisibleLine = DiffAvalonia.TextEditorExtensions.GetLastVisibleLine(textBox.TextArea.TextView);

            if (syncedDeclaration.StartLine < firstVisibleLine && syncedDeclaration.EndLine < firstVisibleLine)
                return false;

            if (syncedDeclaration.StartLine > lastVisibleLine && syncedDeclaration.EndLine > lastVisibleLine)
                return false;

            return true;
        }

        internal static void SetTextBoxPosition(
            TextEditor targetTextBox,
            ContributorsScrollView scrollView,
            DeclarationRange srcDeclaration,
            DeclarationRange targetDeclaration,
            DeclarationPosition position)
        {
            // position.TopLine is mapped proportionally into the target declaration, then
            // position.Offset is subtracted to give the target's new top line.
            int mappingTopLine = ProportionalLineCalculator.CalculateProportionalLine(
                srcDeclaration, targetDeclaration, position.TopLine) - position.Offset;

            // Allow line by line movement. If we don't do this, we will be stuck at values that are near
            // the end of file (bottom located).
            if (DiffAvalonia.TextEditorExtensions.GetFirstVisibleLine(targetTextBox.TextArea.TextView) == mappingTopLine)
                return;

            DiffAvalonia.TextEditorExtensions.SetLineOnTop(targetTextBox.TextArea, mappingTopLine, 0);
            // Tells the contributors scroll view the target editor's new vertical position.
            scrollView.OnEditorVerticalScrollChanged(targetTextBox.TextArea.TextView);
        }

        static int GetDeclarationRangeLength(DeclarationRange declarationRange)
        {
            return declarationRange != null ? declarationRange.Length : 0;
        }
    }
}
