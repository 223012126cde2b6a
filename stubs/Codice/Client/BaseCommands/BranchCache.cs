// Stand-in for the Codice client's branch cache: a branch of a repository by its id, read from the local store.
using System.Linq;

using Codice.CM.Common;
using Codice.LocalStore;

namespace Codice.Client.BaseCommands
{
    public static class BranchCache
    {
        public static BranchInfo GetBranch(RepositoryInfo repInfo, long branchId)
        {
            return Store.Open().GetObjects(repInfo.GetRepSpec(), new long[] { branchId })
                .OfType<BranchInfo>()
                .First();
        }
    }
}
