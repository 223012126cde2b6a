// Stand-in for the client library API: the "find changeset" query (with date conditions) run on the workspace's
// repository in the local store, newest first, each changeset with its branch name; the local store hides no branch.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Codice.CM.Common;
using Codice.LocalStore;

using PlasticGui.WorkspaceWindow.QueryViews;
using PlasticGui.WorkspaceWindow.QueryViews.Changesets;

namespace PlasticGui
{
    public partial class PlasticAPI
    {
        static QueryResult FindChangesets(WorkspaceInfo wkInfo, string query)
        {
            Store store = Store.Open();
            RepositoryInfo repInfo = GetRepositoryInfo(store, wkInfo);
            RepositorySpec repSpec = repInfo.GetRepSpec();
            CaptureCollection conditions = mChangesetsQuery.Match(query).Groups["condition"].Captures;

            List<RepObjectInfo> changesets = store.GetBranches(repSpec)
                .SelectMany(branch => store.GetBranchChangesets(repSpec, branch.BranchId)
                    .Select(changeset => ChangesetExtendedInfo.From(changeset, branch.Name)))
                .Where(changeset => MatchesDates(changeset, conditions))
                .OrderByDescending(changeset => changeset.ChangesetId)
                .Cast<RepObjectInfo>()
                .ToList();

            return new QueryResult(new RepositoryInfo[] { repInfo }, new List<RepObjectInfo>[] { changesets });
        }

        static readonly Regex mChangesetsKeyword = new Regex(@"^\s*find\s+changesets?\b", RegexOptions.IgnoreCase);
        static readonly Regex mChangesetsQuery = new Regex(
            @"^\s*find\s+changesets?(\s+(where|and)\s+(?<condition>date\s*[<>]=\s*'[\d-]+'))*", RegexOptions.IgnoreCase);
    }
}
