// Stand-in for PlasticGui's diff view logic: the operations of the diff tree's menu and which of them the selected
// differences allow.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common.Merge;

namespace PlasticGui.WorkspaceWindow.Diff
{
    [Flags]
    public enum DiffTreeViewMenuOperations
    {
        None = 0,
        Diff = 1 << 0,
        DiffInNewWindow = 1 << 1,
        Undelete = 1 << 2,
        UndeleteToSpecifiedPath = 1 << 3,
        Annotate = 1 << 4,
        History = 1 << 5,
        CopyFilePath = 1 << 6
    }

    public interface IDiffTreeViewMenuOperations
    {
        SelectedDiffsGroupInfo GetSelectedDiffsGroupInfo();
        void SaveRevisionAs();
        void Diff();
        void DiffInNewWindow();
        void History();
        void Annotate();
        void CopyFilePath(bool relativePath);
        void RevertChanges();
        void Undelete();
        void UndeleteToSpecifiedPaths();
    }

    public class SelectedDiffsGroupInfo
    {
        public int SelectedItemsCount { get; private set; }
        public bool IsAnyDirectorySelected { get; private set; }
        public bool AreAllDeleted { get; private set; }
        public bool IsAnyDeleted { get; private set; }
        public bool HasWorkspace { get; private set; }

        public static SelectedDiffsGroupInfo BuildFromSelectedNodes(
            List<ClientDiffInfo> selectedNodes, bool bHasWorkspace)
        {
            List<Difference> diffs = selectedNodes.Select(node => node.DiffWithMount.Difference).ToList();

            SelectedDiffsGroupInfo result = new SelectedDiffsGroupInfo();
            result.SelectedItemsCount = diffs.Count;
            result.IsAnyDirectorySelected = diffs.Any(diff => diff.IsDirectory);
            result.AreAllDeleted = diffs.Count > 0 && diffs.All(diff => diff.DiffType == DifferenceType.Deleted);
            result.IsAnyDeleted = diffs.Any(diff => diff.DiffType == DifferenceType.Deleted);
            result.HasWorkspace = bHasWorkspace;
            return result;
        }
    }

    public static class DiffTreeViewMenuUpdater
    {
        public static DiffTreeViewMenuOperations GetAvailableMenuOperations(SelectedDiffsGroupInfo info)
        {
            DiffTreeViewMenuOperations result = DiffTreeViewMenuOperations.None;
            bool bIsSingleFile = info.SelectedItemsCount == 1 && !info.IsAnyDirectorySelected;

            if (bIsSingleFile)
                result |= DiffTreeViewMenuOperations.Diff | DiffTreeViewMenuOperations.DiffInNewWindow;

            if (bIsSingleFile && !info.IsAnyDeleted)
                result |= DiffTreeViewMenuOperations.Annotate;

            if (!info.HasWorkspace || info.SelectedItemsCount == 0)
                return result;

            if (info.SelectedItemsCount == 1)
                result |= DiffTreeViewMenuOperations.History;

            if (info.AreAllDeleted)
                result |= DiffTreeViewMenuOperations.Undelete | DiffTreeViewMenuOperations.UndeleteToSpecifiedPath;

            return result | DiffTreeViewMenuOperations.CopyFilePath;
        }
    }
}
