// Stand-in for PlasticGui's refreshable view: a view that reloads its data when asked.
namespace PlasticGui
{
    public interface IRefreshableView
    {
        void Refresh();
    }
}
