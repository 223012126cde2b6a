// Stand-in for PlasticGui's query views: the panel a view's logic loads a query into.
namespace PlasticGui.WorkspaceWindow.QueryViews.Branches
{
    public interface IQueryPanel
    {
        void LoadQuery(string query);
    }
}
