// Stand-in for PlasticGui's query views: the users and branches of a query result, the workspace's branch, and the
// display filters (date, user, branch) applied to the rows, reset by a query of the user's own (not a date filter's).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Codice.CM.Common;
using Codice.Client.BaseCommands.LayoutFilters;
using Codice.Client.Common;
using Codice.LocalStore;

using PlasticGui.WorkspaceWindow.Configuration;

namespace PlasticGui.WorkspaceWindow.QueryViews
{
    public static class QueryViewsOperations
    {
        public static bool ShouldResetDisplayFilters(string query, string defaultQuery, ViewFilters filters)
        {
            return HasFilters(filters) && mDateConditions.Replace(query, string.Empty) != defaultQuery;
        }

        public static List<ResolvedUser> ResolveUsers(QueryResult queryResult)
        {
            return queryResult.Result
                .SelectMany((objects, i) => objects.Select(obj => new ResolvedUser(
                    new SEID(obj.Owner, false, null),
                    Plastic.API.GetUserName(queryResult.RepInfos[i].Server, obj.Owner))))
                .DistinctBy(user => user.User)
                .ToList();
        }

        public static void UpdateFilterUserNames(
            WorkspaceUIConfiguration config, UserFilter userFilter, List<ResolvedUser> users)
        {
            if (userFilter == null)
                return;

            for (int i = 0; i < userFilter.Seids.Count; i++)
            {
                ResolvedUser user = users.FirstOrDefault(candidate => candidate.User.Equals(userFilter.Seids[i]));

                if (user != null)
                    userFilter.UserNames[i] = user.Name;
            }
        }

        public static List<BranchInfo> LoadBranchesFromQueryResult(QueryResult queryResult)
        {
            Store store = Store.Open();

            return queryResult.Result
                .SelectMany((objects, i) => store.GetObjects(
                    queryResult.RepInfos[i].GetRepSpec(),
                    objects.OfType<ChangesetInfo>().Select(changeset => changeset.BranchId).ToArray()))
                .OfType<BranchInfo>()
                .ToList();
        }

        public static WorkingObjectInfo CalculateWorkingObject(WorkspaceInfo wkInfo)
        {
            return new WorkingObjectInfo(Store.Open().GetWorkingBranch(wkInfo));
        }

        public static bool IsWorkingBranchFilter(BranchFilter branchFilter)
        {
            return branchFilter != null && branchFilter.FilterName ==
                PlasticLocalization.GetString(PlasticLocalization.Name.FilterByWorkingBranch);
        }

        public static List<object> FilterObjects(List<object> objects, List<BranchInfo> branches, ViewFilters filters)
        {
            if (filters == null)
                return objects;

            return objects.Where(obj => IsShown(RepObjectInfoView.GetRepObjectInfo(obj), branches, filters)).ToList();
        }

        static bool IsShown(RepObjectInfo repObject, List<BranchInfo> branches, ViewFilters filters)
        {
            SEID owner = new SEID(repObject.Owner, false, null);

            if (filters.UserFilter != null && !filters.UserFilter.Seids.Contains(owner))
                return false;

            if (filters.BranchFilter != null && !IsOnBranch(repObject as ChangesetInfo, branches, filters.BranchFilter))
                return false;

            return filters.DateFilter == null || IsInDates(repObject.LocalTimeStamp, filters.DateFilter);
        }

        static bool IsOnBranch(ChangesetInfo changeset, List<BranchInfo> branches, BranchFilter branchFilter)
        {
            BranchInfo branch = branches.FirstOrDefault(candidate => candidate.Id == changeset?.BranchId);

            return branch != null && branchFilter.BranchGuids.Contains(branch.GUID);
        }

        static bool IsInDates(DateTime localTime, DateFilter dateFilter)
        {
            if (localTime < dateFilter.StartDate)
                return false;

            return !dateFilter.EndDateEnabled || localTime <= CalculateSinceTime.AdjustToEndDate(dateFilter.EndDate);
        }

        static bool HasFilters(ViewFilters filters)
        {
            return filters != null &&
                (filters.DateFilter != null || filters.BranchFilter != null || filters.UserFilter != null);
        }

        static readonly Regex mDateConditions = new Regex(
            @"\s+where\s+date\s*>=\s*'[\d-]+'(\s+and\s+date\s*<=\s*'[\d-]+')?\s*$");
    }
}
