// Stand-in for the client library API: the "find removed" query of the undelete view (the items the workspace's
// repository deleted, by owner 'me' and since a date) and whether a server is a cloud one.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

using Codice.CM.Common;
using Codice.LocalStore;

using PlasticGui.Gluon.Undelete;
using PlasticGui.WorkspaceWindow.QueryViews;

namespace PlasticGui
{
    public partial interface IPlasticAPI
    {
        bool IsCloud(string server);
    }

    public partial class PlasticAPI
    {
        bool IPlasticAPI.IsCloud(string server)
        {
            return server != null && server.EndsWith(CLOUD_SUFFIX, StringComparison.OrdinalIgnoreCase);
        }

        QueryResult FindRemoved(WorkspaceInfo wkInfo, string query)
        {
            Store store = Store.Open();
            RepositoryInfo repInfo = GetRepositoryInfo(store, wkInfo);
            string owner = ((IPlasticAPI)this).GetCurrentUser(repInfo.Server).Name;
            DateTime? since = DeletedItems.GetDateTimeFromDefaultQuery(query);
            bool bOnlyMine = DeletedItems.GetOwnerFromDefaultQuery(query) == PlasticLocalization.Name.UndeleteOwner;

            List<RepObjectInfo> removed = store.GetRemovedItems(repInfo.GetRepSpec())
                .Where(item => !bOnlyMine || item.Owner == owner)
                .Where(item => !since.HasValue || item.LocalTimeStamp >= since.Value)
                .Cast<RepObjectInfo>()
                .ToList();

            return new QueryResult(new RepositoryInfo[] { repInfo }, new List<RepObjectInfo>[] { removed });
        }

        static readonly Regex mRemovedQuery = new Regex(
            @"^\s*find\s+removed(\s+where\s+(owner\s*=\s*'me'|date\s*>=\s*'[\d-]+')" +
            @"(\s+and\s+(owner\s*=\s*'me'|date\s*>=\s*'[\d-]+'))*)?\s*$",
            RegexOptions.IgnoreCase);

        const string CLOUD_SUFFIX = "@cloud";
    }
}
