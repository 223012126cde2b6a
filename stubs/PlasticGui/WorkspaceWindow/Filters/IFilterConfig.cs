// Stand-in for PlasticGui's filters: where a view keeps its current filter and the saved filters of a kind.
using System.Collections.Generic;

using PlasticGui.WorkspaceWindow.Configuration;

namespace PlasticGui.WorkspaceWindow.Filters
{
    public interface IFilterConfig<TFilter>
    {
        void SetWorkspaceUIConfiguration(WorkspaceUIConfiguration config);
        TFilter GetCurrentFilter();
        void SetCurrentFilter(TFilter filter);
        void RenameCurrentFilter(string newName);
        void SaveFilter(TFilter filter);
        void RemoveSavedFilter(TFilter filter);
        void RenameSavedFilter(TFilter filter, string newName);
        List<TFilter> GetSavedFilters();
    }

    public interface IFiltersPanel
    {
    }
}
