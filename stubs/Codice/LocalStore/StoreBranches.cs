// Stand-in for the version-control server: the branches of a repository, each child named under its parent and
// starting at the parent's head or at a given changeset, and their merge requests.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;

namespace Codice.LocalStore
{
    public partial class Store
    {
        public List<BranchInfo> GetBranches(RepositorySpec repSpec)
        {
            return GetRepository(repSpec).Branches.ToList();
        }

        public BranchInfo CreateBranch(
            RepositorySpec repSpec, string parentName, string name, string comment, long changesetId = -1)
        {
            RepositoryData rep = GetRepository(repSpec);
            string fullName = parentName + "/" + name;

            if (rep.Branches.Any(branch => branch.Name == fullName))
                throw new InvalidOperationException(
                    string.Format("The branch '{0}' already exists.", fullName));

            BranchInfo result = NewObject(rep, new BranchInfo());
            result.Name = fullName;
            result.Comment = comment;
            result.Changeset = changesetId >= 0 ?
                changesetId : rep.Branches.First(branch => branch.Name == parentName).Changeset;

            rep.Branches.Add(result);
            Save();
            return result;
        }

        public List<MergeRequestInfo> GetMergeRequests(RepositorySpec repSpec, long branchId)
        {
            return GetRepository(repSpec).MergeRequests.Where(request => request.BranchId == branchId).ToList();
        }
    }
}
