// Stand-in for the version-control server's revisions: the content of a revision and the line of revisions an item
// went through up to one of them.
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;

namespace Codice.LocalStore
{
    public partial class Store
    {
        public byte[] GetRevisionContent(RepositorySpec repSpec, long revisionId)
        {
            return ReadBlob(GetRepository(repSpec).Revisions.First(rev => rev.Id == revisionId));
        }

        public List<HistoryRevision> GetRevisionAncestry(RepositorySpec repSpec, long itemId, long revisionId)
        {
            Dictionary<long, HistoryRevision> revisions = GetItemHistory(repSpec, itemId)
                .OfType<HistoryRevision>()
                .ToDictionary(rev => rev.Id);
            List<HistoryRevision> result = new List<HistoryRevision>();

            for (long id = revisionId; revisions.ContainsKey(id); id = revisions[id].ParentRevisionId)
                result.Insert(0, revisions[id]);

            return result;
        }
    }
}
