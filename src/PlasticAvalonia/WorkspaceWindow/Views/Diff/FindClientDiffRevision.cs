/*
 * Matches a revision by id, and also by item id unless -1 is passed. A null revision never
 * matches.
 */
using Codice.CM.Common;

namespace PlasticAvalonia.WorkspaceWindow.Views.Diff
{
    internal static partial class FindClientDiff
    {
        static bool CompareRevisionInfo(
            RevisionInfo revInfo, RepId repId, long itemId, long revisionId)
        {
            if (revInfo == null || revInfo.Id != revisionId)
                return false;

            return itemId == -1 || revInfo.ItemId == itemId;
        }
    }
}
