// Stand-in for PlasticGui's branch cache: the branches of a repository by id, read from the local store; the names of
// the branches queued to load are kept for the views that show many items.
using System.Collections.Concurrent;
using System.Linq;

using Codice.Client.Common;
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
            return GetBranch(repSpec, branchId).Name;
        }

        public static void QueueBranchToLoad(RepositorySpec repSpec, long branchId)
        {
            GetLoadedBranchName(repSpec, branchId);
        }

        public static string GetLoadedBranchName(RepositorySpec repSpec, long branchId)
        {
            return mLoadedNames.GetOrAdd(
                string.Format("{0}|{1}|{2}", ClientConfigFolder.Get(), repSpec, branchId),
                key => GetProtectedBranchName(repSpec, branchId));
        }

        static readonly ConcurrentDictionary<string, string> mLoadedNames =
            new ConcurrentDictionary<string, string>();
    }
}
