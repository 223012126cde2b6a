// Stand-in for PlasticGui's history list: an item's revisions, moves and removals, the newest first.
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.History
{
    public class HistoryRevisionList
    {
        public HistoryRevisionList(List<RepObjectInfo> revisions)
        {
            mRevisions = revisions.OrderByDescending(revision => revision.UtcTimeStamp).ToList();
        }

        public List<RepObjectInfo> GetRevisions()
        {
            return mRevisions;
        }

        readonly List<RepObjectInfo> mRevisions;
    }
}
