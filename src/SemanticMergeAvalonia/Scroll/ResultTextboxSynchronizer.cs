/*
 * Watches the top line of the source, base and destination editors. When the driving contributor
 * chosen in SetSyncInfo is scrolled while its declaration is visible, it moves the result editor
 * to the proportional position inside the result declaration. Nothing happens until SetSyncInfo
 * supplies a result range. The contributors synchronizer must be linked through
 * SetContributorsSynchronizer before the first scroll event. Enable and Disable switch both the
 * internal flag and the three top-line watchers.
 */
using System;

using Avalonia.Controls.Primitives;
using Avalonia.Input;

using AvaloniaEdit;

using Codice.CM.SemanticMerge.Gui.Model.Sync;

using SemanticMergeAvalonia.Merge;

using XDiffGui.Semantic;

namespace SemanticMergeAvalonia.Scroll
{
    // Synchronizes the scroll between contributors and result textboxes
    internal class ResultTextboxSynchronizer
    {
        internal ResultTextboxSynchronizer(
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

            // All three watchers share one handler, which finds the sending editor by comparing
            // TextView instances.
            mSrcTopLineChangedEvent = new TextEditorTopLineChangedEvent(mSrcTextBox, TextView_TopLineChanged);
            mBaseTopLineChangedEvent = new TextEditorTopLineChangedEvent(mBaseTextBox, TextView_TopLineChanged);
            mDstTopLineChangedEvent = new TextEditorTopLineChangedEvent(mDstTextBox, TextView_TopLineChanged);
        }

        internal void SetContributorsSynchronizer(ContributorsTextBoxSynchronizer contributorsSynchronizer)
        {
            mContributorsSynchronizer = contributorsSynchronizer;
        }

        internal void Dispose()
        {
            mSrcTopLineChangedEvent.Dispose();
            mBaseTopLineChangedEvent.Dispose();
            mDstTopLineChangedEvent.Dispose();
        }

        internal void Enable()
        {
            bIsEnabled = true;

            mSrcTopLineChangedEvent.EnableScrollEvents();
            mBaseTopLineChangedEvent.EnableScrollEvents();
            mDstTopLineChangedEvent.EnableScrollEvents();
        }

        internal void Disable()
        {
            bIsEnabled = false;

            mSrcTopLineChangedEvent.DisableScrollEvents();
            mBaseTopLineChangedEvent.DisableScrollEvents();
            mDstTopLineChangedEvent.DisableScrollEvents();
        }

        /// <summary>
        /// Only one contributor drives the result editor: the longest range, with ties going to Dst
        /// through GetLongestContributor.
        /// </summary>
        internal void SetSyncInfo(ContributorDeclarationRanges contributorDeclarations, DeclarationRange resultDeclaration)
        {
            mResultDeclaration = resultDeclaration;
            mSyncedContributor = TextboxSyncronizerOperations.GetLongestContributor(contributorDeclarations);
            mContributorDeclaration = TextboxSyncronizerOperations.GetDeclaration(contributorDeclarations, mSyncedContributor);
        }

        /// <summary>
        /// Returns without moving anything when disabled, when there is no result range, when the
        /// event comes from a non-driving editor, or when the driving declaration is scrolled fully
        /// out of view.
        /// </summary>
        void TextView_TopLineChanged(AvaloniaEdit.Rendering.TextView textView)
        {
            if (!bIsEnabled)
                return;

            if (mResultDeclaration == null)
                return;

            TextEditor textEditor = GetSenderTextBox(textView);

            if (!IsSyncedTextBox(textEditor, mSyncedContributor))
                return;

            if (!TextboxSyncronizerOperations.IsDeclarationVisibleInTextBox(mContributorDeclaration, textEditor))
                return;

            if (textEditor == null)
                return;

            // A null position is treated as nothing to sync.
            var position = DeclarationPositionCalculator.CalculateDeclarationPosition(
                mContributorDeclaration,
                DiffAvalonia.TextEditorExtensions.GetFirstVisibleLine(textEditor.TextArea.TextView),
                DiffAvalonia.TextEditorExtensions.GetLastVisibleLine(textEditor.TextArea.TextView));

            if (position == null)
                return;

            // The contributors synchronizer stays disabled only while the result editor moves; the
            // finally block re-enables it even if positioning throws.
            mContributorsSynchronizer.Disable();

            try
            {
                // After positioning, RaiseScrollInvalidated on the result TextView tells its
                // scroll host that the extent or offset changed.
                TextboxSyncronizerOperations.SetTextBoxPosition(
                    mResultTextBox, 
                    mScrollView,
                    mContributorDeclaration,
                    mResultDeclaration,
                    position);
                ((ILogicalScrollable)mResultTextBox.TextArea.TextView).RaiseScrollInvalidated(EventArgs.Empty);
            }
            finally
            {
                mContributorsSynchronizer.Enable();
            }
        }

        /// <summary>
        /// True only when the sender is the editor of the contributor chosen in SetSyncInfo.
        /// </summary>
        bool IsSyncedTextBox(TextEditor textBox, SyncContributorType syncedContributor)
        {
            if (textBox == mSrcTextBox && mSyncedContributor == SyncContributorType.Src)
                return true;

            if (textBox == mBaseTextBox && mSyncedContributor == SyncContributorType.Base)
                return true;

            if (textBox == mDstTextBox && mSyncedContributor == SyncContributorType.Dst)
                return true;

            return false;
        }

        /// <summary>
        /// Returns null for a TextView that belongs to none of the three contributor editors.
        /// </summary>
        TextEditor GetSenderTextBox(AvaloniaEdit.Rendering.TextView textView)
        {
            if (textView.Equals(mSrcTextBox.TextArea.TextView))
                return mSrcTextBox;
            
            if (textView.Equals(mBaseTextBox.TextArea.TextView))
                return mBaseTextBox;

            if (textView.Equals(mDstTextBox.TextArea.TextView))
                return mDstTextBox;

            return null;
        }

        /// <summary>
        /// Set together in SetSyncInfo; mContributorDeclaration is the range of mSyncedContributor.
        /// </summary>
        DeclarationRange mContributorDeclaration;
        DeclarationRange mResultDeclaration;

        ContributorsTextBoxSynchronizer mContributorsSynchronizer;

        SyncContributorType mSyncedContributor;

        /// <summary>
        /// Starts enabled, so scroll events are handled from construction on.
        /// </summary>
        bool bIsEnabled = true;

        readonly ContributorsScrollView mScrollView;
        readonly TextEditor mSrcTextBox;
        readonly TextEditor mBaseTextBox;
        readonly TextEditor mDstTextBox;
        readonly TextEditor mResultTextBox;

        readonly TextEditorTopLineChangedEvent mSrcTopLineChangedEvent;
        readonly TextEditorTopLineChangedEvent mBaseTopLineChangedEvent;
        readonly TextEditorTopLineChangedEvent mDstTopLineChangedEvent;
    }
}
