/*
 * Moves a diff viewer to a line taken from a code review, scrolling either the single content view
 * or one side of the two-pane diff, depending on what the entry holds.
 */
using PlasticGui.WorkspaceWindow.Diff;

using Codice.CM.Common;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.ReviewChanges
{
    internal static class ScrollCodeReviewWindowDiffViewer
    {
        internal enum EntryType
        {
            Left,
            Right
        }

        internal static void ToEntryLine(
            PlasticAvalonia.Diff.DiffViewer viewer,
            DiffViewEntry entry,
            int line,
            EntryType contributor)
        {
            if (entry == null || line < 0)
                return;

            int syncLine = GetSyncLine(line);

            // Without a left revision or a right spec there is no two-sided diff, so the single
            // content control is scrolled instead.
            if (entry.Left.Revision == null || entry.Right.RevSpec == null)
            {
                if (viewer.ContentControl != null)
                    viewer.ContentControl.GoToLine(syncLine);

                return;
            }

            // Revisions of any other type leave the view where it is.
            if (entry.Left.Revision.Type == Codice.CM.Common.EnumRevisionType.ChangedInChangeset
                && viewer.DiffControl != null)
            {
                if (contributor == EntryType.Left)
                    viewer.DiffControl.GoToLineOnLeftTextView(syncLine);

                if (contributor == EntryType.Right)
                    viewer.DiffControl.GoToLineOnRightTextView(syncLine);
            }
        }

        static int GetSyncLine(int line)
        {
            int linesHeader = 5;

            if (line < linesHeader)
                return 0;

            return line - 5;
        }
    }
}
