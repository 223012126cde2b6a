/*
 * Scrolls a diff viewer to a line of a merge request entry, landing a few lines above the target.
 * An entry without a left revision or a right spec goes to the single content view. A text entry
 * with both sides goes to the left or right text view of the diff control, as the contributor
 * asks.
 */
using Codice.CM.Common;
using PlasticAvalonia.Diff;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges
{
    internal static class ScrollMergeRequestWindowDiffViewer
    {
        internal enum EntryType
        {
            Left,
            Right
        }

        internal static void ToEntryLine(
            DiffViewer viewer,
            DiffViewEntry entry,
            int line,
            EntryType contributor)
        {
            if (entry == null || line < 0)
                return;

            int syncLine = GetSyncLine(line);

            // In this branch the contributor argument is ignored, and nothing happens if
            // ContentControl is null.
            if (entry.Left.Revision == null || entry.Right.RevSpec == null)
            {
                if (viewer.ContentControl != null)
                    viewer.ContentControl.GoToLine(syncLine);
                return;
            }

            // A non-text entry with both sides present does not scroll at all.
            if (entry.Left.Revision.Type == EnumRevisionType.Text && viewer.DiffControl != null)
            {
                if (contributor == EntryType.Left)
                    viewer.DiffControl.GoToLineOnLeftTextView(syncLine);
                if (contributor == EntryType.Right)
                    viewer.DiffControl.GoToLineOnRightTextView(syncLine);
            }
        }

        static int GetSyncLine(int line)
        {
            return line < BEFORE_SYNC_OFFSET ? 0 : line - BEFORE_SYNC_OFFSET;
        }

        const int BEFORE_SYNC_OFFSET = 5;
    }
}
