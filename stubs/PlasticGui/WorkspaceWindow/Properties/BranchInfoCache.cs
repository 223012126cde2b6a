// Stand-in for PlasticGui's branch cache: the branches of a repository by id, read from the local store.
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
            return GetBranch(repSpec, branchId).Name;
        }
    }
}
