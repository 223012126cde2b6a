// Stand-in for GluonGui's search of files: the text of the search results' columns, the item's name and its
// container folder.
using PlasticGui;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Search
{
    public static class SearchResultsInfoView
    {
        public static string GetColumnText(ConfigurationTreeSearchResult result, string columnName)
        {
            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.SearchContainerFolderColumn))
                return result.Parameters[0];

            return result.Name;
        }
    }
}
