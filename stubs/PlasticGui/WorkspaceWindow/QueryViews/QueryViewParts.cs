// Stand-in for PlasticGui's query views: what a query view's logic asks of its view (repository, query, table filter).
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.QueryViews
{
    public interface IGetRepositorySpec
    {
        RepositorySpec Get();
    }

    public interface IGetQueryText
    {
        string Get();
    }

    public interface IGetFilter
    {
        Filter Get();
        void Clear();
    }
}
