// Stand-in for GluonGui's search of files: what the selected search results are (directories, private items,
// loaded files changed on disk or not, checked out by the user), from which the menu tells the operations it offers.
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Common.GameUI;
using Codice.CM.Common;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Search
{
    public class SelectedSearchResultsInfo
    {
        public int SelectedItemsCount { get; private set; }
        public bool IsAnyDirectorySelected { get; private set; }
        public bool IsAnyPrivateSelected { get; private set; }
        public bool IsAnyControlledSelected { get; private set; }
        public bool IsAnyChangedSelected { get; private set; }
        public bool IsAnyCheckedOutSelected { get; private set; }

        public static SelectedSearchResultsInfo Build(
            WorkspaceInfo wkInfo, List<ConfigurationTreeSearchResult> selectedResults)
        {
            StatusLoader statusLoader = new StatusLoader(wkInfo);
            SelectedSearchResultsInfo result = new SelectedSearchResultsInfo();

            result.SelectedItemsCount = selectedResults.Count;
            result.IsAnyDirectorySelected = selectedResults.Any(r => r.IsDirectory);
            result.IsAnyPrivateSelected = selectedResults.Any(r => r.Node is PrivateConfigurationTreeNode);
            result.IsAnyControlledSelected = selectedResults.Any(
                r => r.Node.IsLoaded && !(r.Node is PrivateConfigurationTreeNode));
            result.IsAnyChangedSelected = selectedResults.Any(r => r.Node.IsLoaded && statusLoader.IsChanged(r.Node));
            result.IsAnyCheckedOutSelected = selectedResults.Any(r => statusLoader.IsCheckedOut(r.Node));
            return result;
        }
    }

    public interface ISearchResultsMenuOperations
    {
        SelectedSearchResultsInfo GetSelectedSearchResultsInfo();
        void Checkin();
        void Checkout();
        void LockAndCheckout();
        void UndoCheckout();
        void UndoChanges();
        void Update();
    }
}
