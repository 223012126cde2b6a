// Stand-in for PlasticGui's query views: a view refreshed by its query that selects an object after, and the text of its filter box.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.QueryViews
{
    public interface IQueryRefreshableView
    {
        void RefreshAndSelect(RepObjectInfo objectToSelect);
    }

    public interface IGetFilterText
    {
        string Get();
        void Clear();
    }
}
