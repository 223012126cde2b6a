/*
 * Chooses the revisions a history list should select initially. The target is the explicitly
 * selected revision id unless it is -1, and otherwise the loaded revision id. Every revision with
 * that id is returned; if none matches, the first revision is returned, or an empty list when the
 * history has none.
 */
using System.Linq;
using System.Collections.Generic;

using Codice.CM.Common;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.History;

namespace PlasticAvalonia.WorkspaceWindow.Views.History
{
    internal static class InitialSelection
    {
        internal static List<RepObjectInfo> Get(
            HistoryRevisionList list,
            long selectedRevisionId,
            long loadedRevisionId)
        {
            // With selected -1 and loaded 42, this searches for 42; with selected 7, loaded is
            // ignored.
            long revisionToSelect = selectedRevisionId != -1 ? selectedRevisionId : loadedRevisionId;

            List<RepObjectInfo> historyList = list.GetRevisions();

            List<RepObjectInfo> result = new List<RepObjectInfo>(list.GetRevisions()
                .Where(r => IsSelectedRevisionId(revisionToSelect, r)));

            if (result.Count > 0)
                return result;

            return
                historyList.Count > 0 ?
                    new List<RepObjectInfo> { historyList[0] } : result;
        }

        static bool IsSelectedRevisionId(
            long selectedRevisionId,
            RepObjectInfo r)
        {
            // Entries that are not HistoryRevision instances never match.
            HistoryRevision revision = r as HistoryRevision;
            return revision != null && revision.Id == selectedRevisionId;
        }
    }
}
