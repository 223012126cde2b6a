/*
 * Resolves the diff tree's selection to a cached DiffViewEntry, returning null when nothing is
 * selected.
 */
using System.Collections.Generic;

using PlasticGui.WorkspaceWindow.Diff;
using PlasticAvalonia.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;

using Codice.CM.Common;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.ReviewChanges
{
    internal static class SelectedDiffViewEntry
    {
        internal static DiffViewEntry GetSingle(
            DiffTreeView diffTreeView,
            DiffViewer mDiffViewer)
        {
            List<ClientDiffInfo> clientDiffInfos = diffTreeView.GetSelectedDiffs();

            if (clientDiffInfos == null || clientDiffInfos.Count == 0)
                return null;

            // With several diffs selected only the first counts; the cache is looked up by its
            // mount and difference.
            return mDiffViewer.GetCachedDiffViewEntry(
                clientDiffInfos[0].DiffWithMount.Mount.Mount,
                clientDiffInfos[0].DiffWithMount.Difference);
        }
    }
}
