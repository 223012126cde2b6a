// Stand-in for PlasticGui's branches list query: the branches of a workspace's repository in the local store.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using Codice.LocalStore;

namespace PlasticGui.WorkspaceWindow.BranchesList
{
    public static class GetBranchesList
    {
        public static ClassifiedBranchesList ForWorkspace(WorkspaceInfo wkInfo)
        {
            Store store = Store.Open();
            RepositorySpec repSpec = store.GetRepositorySpec(wkInfo);
            List<BranchInfo> branches = store.GetBranches(repSpec);

            Dictionary<long, DateTime> lastChanges = branches.ToDictionary(
                branch => branch.Id,
                branch => store.GetChangeset(repSpec, branch.Changeset).UtcTimeStamp);

            return new ClassifiedBranchesList(branches, lastChanges);
        }
    }
}
