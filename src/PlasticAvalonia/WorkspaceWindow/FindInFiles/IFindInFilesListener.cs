/*
 * Callbacks for the search button, closing the results panel and picking a search result.
 */
using PlasticGui.WorkspaceWindow.FindInFiles;

namespace PlasticAvalonia.WorkspaceWindow.FindInFiles
{
    internal interface IFindInFilesListener
    {
        void OnFindInFilesButton();
        void OnCloseResultsPanel();
        void OnSelectSearchResult(FindInFileResult findInFileResult);
    }
}
