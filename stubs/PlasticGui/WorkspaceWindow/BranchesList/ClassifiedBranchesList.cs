// Stand-in for PlasticGui's branches list: a repository's branches as the main branch, the recent ones (the last changed) and the others by name, each section shown while the filter matches some.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.BranchesList
{
    public class ClassifiedBranchesList
    {
        public BranchInfo MainBranch { get { return mMainBranch; } }
        public List<BranchInfo> SecondaryBranches { get { return Matching(mRecentBranches); } }
        public List<BranchInfo> OtherBranches { get { return Matching(mOtherBranches); } }

        public bool IsMainBranchVisible { get { return mMainBranch != null && Matches(mMainBranch); } }
        public bool AreSecondaryBranchesVisible { get { return SecondaryBranches.Count > 0; } }
        public bool AreOtherBranchesVisible { get { return OtherBranches.Count > 0; } }

        public ClassifiedBranchesList(List<BranchInfo> branches, Dictionary<long, DateTime> lastChanges)
        {
            mMainBranch = branches.FirstOrDefault(branch => branch.IsMainBranch());

            List<BranchInfo> secondary = branches.Where(branch => !branch.IsMainBranch()).ToList();

            mRecentBranches = secondary
                .OrderByDescending(branch => lastChanges[branch.Id])
                .Take(RECENT_COUNT)
                .ToList();

            mOtherBranches = secondary
                .Except(mRecentBranches)
                .OrderBy(branch => branch.Name)
                .ToList();
        }

        public void ApplyFilter(Filter filter)
        {
            mFilter = filter;
        }

        List<BranchInfo> Matching(List<BranchInfo> branches)
        {
            return branches.Where(Matches).ToList();
        }

        bool Matches(BranchInfo branch)
        {
            return mFilter == null || mFilter.IsEmpty || mFilter.MatchFull(branch.Name);
        }

        Filter mFilter;

        readonly BranchInfo mMainBranch;
        readonly List<BranchInfo> mRecentBranches;
        readonly List<BranchInfo> mOtherBranches;

        const int RECENT_COUNT = 5;
    }
}
