/*
 * Responds to selection changes and saves in a diff view. When exactly one tree node is selected,
 * a file difference is shown in the viewer. A refactors category group is instead expanded into a
 * multi-file semantic diff, but only when a refactor analyzer is present and returns a result. Any
 * other selection shows the no-items panel. After a save, the cached view entry of the single
 * selected diff is updated to describe the saved file as local data owned by the current user.
 */
using System.Collections.Generic;

using PlasticAvalonia.Diff;
using PlasticAvalonia.Diff.Semantic;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Diff;

using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.SemanticMerge;

namespace PlasticAvalonia.WorkspaceWindow.Views.Diff
{
    public class DiffWindowOperations
    {
        internal static void OnDelayedSelectionDidChange(
            DiffTreeView diffTreeView,
            DiffViewer diffViewer,
            AnalyzeRefactors analyzeRefactors)
        {
            IList<IPlasticTreeNode> nodeList = diffTreeView.GetSelection();

            // A null, empty or multiple selection all lead to the no-items panel.
            if (nodeList == null || nodeList.Count != 1)
            {
                diffViewer.ShowNoItemsSelectedPanel(false);
                return;
            }

            // The node is tested first as a file diff and then as a category group; a node that is
            // neither leaves the viewer as it was.
            ClientDiffInfo selectedDiff = nodeList[0] as ClientDiffInfo;
            if (selectedDiff != null)
            {
                diffViewer.ShowDiffFromDiff(
                    selectedDiff.DiffWithMount.Mount.Mount,
                    selectedDiff.DiffWithMount.Difference);
            }

            CategoryGroup selectedCategory = nodeList[0] as CategoryGroup;

            if (selectedCategory == null)
                return;

            if (selectedCategory.CategoryType != CategoryGroup.Type.RefactorsGroup)
                return;

            // Refactor groups need the analyzer; without one, or when it returns no multi-file
            // diff, the viewer is left unchanged.
            if (analyzeRefactors == null)
                return;

            SemanticDiffInfo multiFileDiff =
                analyzeRefactors.GetRefactorGroupMultiFileDiffs(selectedCategory);

            if (multiFileDiff == null)
                return;

            diffViewer.ShowVisualMultiFileDifferences(multiFileDiff);
        }

        internal static void AfterSaveChanges(
            string file,
            DiffTreeView diffTreeView,
            DiffViewer diffViewer)
        {
            IList<ClientDiffInfo> selectedDiffInfo = diffTreeView.GetSelectedDiffs();

            // With no diff or several diffs selected there is no single cached entry to update, so
            // the save is not recorded here.
            if (selectedDiffInfo == null || selectedDiffInfo.Count != 1)
                return;

            DiffViewEntry diffEntry = diffViewer.GetCachedDiffViewEntry(
                selectedDiffInfo[0].DiffWithMount.Mount.Mount,
                selectedDiffInfo[0].DiffWithMount.Difference);

            // The path, the right side's owner and bLocalData are rewritten so the cached entry
            // describes the saved local file rather than its previous content.
            diffEntry.Path = file;
            diffEntry.Right.Owner = UserInfo.Get().GetCurrentUserName();
            diffEntry.Right.bLocalData = true;
        }
    }
}
