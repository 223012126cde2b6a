// Stand-in for PlasticGui: a view that loads again what it shows.
namespace PlasticGui
{
    public interface IRefreshableView
    {
        void Refresh();
    }
}
