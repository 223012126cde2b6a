// Stand-in for the client library API: the "find branch" query (on the workspace's repository or on one named with
// "on repository 'name@server'", with date conditions) run on the local store; hidden branches are not supported.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Codice.CM.Common;
using Codice.LocalStore;

using PlasticGui.WorkspaceWindow.QueryViews;

namespace PlasticGui
{
    public partial class PlasticAPI
    {
        static QueryResult FindBranches(WorkspaceInfo wkInfo, string query)
        {
            if (mHiddenCondition.IsMatch(query))
                throw new CmException(HIDDEN_NOT_SUPPORTED_KEY, HIDDEN_NOT_SUPPORTED);

            Match match = mBranchesQuery.Match(query);

            if (!match.Success)
                throw new ArgumentException(string.Format(UNSUPPORTED_QUERY, query));

            Store store = Store.Open();
            RepositoryInfo repInfo = match.Groups["rep"].Success ?
                FindRepository(store, match.Groups["rep"].Value) :
                GetRepositoryInfo(store, wkInfo);

            List<RepObjectInfo> branches = store.GetBranches(repInfo.GetRepSpec())
                .Where(branch => MatchesDates(branch, match.Groups["condition"].Captures))
                .Cast<RepObjectInfo>()
                .ToList();

            return new QueryResult(new RepositoryInfo[] { repInfo }, new List<RepObjectInfo>[] { branches });
        }

        static RepositoryInfo FindRepository(Store store, string repSpec)
        {
            string name = repSpec.Split('@')[0];
            RepositoryInfo result = store.GetRepositories().FirstOrDefault(repInfo => repInfo.Name == name);

            if (result == null)
                throw new ArgumentException(string.Format("The repository '{0}' does not exist.", repSpec));

            return result;
        }

        static readonly Regex mBranchesQuery = new Regex(
            @"^\s*find\s+branch(es)?(\s+on\s+repositor(y|ies)\s+'(?<rep>[^']+)')?" +
            @"(\s+where\s+(?<condition>" + DATE_CONDITION + @")(\s+and\s+(?<condition>" + DATE_CONDITION + @"))*)?\s*$",
            RegexOptions.IgnoreCase);
        static readonly Regex mHiddenCondition = new Regex(@"\bhidden\b", RegexOptions.IgnoreCase);

        const string HIDDEN_NOT_SUPPORTED_KEY = "HIDE_UNHIDE_BRANCH_NOT_SUPPORTED";
        const string HIDDEN_NOT_SUPPORTED = "The server does not support hidden branches.";
    }
}
