// Stand-in for the layout filters of the client library: the branches a list is filtered by, and a branch of the filter list.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands.LayoutFilters
{
    public class BranchFilter : IListFilter<BranchFilterModel>
    {
        public List<Guid> BranchGuids { get; }
        public List<string> BranchNames { get; }
        public string FilterName { get; set; }

        public BranchFilter(List<Guid> branchGuids, List<string> branchNames, string filterName)
        {
            BranchGuids = branchGuids;
            BranchNames = branchNames;
            FilterName = filterName;
        }

        public bool Contains(BranchFilterModel model)
        {
            return Contains(model.Guid);
        }

        public bool Contains(Guid branchGuid)
        {
            return BranchGuids.Contains(branchGuid);
        }

        public List<long> GetBranchIds(List<BranchInfo> branches)
        {
            return branches.Where(branch => Contains(branch.GUID)).Select(branch => branch.Id).ToList();
        }

        public void UpdateBranchNames(List<BranchInfo> branches)
        {
            for (int i = 0; i < BranchGuids.Count; i++)
            {
                BranchInfo branch = branches.FirstOrDefault(candidate => candidate.GUID == BranchGuids[i]);

                if (branch != null)
                    BranchNames[i] = branch.Name;
            }
        }
    }

    public class BranchFilterModel : IListFilterModel<BranchFilterModel>
    {
        public Guid Guid { get { return mBranch.GUID; } }
        public long BranchId { get { return mBranch.Id; } }
        public string Id { get { return mBranch.GUID.ToString(); } }
        public string FullName { get { return mBranch.Name; } }
        public string DisplayName { get { return mBranch.Name.Substring(mBranch.Name.LastIndexOf('/') + 1); } }
        public bool IsCurrent { get; private set; }
        public bool IsSelected { get; set; } = true;

        public static List<BranchFilterModel> ToModel(List<BranchInfo> branches, BranchInfo workingBranch)
        {
            return branches.Select(branch => new BranchFilterModel(branch)
            {
                IsCurrent = branch.Equals(workingBranch)
            }).ToList();
        }

        public static List<BranchFilterModel> ToModel(
            Dictionary<BranchInfo, ChangesetInfo> branchesAndChangesets, BranchInfo workingBranch)
        {
            return ToModel(branchesAndChangesets.Keys.ToList(), workingBranch);
        }

        public static BranchFilterModel ToModel(BranchInfo workingBranch)
        {
            return workingBranch == null ? null : new BranchFilterModel(workingBranch) { IsCurrent = true };
        }

        public void UpdateCurrent(BranchFilterModel current)
        {
            IsCurrent = current != null && current.Id == Id;
        }

        public int CompareTo(BranchFilterModel other)
        {
            return string.Compare(FullName, other.FullName, StringComparison.OrdinalIgnoreCase);
        }

        BranchFilterModel(BranchInfo branch)
        {
            mBranch = branch;
        }

        readonly BranchInfo mBranch;
    }
}
