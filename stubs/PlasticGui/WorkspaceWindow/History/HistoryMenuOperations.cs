// Stand-in for PlasticGui's history view logic: the operations of the history menu and the ones a selection of
// revisions, moves and removals allows.
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.History
{
    [System.Flags]
    public enum HistoryMenuOperations
    {
        None = 0,
        SaveRevisionAs = 1 << 0,
        SaveRevision = SaveRevisionAs,
        DiffWithPrevious = 1 << 1,
        DiffSelectedRevisions = 1 << 2,
        DiffChangeset = 1 << 3,
        Revert = 1 << 4,
        RevertToChangeset = Revert
    }

    public interface IHistoryViewMenuOperations
    {
        SelectedHistoryGroupInfo GetSelectedHistoryGroupInfo();
        void SaveRevisionAs();
        void DiffWithPrevious();
        void DiffSelectedRevisions();
        void DiffChangeset();
        void RevertToThisRevision();
    }

    public class SelectedHistoryGroupInfo
    {
        public int SelectedCount { get; set; }
        public int SelectedRevisionsCount { get; set; }
        public bool IsLoadedRevisionSelected { get; set; }

        public static SelectedHistoryGroupInfo BuildFromSelection(
            List<RepObjectInfo> selectedObjects,
            List<HistoryRevision> selectedRevisions,
            long loadedRevisionId,
            bool isTextFile)
        {
            SelectedHistoryGroupInfo result = new SelectedHistoryGroupInfo();
            result.SelectedCount = selectedObjects.Count;
            result.SelectedRevisionsCount = selectedRevisions.Count;
            result.IsLoadedRevisionSelected = selectedRevisions.Any(rev => rev.Id == loadedRevisionId);
            return result;
        }
    }

    public static class HistoryMenuUpdater
    {
        public static HistoryMenuOperations GetAvailableMenuOperations(SelectedHistoryGroupInfo info)
        {
            HistoryMenuOperations result = HistoryMenuOperations.None;

            if (info.SelectedCount == 1)
                result |= HistoryMenuOperations.DiffChangeset;

            if (info.SelectedCount != info.SelectedRevisionsCount)
                return result;

            if (info.SelectedRevisionsCount == 1)
                result |= HistoryMenuOperations.SaveRevisionAs | HistoryMenuOperations.DiffWithPrevious;

            if (info.SelectedRevisionsCount == 1 && !info.IsLoadedRevisionSelected)
                result |= HistoryMenuOperations.Revert;

            if (info.SelectedRevisionsCount == 2)
                result |= HistoryMenuOperations.DiffSelectedRevisions;

            return result;
        }
    }
}
