/*
 * Static helpers that turn the selection in a pending-changes tree into change records, paths and
 * flags for the view's commands. Most of them convert the selected nodes through
 * PendingChangesSelectionOperations.BuildChangeInfos. The single-item helpers look only at the
 * first selected node and return null or false when that node is not a change node.
 */
using System.Collections.Generic;

using AppUiFramework.DataGrid.Tree;

using Codice.Client.BaseCommands;

using PlasticGui.WorkspaceWindow.Diff;
using PlasticGui.WorkspaceWindow.PendingChanges;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges
{
    internal static class PendingChangesTreeSelection
    {
        /// <summary>
        /// Combines the selected change records with the changelists those selections involve into
        /// one group description rooted at wkPath.
        /// </summary>
        internal static SelectedChangesGroupInfo GetSelectedChangesGroupInfo(
            string wkPath,
            List<PendingChangeInfo> selectedChanges)
        {
            return SelectedChangesGroupInfo.BuildFromChangeInfos(
                wkPath,
                GetSelectedChanges(selectedChanges),
                PendingChangesSelectionOperations.GetInvolvedChangelists(selectedChanges));
        }

        /// <summary>
        /// Keeps private items in the result by passing false for the exclusion flag.
        /// </summary>
        internal static List<ChangeInfo> GetSelectedChanges(List<PendingChangeInfo> selectedChanges)
        {
            return GetSelectedChanges(selectedChanges, false);
        }

        internal static List<ChangeInfo> GetSelectedChanges(
            List<PendingChangeInfo> selectedChanges, bool bExcludePrivates)
        {
            return PendingChangesSelectionOperations.BuildChangeInfos(
                selectedChanges, bExcludePrivates);
        }

        /// <summary>
        /// Only the first selected node counts. A selection whose first node is not a change node
        /// returns null even when later nodes are change nodes.
        /// </summary>
        internal static ChangeInfo GetSelectedChange(PlasticTree<PendingChangeInfo> changesTree)
        {
            List<PendingChangeInfo> selectedChanges = changesTree.GetSelectedNodes();

            if (selectedChanges.Count == 0)
                return null;

            if (!selectedChanges[0].IsChangedNode())
                return null;

            return selectedChanges[0].ChangeInfo;
        }

        /// <summary>
        /// Private items are included, because this uses the overload that does not exclude them.
        /// </summary>
        internal static List<string> GetSelectedPaths(PlasticTree<PendingChangeInfo> changesTree)
        {
            var result = new List<string>();
            foreach (ChangeInfo changeInfo in GetSelectedChanges(
                         changesTree.GetSelectedNodes()))
            {
                result.Add(changeInfo.Path);
            }

            return result;
        }

        internal static string GetSelectedPath(PlasticTree<PendingChangeInfo> changesTree)
        {
            ChangeInfo changeInfo = GetSelectedChange(changesTree);

            if (changeInfo == null)
                return null;

            return changeInfo.Path;
        }

        /// <summary>
        /// Returns false only when the selection yields no changes, and true otherwise, even if
        /// every selected change is controlled and both lists stay empty. Controlled changes are
        /// skipped, and the rest go into the two lists as full paths according to their directory
        /// flag.
        /// </summary>
        internal static bool GetSelectedPathsToDelete(
            PlasticTree<PendingChangeInfo> changesTree,
            out List<string> privateDirectories,
            out List<string> privateFiles)
        {
            privateDirectories = new List<string>();
            privateFiles = new List<string>();

            List<ChangeInfo> selectedChanges =
                GetSelectedChanges(changesTree.GetSelectedNodes());

            if (selectedChanges.Count == 0)
                return false;

            foreach (ChangeInfo changeInfo in selectedChanges)
            {
                if (ChangeInfoType.IsControlled(changeInfo))
                    continue;

                if (changeInfo.IsDirectory)
                {
                    privateDirectories.Add(changeInfo.GetFullPath());
                    continue;
                }

                privateFiles.Add(changeInfo.GetFullPath());
            }

            return true;
        }

        /// <summary>
        /// False when no single change node is selected first; otherwise DiffOperation decides.
        /// </summary>
        internal static bool IsApplicableDiffWorkspaceContent(PlasticTree<PendingChangeInfo> changesTree)
        {
            ChangeInfo changeInfo = GetSelectedChange(changesTree);

            if (changeInfo == null)
                return false;

            return DiffOperation.IsApplicableDiffWorkspaceContent(changeInfo);
        }
    }
}
