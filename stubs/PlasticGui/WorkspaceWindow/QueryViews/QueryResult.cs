// Stand-in for PlasticGui's query views: the objects a query found, one list per repository.
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.QueryViews
{
    public class QueryResult
    {
        public RepositoryInfo[] RepInfos { get; }
        public List<RepObjectInfo>[] Result { get; }

        public QueryResult(RepositoryInfo[] repInfos, List<RepObjectInfo>[] result)
        {
            RepInfos = repInfos;
            Result = result;
        }
    }
}
