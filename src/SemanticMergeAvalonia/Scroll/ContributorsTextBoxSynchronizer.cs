/*
 * Keeps one contributor editor aligned with the result editor by declaration. When the result
 * editor's top line changes and the current result declaration is visible, the contributor chosen
 * in SetSyncInfo is scrolled through the contributors scroll view to the matching spot in its own
 * declaration. DeclarationPositionCalculator works out which declaration line sits at the top of
 * the visible range and how far below the first visible line it is. Without SetSyncInfo the
 * handler returns early, and SetResultSynchronizer must be called before a change can be handled.
 */
using AvaloniaEdit;
using AvaloniaEdit.Rendering;

using Codice.CM.SemanticMerge.Gui.Model.Sync;

using XDiffGui.Semantic;

using DiffAvalonia;

namespace SemanticMergeAvalonia.Scroll
{
    internal class ContributorsTextBoxSynchronizer
    {
        internal ContributorsTextBoxSynchronizer(
            TextEditor srcTextBox,
            TextEditor baseTextBox,
            TextEditor dstTextBox,
            TextEditor resultTextBox,
            ContributorsScrollView scrollView)
        {
            mSrcTextBox = srcTextBox;
            mBaseTextBox = baseTextBox;
            mDstTextBox = dstTextBox;
            mResultTextBox = resultTextBox;
            mScrollView = scrollView;

            // Listens only to the result editor's top-line changes; Enable and Disable toggle both
            // the flag and this listener.
            mResultTopLineChangedEvent = new TextEditorTopLineChangedEvent(
                mResultTextBox, TextView_TopLineChanged);
        }

        internal void SetResultSynchronizer(ResultTextboxSynchronizer resultSynchronizer)
        {
            mResultSynchronizer = resultSynchronizer;
        }

        internal void Dispose()
        {
            mResultTopLineChangedEvent.Dispose();
        }

        internal void Enable()
        {
            bIsEnabled = true;
            mResultTopLineChangedEvent.EnableScrollEvents();
        }

        internal void Disable()
        {
            bIsEnabled = false;
            mResultTopLineChangedEvent.DisableScrollEvents();
        }

        /// <summary>
        /// Keeps the contributor with the longest declaration, as chosen by
        /// TextboxSyncronizerOperations, in sync, and stores its declaration range beside the
        /// result range.
        /// </summary>
        internal void SetSyncInfo(
            ContributorDeclarationRanges contributorDeclarations, DeclarationRange resultDeclaration)
        {
            mResultDeclaration = resultDeclaration;
            mSyncedContributor = TextboxSyncronizerOperations.GetLongestContributor(contributorDeclarations);
            mContributorDeclaration = TextboxSyncronizerOperations.GetDeclaration(
                contributorDeclarations, mSyncedContributor);
        }

        /// <summary>
        /// Returns early when the synchronizer is disabled, when no sync info is set, or when the
        /// result declaration is not visible in the result editor.
        /// </summary>
        void TextView_TopLineChanged(AvaloniaEdit.Rendering.TextView obj)
        {
            if (!bIsEnabled)
                return;

            if (mResultDeclaration == null)
                return;

            if (!TextboxSyncronizerOperations.IsDeclarationVisibleInTextBox(
                mResultDeclaration, mResultTextBox))
                return;

            TextEditor contributorTextBox = GetTargetTextBox();

            DeclarationPosition resultPosition = DeclarationPositionCalculator.CalculateDeclarationPosition(
                mResultDeclaration,
                mResultTextBox.TextArea.TextView.GetFirstVisibleLine(),
                mResultTextBox.TextArea.TextView.GetLastVisibleLine());

            //the result declarationns is not visible for the current result position
            if (resultPosition == null)
                return;

            // The result synchronizer is paused while the contributor moves, so that move does not
            // start a sync back to the result editor. The finally block resumes it.
            mResultSynchronizer.Disable();

            try
            {
                TextboxSyncronizerOperations.SetTextBoxPosition(
                    contributorTextBox,
                    mScrollView,
                    mResultDeclaration,
                    mContributorDeclaration,
                    resultPosition);
            }
            finally
            {
                mResultSynchronizer.Enable();
            }
        }

        TextEditor GetTargetTextBox()
        {
            if (mSyncedContributor == SyncContributorType.Src)
                return mSrcTextBox;
            else if (mSyncedContributor == SyncContributorType.Base)
                return mBaseTextBox;
            else if (mSyncedContributor == SyncContributorType.Dst)
                return mDstTextBox;
            else
                return null;
        }

        bool bIsEnabled = true;

        DeclarationRange mContributorDeclaration;
        DeclarationRange mResultDeclaration;

        SyncContributorType mSyncedContributor;

        readonly TextEditorTopLineChangedEvent mResultTopLineChangedEvent;

        ResultTextboxSynchronizer mResultSynchronizer;

        readonly TextEditor mSrcTextBox;
        readonly TextEditor mBaseTextBox;
        readonly TextEditor mDstTextBox;
        readonly TextEditor mResultTextBox;
        readonly ContributorsScrollView mScrollView;
    }

    /// <summary>
    /// Offset is the number of lines from the first visible line down to TopLine. TopLine is the
    /// first visible line of the declaration.
    /// </summary>
    public class DeclarationPosition
    {
        public int Offset;
        public int TopLine;
    }

    public static class DeclarationPositionCalculator
    {
        public static DeclarationPosition CalculateDeclarationPosition(
            DeclarationRange range, int firstVisibleLine, int lastVisibleLine)
        {
            if (range.StartLine > lastVisibleLine)
                return null;

            if (range.EndLine < firstVisibleLine)
                return null;

            DeclarationPosition position = new DeclarationPosition();

            if (range.StartLine > firstVisibleLine)
            {
                position.Offset = range.StartLine - firstVisibleLine;
                position.TopLine = range.StartLine;
                return position;
            }

            position.Offset = 0;
            position.TopLine = firstVisibleLine;
            return position;
        }
    }
}
