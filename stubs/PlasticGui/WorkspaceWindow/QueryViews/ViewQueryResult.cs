// Stand-in for PlasticGui's query views: the rows of a query result, tagged with their repository if there are several.
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.QueryViews
{
    public static class ViewQueryResult
    {
        public class ExtendedRepObjectInfo
        {
            public RepositorySpec RepSpec { get; }
            public RepObjectInfo RepObjectInfo { get; }

            public ExtendedRepObjectInfo(RepositorySpec repSpec, RepObjectInfo repObjectInfo)
            {
                RepSpec = repSpec;
                RepObjectInfo = repObjectInfo;
            }
        }

        public static List<object> BuildRepObjectInfos(QueryResult queryResult)
        {
            return queryResult.Result.SelectMany(objects => objects).Cast<object>().ToList();
        }

        public static List<object> BuildExtendedRepObjectInfos(QueryResult queryResult)
        {
            return queryResult.Result
                .SelectMany((objects, i) => objects.Select(obj =>
                    (object)new ExtendedRepObjectInfo(queryResult.RepInfos[i].GetRepSpec(), obj)))
                .ToList();
        }
    }
}
