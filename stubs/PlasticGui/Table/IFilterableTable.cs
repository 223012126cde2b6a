// Stand-in for PlasticGui: a table that a filter entry filters.
namespace PlasticGui
{
    public interface IFilterableTable
    {
        void ApplyFilter(Filter filter);
    }
}
