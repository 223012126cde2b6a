// Stand-in for PlasticGui's shelves view: the menu operations that a selection of shelves allows.
using System;

namespace PlasticGui.WorkspaceWindow.QueryViews.Shelves
{
    [Flags]
    public enum ShelveMenuOperations
    {
        None = 0,
        ApplyToWs = 1,
        Switch = ApplyToWs,
        Delete = 2
    }

    public static class ShelveMenuUpdater
    {
        public static ShelveMenuOperations GetAvailableMenuOperations(int selectedCount)
        {
            if (selectedCount == 0)
                return ShelveMenuOperations.None;

            if (selectedCount == 1)
                return ShelveMenuOperations.ApplyToWs | ShelveMenuOperations.Delete;

            return ShelveMenuOperations.Delete;
        }
    }
}
