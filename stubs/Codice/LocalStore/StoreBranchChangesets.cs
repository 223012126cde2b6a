// Stand-in for the version-control server's changesets of a branch, oldest first.
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;

namespace Codice.LocalStore
{
    public partial class Store
    {
        public List<ChangesetInfo> GetBranchChangesets(RepositorySpec repSpec, long branchId)
        {
            return GetRepository(repSpec).Changesets
                .Where(cset => cset.BranchId == branchId)
                .OrderBy(cset => cset.ChangesetId)
                .ToList();
        }
    }
}
