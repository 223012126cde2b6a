// Stand-in for the version-control server's removed items: the files each changeset deleted (not moved), with the
// content they had before.
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;

namespace Codice.LocalStore
{
    public partial class Store
    {
        public List<RemovedRealizationInfo> GetRemovedItems(RepositorySpec repSpec)
        {
            RepositoryData rep = GetRepository(repSpec);
            List<RemovedRealizationInfo> result = new List<RemovedRealizationInfo>();

            foreach (ChangesetInfo cset in rep.Changesets.Where(cset => cset.ParentId >= 0))
            {
                Dictionary<string, long> tree = rep.Trees[cset.ChangesetId];
                HashSet<long> kept = new HashSet<long>(tree.Values);

                foreach (KeyValuePair<string, long> entry in rep.Trees[cset.ParentId])
                {
                    if (!tree.ContainsKey(entry.Key) && !kept.Contains(entry.Value))
                        result.Add(ToRemovedItem(rep.Revisions.First(rev => rev.Id == entry.Value), cset, entry.Key));
                }
            }

            return result;
        }

        static RemovedRealizationInfo ToRemovedItem(RevisionInfo rev, ChangesetInfo cset, string path)
        {
            RemovedRealizationInfo result = ToRemovedRealization(cset);
            result.Id = rev.Id;
            result.GUID = rev.GUID;
            result.CmPath = path;
            return result;
        }
    }
}
