// Stand-in for PlasticGui's query views: the queries the views build from their filters.
using Codice.Client.BaseCommands.LayoutFilters;

namespace PlasticGui.WorkspaceWindow.QueryViews
{
    public static class QueryConstants
    {
        public static string BuildQueryFromDateFilter(string query, DateFilter dateFilter)
        {
            string result = string.Format(SINCE_CONDITION, query, dateFilter.StartDate.ToString(DATE_FORMAT));

            if (!dateFilter.EndDateEnabled)
                return result;

            return string.Format(UNTIL_CONDITION, result, dateFilter.EndDate.ToString(DATE_FORMAT));
        }

        public static string BuildBranchesQuery(DateFilter dateFilter, bool bShowHiddenBranches)
        {
            string query = bShowHiddenBranches ? BuildHiddenBranchesQuery() : BRANCHES_QUERY;

            return dateFilter == null ? query : BuildQueryFromDateFilter(query, dateFilter);
        }

        public static string BuildChangesetsQuery(DateFilter dateFilter, bool bShowHiddenChangesets)
        {
            return dateFilter == null ? CHANGESETS_QUERY : BuildQueryFromDateFilter(CHANGESETS_QUERY, dateFilter);
        }

        public static string BuildHiddenBranchesQuery()
        {
            return BRANCHES_QUERY + " where hidden";
        }

        internal const string DATE_FORMAT = "yyyy-MM-dd";

        const string BRANCHES_QUERY = "find branch";
        const string CHANGESETS_QUERY = "find changeset";
        const string SINCE_CONDITION = "{0} where date >= '{1}'";
        const string UNTIL_CONDITION = "{0} and date <= '{1}'";
    }
}
