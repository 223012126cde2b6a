// Stand-in for the version-control server's shelve contents: the tree of a shelve (its parent changeset's tree with
// the shelved files changed, added or removed) and its files' content, so that a shelve diffs like a changeset.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;

namespace Codice.LocalStore
{
    public partial class Store
    {
        bool TryGetShelve(RepositorySpec repSpec, long shelveId, out ShelveData shelve)
        {
            shelve = shelveId < 0 ?
                GetRepository(repSpec).Shelves.FirstOrDefault(data => data.Info.ChangesetId == shelveId) : null;
            return shelve != null;
        }

        Dictionary<string, RevisionInfo> GetShelveRevisions(RepositorySpec repSpec, ShelveData shelve)
        {
            Dictionary<string, RevisionInfo> result = GetRevisions(repSpec, shelve.Info.ParentId);

            foreach (KeyValuePair<string, string> change in shelve.Changes)
            {
                RevisionInfo previous;
                result.TryGetValue(change.Key, out previous);
                result.Remove(change.Key);

                if (change.Value != null)
                    result[change.Key] = ToShelvedRevision(shelve.Info, change.Key, change.Value, previous);
            }

            return result;
        }

        static RevisionInfo ToShelvedRevision(ChangesetInfo shelve, string path, string hash, RevisionInfo previous)
        {
            return new RevisionInfo
            {
                Id = -Math.Abs(HashCode.Combine(shelve.ChangesetId, path)),
                ItemId = previous?.ItemId ?? -1,
                ParentId = previous?.Id ?? -1,
                Changeset = shelve.ChangesetId,
                BranchId = shelve.BranchId,
                Owner = shelve.Owner,
                Hash = hash
            };
        }
    }
}
