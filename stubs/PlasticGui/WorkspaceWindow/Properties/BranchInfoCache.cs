// Stand-in for PlasticGui's branch cache: the branches of a repository by id, read from the local store; names queued to load are kept.
using System.Collections.Concurrent;
using System.Linq;

using Codice.CM.Common;
using Codice.LocalStore;

namespace PlasticGui.WorkspaceWindow
{
    public static class BranchInfoCache
    {
        public static BranchInfo GetBranch(RepositorySpec repSpec, long branchId)
        {
            return Store.Open().GetObjects(repSpec, new long[] { branchId })
                .OfType<BranchInfo>()
                .First();
        }

        public static string GetProtectedBranchName(RepositorySpec repSpec, long branchId)
        {
            string result;

            if (mLoadedNames.TryGetValue(Key(repSpec, branchId), out result))
                return result;

            return GetBranch(repSpec, branchId).Name;
        }

        public static void QueueBranchToLoad(RepositorySpec repSpec, long branchId)
        {
            mLoadedNames.GetOrAdd(Key(repSpec, branchId), key => GetBranch(repSpec, branchId).Name);
        }

        static string Key(RepositorySpec repSpec, long branchId)
        {
            return string.Format("{0}#{1}", repSpec, branchId);
        }

        static readonly ConcurrentDictionary<string, string> mLoadedNames =
            new ConcurrentDictionary<string, string>();
    }
}
