/*
 * Delays scrolling and text highlighting in a diff viewer until its differences have been set.
 * Callers store a scroll target or a highlight target: an entry, a zero-based line, a column range
 * and which side it applies to. Run, called through IRunAfterSetDifferencesInfo, posts
 * ApplyScrollAndHighlightTargets to the dispatcher at render priority. That method applies a
 * pending highlight before a pending scroll. Each target is cleared once applied, so a later Run
 * does nothing until a new target is set.
 */
using Avalonia.Threading;

using Codice.CM.Common;

using PlasticAvalonia.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges;

using XDiffGui;

using AppUiFramework.Threading;

namespace PlasticAvalonia.WorkspaceWindow.Views.Diff
{
    internal class ScrollAndHighlightInDiffViewer : IRunAfterSetDifferencesInfo
    {
        internal ScrollAndHighlightInDiffViewer(DiffViewer diffViewer)
        {
            mDiffViewer = diffViewer;
            // -1 marks no scroll target. The highlight line starts at 0, but with both columns at
            // 0 no highlight is pending.
            mLineToScroll = -1;
        }

        void IRunAfterSetDifferencesInfo.Run()
        {
            // Posting instead of calling directly runs the apply step later through the
            // dispatcher, at render priority, rather than inside Run.
            PlasticDispatcher.Post(ApplyScrollAndHighlightTargets, DispatcherPriority.Render);
        }

        internal int LineToHighlight { get => mLineToHighlight; }
        internal int StartColumn { get => mStartColumn; }
        internal int EndColumn { get => mEndColumn; }

        internal void SetScrollTarget(
            DiffViewEntry entry,
            int line,
            ScrollMergeRequestWindowDiffViewer.EntryType contributor)
        {
            mEntry = entry;
            mLineToScroll = line;
            mContributor = contributor;
        }

        internal void SetHighlightTarget(
            DiffViewEntry entry,
            int line,
            int startColumn,
            int endColumn,
            ScrollMergeRequestWindowDiffViewer.EntryType contributor)
        {
            mEntry = entry;
            mLineToHighlight = line;
            mStartColumn = startColumn;
            mEndColumn = endColumn;
            mContributor = contributor;
        }

        internal void ApplyScrollAndHighlightTargets()
        {
            // A highlight is pending only when the column range is not empty; equal columns,
            // including the cleared 0 and 0, skip it.
            if (mStartColumn != mEndColumn)
                ApplyHighlightTarget();

            if (mLineToScroll != -1)
                ApplyScrollTarget();
        }

        void ApplyScrollTarget()
        {
            ScrollMergeRequestWindowDiffViewer.ToEntryLine(
                mDiffViewer, mEntry, mLineToScroll, mContributor);

            CleanScrollTarget();
        }

        void ApplyHighlightTarget()
        {
            // A negative line is the cleared state left by CleanHighlightTarget.
            if (mLineToHighlight < 0)
                return;

            GetTextEditors(out AvaloniaEdit.TextEditor textEditorToHighlight,
                out AvaloniaEdit.TextEditor textEditorToClear);

            if (textEditorToHighlight == null)
            {
                CleanHighlightTarget();
                return;
            }

            int offset = textEditorToHighlight.TextArea.TextView.Document.GetOffset(
                mLineToHighlight + 1, mStartColumn + 1);
            int length = mEndColumn - mStartColumn;

            textEditorToHighlight.Select(offset, length);
            // The other side's selection is emptied so the highlight appears on one side only.
            textEditorToClear?.Select(0, 0);

            ScrollMergeRequestWindowDiffViewer.ToEntryLine(
                mDiffViewer, mEntry, mLineToHighlight - 1, mContributor);

            CleanHighlightTarget();
        }

        void GetTextEditors(
            out AvaloniaEdit.TextEditor textEditorToHighlight,
            out AvaloniaEdit.TextEditor textEditorToClear)
        {
            // When the left revision or the right revision spec is missing, the viewer's single
            // content editor is highlighted and there is no second editor to clear.
            if (mEntry.Left.Revision == null || mEntry.Right.RevSpec == null)
            {
                textEditorToHighlight = mDiffViewer.ContentControl.TextEditor;
                textEditorToClear = null;
                return;
            }

            // A Left contributor highlights the source view and clears the destination view; any
            // other value does the reverse.
            textEditorToHighlight = mContributor == ScrollMergeRequestWindowDiffViewer.EntryType.Left
                ? mDiffViewer.DiffControl.SrcTextView
                : mDiffViewer.DiffControl.DstTextView;

            textEditorToClear = mContributor == ScrollMergeRequestWindowDiffViewer.EntryType.Left
                ? mDiffViewer.DiffControl.DstTextView
                : mDiffViewer.DiffControl.SrcTextView;
        }

        void CleanHighlightTarget()
        {
            mStartColumn = 0;
            mEndColumn = 0;
            mLineToHighlight = -1;
        }

        void CleanScrollTarget()
        {
            mLineToScroll = -1;
        }

        DiffViewEntry mEntry;
        ScrollMergeRequestWindowDiffViewer.EntryType mContributor;
        int mStartColumn;
        int mEndColumn;
        int mLineToHighlight;
        int mLineToScroll;

        readonly DiffViewer mDiffViewer;
    }
}
