// Stand-in for the client library API: the queries of the query views ("find shelves", with date conditions) run on
// the workspace's repository in the local store, the current user and a path's repository.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.LocalStore;

using PlasticGui.WorkspaceWindow.QueryViews;

namespace PlasticGui
{
    public partial interface IPlasticAPI
    {
        QueryResult FindQuery(WorkspaceInfo wkInfo, string query);
        ResolvedUser GetCurrentUser(string server);
        RepositoryInfo GetRootRepositoryInfo(string path);
    }

    public partial class PlasticAPI
    {
        QueryResult IPlasticAPI.FindQuery(WorkspaceInfo wkInfo, string query)
        {
            if (mRemovedQuery.IsMatch(query))
                return FindRemoved(wkInfo, query);

            if (mBranchesKeyword.IsMatch(query))
                return FindBranches(wkInfo, query);

            if (mChangesetsKeyword.IsMatch(query))
                return FindChangesets(wkInfo, query);

            Match match = mShelvesQuery.Match(query);

            if (!match.Success)
                throw new ArgumentException(string.Format(UNSUPPORTED_QUERY, query));

            Store store = Store.Open();
            RepositoryInfo repInfo = GetRepositoryInfo(store, wkInfo);

            List<RepObjectInfo> shelves = store.GetShelves(repInfo.GetRepSpec())
                .Where(shelve => MatchesDates(shelve, match.Groups["condition"].Captures))
                .Cast<RepObjectInfo>()
                .ToList();

            return new QueryResult(new RepositoryInfo[] { repInfo }, new List<RepObjectInfo>[] { shelves });
        }

        ResolvedUser IPlasticAPI.GetCurrentUser(string server)
        {
            string name = UserInfo.Get().GetCurrentUserName(server);
            return new ResolvedUser(new SEID(name, false, null), name);
        }

        RepositoryInfo IPlasticAPI.GetRootRepositoryInfo(string path)
        {
            Store store = Store.Open();
            return GetRepositoryInfo(store, store.GetWorkspaceFromPath(path));
        }

        static RepositoryInfo GetRepositoryInfo(Store store, WorkspaceInfo wkInfo)
        {
            RepositorySpec repSpec = store.GetRepositorySpec(wkInfo);
            return store.GetRepositories().First(repInfo => repInfo.Name == repSpec.Name);
        }

        static bool MatchesDates(RepObjectInfo repObject, CaptureCollection conditions)
        {
            foreach (Capture condition in conditions)
            {
                Match parts = mDateCondition.Match(condition.Value);
                DateTime date = DateTime.ParseExact(
                    parts.Groups["date"].Value, QueryConstants.DATE_FORMAT, CultureInfo.InvariantCulture);

                bool bMatches = parts.Groups["op"].Value == ">=" ?
                    repObject.LocalTimeStamp >= date :
                    repObject.LocalTimeStamp < date.AddDays(1);

                if (!bMatches)
                    return false;
            }

            return true;
        }

        static readonly Regex mShelvesQuery = new Regex(
            @"^\s*find\s+shelves?(\s+where\s+(?<condition>" + DATE_CONDITION +
            @")(\s+and\s+(?<condition>" + DATE_CONDITION + @"))*)?\s*$",
            RegexOptions.IgnoreCase);
        static readonly Regex mBranchesKeyword = new Regex(@"^\s*find\s+branch", RegexOptions.IgnoreCase);
        static readonly Regex mDateCondition = new Regex(@"(?<op>[<>]=)\s*'(?<date>[\d-]+)'");

        const string DATE_CONDITION = @"date\s*[<>]=\s*'[\d-]+'";
        const string UNSUPPORTED_QUERY =
            "The query '{0}' is not supported: use find shelves [where date >= 'yyyy-mm-dd' [and date <= ...]].";
    }
}
