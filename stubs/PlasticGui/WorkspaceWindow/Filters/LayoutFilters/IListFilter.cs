// Stand-in for the layout filters of the client library: a named filter, and a filter that keeps some items of a list.
using System;

namespace Codice.Client.BaseCommands.LayoutFilters
{
    public interface IFilter
    {
        string FilterName { get; set; }
    }

    public interface IListFilter<TModel> : IFilter
    {
        bool Contains(TModel model);
    }

    public interface IListFilterModel<TModel> : IComparable<TModel>
    {
        string Id { get; }
        string FullName { get; }
        string DisplayName { get; }
        bool IsCurrent { get; }
        bool IsSelected { get; set; }

        void UpdateCurrent(TModel current);
    }
}
