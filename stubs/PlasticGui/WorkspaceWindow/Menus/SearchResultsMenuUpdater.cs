// Stand-in for PlasticGui's menus: the operations the search results' menu offers for the selected results.
using System;

using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Search;

namespace PlasticGui.WorkspaceWindow.Menus
{
    [Flags]
    public enum SearchResultsMenuOperations
    {
        None = 0,
        Checkin = 1,
        Checkout = 2,
        LockAndCheckout = 4,
        UndoCheckout = 8,
        UndoChanges = 16,
        Update = 32
    }

    public static class SearchResultsMenuUpdater
    {
        public static SearchResultsMenuOperations GetAvailableMenuOperations(SelectedSearchResultsInfo info)
        {
            SearchResultsMenuOperations result = SearchResultsMenuOperations.None;

            if (info.IsAnyChangedSelected || info.IsAnyPrivateSelected)
                result |= SearchResultsMenuOperations.Checkin;

            if (info.IsAnyControlledSelected)
                result |= SearchResultsMenuOperations.Checkout |
                    SearchResultsMenuOperations.LockAndCheckout | SearchResultsMenuOperations.Update;

            if (info.IsAnyChangedSelected || info.IsAnyCheckedOutSelected)
                result |= SearchResultsMenuOperations.UndoCheckout | SearchResultsMenuOperations.UndoChanges;

            return result;
        }
    }
}
