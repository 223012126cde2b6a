// Stand-in for PlasticGui's diff logic: the differences between two changesets of the local store (or made by a
// whole branch), the items added, changed and deleted, and moved (a deleted item whose content was added at another
// path).
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Mount;
using Codice.LocalStore;

namespace PlasticGui.Diff
{
    public interface IGetDifferences
    {
        List<ClientDiff> ForBranch(RepositorySpec repSpec, BranchInfo branch);
        List<ClientDiff> ForChangesets(RepositorySpec repSpec, ChangesetInfo srcChangeset, ChangesetInfo dstChangeset);
    }

    public class GetDifferences : IGetDifferences
    {
        public List<ClientDiff> ForBranch(RepositorySpec repSpec, BranchInfo branch)
        {
            List<ChangesetInfo> changesets = Store.Open().GetBranchChangesets(repSpec, branch.Id);

            if (changesets.Count == 0)
                return new List<ClientDiff>();

            ChangesetInfo parent = new ChangesetInfo { ChangesetId = changesets[0].ParentId };
            return ForChangesets(repSpec, parent, changesets[changesets.Count - 1]);
        }

        public List<ClientDiff> ForChangesets(
            RepositorySpec repSpec, ChangesetInfo srcChangeset, ChangesetInfo dstChangeset)
        {
            long baseId = dstChangeset == null ? srcChangeset.ParentId : srcChangeset.ChangesetId;
            long targetId = dstChangeset == null ? srcChangeset.ChangesetId : dstChangeset.ChangesetId;

            Store store = Store.Open();
            Dictionary<string, RevisionInfo> before = baseId < 0 ?
                new Dictionary<string, RevisionInfo>() : store.GetRevisions(repSpec, baseId);
            Dictionary<string, RevisionInfo> after = store.GetRevisions(repSpec, targetId);

            return ForRevisions(repSpec, before, after);
        }

        public List<ClientDiff> ForRevisions(
            RepositorySpec repSpec, Dictionary<string, RevisionInfo> before, Dictionary<string, RevisionInfo> after)
        {
            MountPointWithPath mount = new MountPointWithPath(new MountPoint(repSpec, "/"));

            return Compare(before, after)
                .Select(diff => new ClientDiff(new DiffWithMount(mount, diff)))
                .ToList();
        }

        static List<Difference> Compare(
            Dictionary<string, RevisionInfo> before, Dictionary<string, RevisionInfo> after)
        {
            List<Difference> added = after.Where(entry => !before.ContainsKey(entry.Key))
                .Select(entry => new Difference(DifferenceType.Added, entry.Key, null, entry.Value, null))
                .ToList();
            List<Difference> deleted = before.Where(entry => !after.ContainsKey(entry.Key))
                .Select(entry => new Difference(DifferenceType.Deleted, entry.Key, null, entry.Value, entry.Value))
                .ToList();

            List<Difference> result = after
                .Where(entry => before.ContainsKey(entry.Key) && before[entry.Key].Id != entry.Value.Id)
                .Select(entry => new Difference(
                    DifferenceType.Changed, entry.Key, entry.Key, entry.Value, before[entry.Key]))
                .ToList();

            result.AddRange(ExtractMoves(added, deleted));
            result.AddRange(added);
            result.AddRange(deleted);
            return result;
        }

        static List<Difference> ExtractMoves(List<Difference> added, List<Difference> deleted)
        {
            List<Difference> result = new List<Difference>();

            foreach (Difference deletedDiff in deleted.ToList())
            {
                Difference addedDiff = added.FirstOrDefault(diff => diff.RevInfo.Hash == deletedDiff.Base.Hash);

                if (addedDiff == null)
                    continue;

                added.Remove(addedDiff);
                deleted.Remove(deletedDiff);
                result.Add(new Difference(
                    DifferenceType.Moved, addedDiff.Path, deletedDiff.Path, addedDiff.RevInfo, deletedDiff.Base));
            }

            return result;
        }
    }
}
