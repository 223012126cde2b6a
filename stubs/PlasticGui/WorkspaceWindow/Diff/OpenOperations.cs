// Stand-in for PlasticGui's open operations: the open menu's operations a selection allows and the user's "open with"
// programs (the OpenWith section of guiclient.conf).
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

using PlasticGui.WorkspaceWindow.Diff;

namespace PlasticGui.WorkspaceWindow.Open
{
    [System.Flags]
    public enum OpenMenuOperations
    {
        None = 0,
        Open = 1 << 0,
        OpenWith = 1 << 1,
        OpenWithCustom = 1 << 2,
        OpenInExplorer = 1 << 3
    }

    public interface IOpenMenuOperations
    {
        void Open();
        void OpenWith();
        void OpenWithCustom(string exePath, string args);
        void OpenInExplorer();
    }

    public class OpenWithProgram
    {
        public string Header { get; set; }
        public string Path { get; set; }
        public string Arguments { get; set; }
        public string Shortcut { get; set; }
    }

    public static class OpenWithDataStore
    {
        public static IList<OpenWithProgram> GetOpenWithOptions()
        {
            return PlasticGuiConfig.ReadSection(SECTION)?.Deserialize<List<OpenWithProgram>>() ??
                new List<OpenWithProgram>();
        }

        const string SECTION = "OpenWith";
    }

    public static class GetOpenMenuOperations
    {
        public static OpenMenuOperations ForDiffView(SelectedDiffsGroupInfo info)
        {
            if (info.SelectedItemsCount == 0 || info.IsAnyDirectorySelected)
                return OpenMenuOperations.None;

            return OpenMenuOperations.Open | OpenMenuOperations.OpenWith | OpenMenuOperations.OpenWithCustom;
        }

        public static OpenMenuOperations ForPendingChangesView(PendingChanges.SelectedChangesGroupInfo info)
        {
            if (info.SelectedCount == 0 || info.SelectedChanges.Any(change => change.IsDirectory ||
                    change.Type == Codice.Client.BaseCommands.ChangeType.Deleted))
                return OpenMenuOperations.None;

            return OpenMenuOperations.Open | OpenMenuOperations.OpenWith | OpenMenuOperations.OpenWithCustom;
        }

        public static OpenMenuOperations ForSearchResultsDialog(
            GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Search.SelectedSearchResultsInfo info)
        {
            if (info.SelectedItemsCount == 0 || info.IsAnyDirectorySelected)
                return OpenMenuOperations.None;

            return OpenMenuOperations.Open | OpenMenuOperations.OpenWith | OpenMenuOperations.OpenWithCustom;
        }

        public static OpenMenuOperations ForExplorerView(Items.SelectedPathsGroupInfo info)
        {
            if (info.SelectedCount == 0)
                return OpenMenuOperations.None;

            if (info.IsAnyDirectorySelected)
                return OpenMenuOperations.OpenInExplorer;

            return OpenMenuOperations.Open | OpenMenuOperations.OpenWith |
                OpenMenuOperations.OpenWithCustom | OpenMenuOperations.OpenInExplorer;
        }

        public static OpenMenuOperations ForHistoryView(History.SelectedHistoryGroupInfo info)
        {
            if (info.SelectedCount != 1 || info.SelectedRevisionsCount != 1)
                return OpenMenuOperations.None;

            return OpenMenuOperations.Open | OpenMenuOperations.OpenWith | OpenMenuOperations.OpenWithCustom;
        }
    }
}
