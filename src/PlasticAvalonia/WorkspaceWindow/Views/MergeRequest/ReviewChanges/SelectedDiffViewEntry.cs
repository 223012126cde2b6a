/*
 * Looks up the diff viewer's cached entry for the diff selected in a diff tree.
 */
using Codice.CM.Common;
using PlasticAvalonia.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges
{
    internal static class SelectedDiffViewEntry
    {
        internal static DiffViewEntry GetSingle(DiffTreeView diffTreeView, DiffViewer diffViewer)
        {
            var selectedDiffs = diffTreeView.GetSelectedDiffs();
            // Returns null when nothing is selected; with several selected, only the first diff's
            // mount and difference are used.
            if (selectedDiffs.Count == 0)
                return null;
            return diffViewer.GetCachedDiffViewEntry(
                selectedDiffs[0].DiffWithMount.Mount.Mount,
                selectedDiffs[0].DiffWithMount.Difference);
        }
    }
}
