// Stand-in for PlasticGui's query views: the queries run in each view of a workspace, newest first, and the user's
// default query, kept in the ViewQueries section of guiclient.conf.
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.QueryViews
{
    public class ViewQueryStorer
    {
        public class ViewQueries
        {
            public string DefaultQuery { get; set; }
            public List<string> History { get; set; } = new List<string>();
        }

        public static ViewQueryStorer Get(WorkspaceInfo wkInfo)
        {
            return new ViewQueryStorer(wkInfo);
        }

        public void AddQuery(ViewType viewType, string query)
        {
            if (string.IsNullOrEmpty(query))
                return;

            Update(viewType, queries =>
            {
                queries.History.Remove(query);
                queries.History.Insert(0, query);
            });
        }

        public string[] GetQueriesOrderedByDate(ViewType viewType)
        {
            return Read(viewType).History.ToArray();
        }

        public string GetDefaultQuery(ViewType viewType)
        {
            return Read(viewType).DefaultQuery ?? GetBuiltInQuery(viewType);
        }

        public void SetDefaultQuery(ViewType viewType, string query)
        {
            Update(viewType, queries => queries.DefaultQuery = query);
        }

        public string Reset(ViewType viewType)
        {
            Update(viewType, queries => queries.DefaultQuery = null);
            return GetBuiltInQuery(viewType);
        }

        public void ClearHistory(ViewType viewType)
        {
            Update(viewType, queries => queries.History.Clear());
        }

        ViewQueryStorer(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
        }

        ViewQueries Read(ViewType viewType)
        {
            return ReadSection()[mWkInfo.Id]?[viewType.ToString()]?.Deserialize<ViewQueries>() ?? new ViewQueries();
        }

        void Update(ViewType viewType, Action<ViewQueries> change)
        {
            ViewQueries queries = Read(viewType);
            change(queries);

            JsonObject section = ReadSection();
            JsonObject workspace = section[mWkInfo.Id] as JsonObject ?? new JsonObject();
            workspace[viewType.ToString()] = JsonSerializer.SerializeToNode(queries);
            section[mWkInfo.Id] = workspace.DeepClone();

            PlasticGuiConfig.WriteSection(SECTION, section);
        }

        static JsonObject ReadSection()
        {
            return PlasticGuiConfig.ReadSection(SECTION) as JsonObject ?? new JsonObject();
        }

        static string GetBuiltInQuery(ViewType viewType)
        {
            string result;
            return mBuiltInQueries.TryGetValue(viewType, out result) ? result : string.Empty;
        }

        readonly WorkspaceInfo mWkInfo;

        static readonly Dictionary<ViewType, string> mBuiltInQueries = new Dictionary<ViewType, string>
        {
            { ViewType.ShelveQueryView, "find shelves" },
            { ViewType.ChangesetView, "find changeset" },
            { ViewType.UndeleteView, "find removed where owner = 'me'" }
        };

        const string SECTION = "ViewQueries";
    }
}
