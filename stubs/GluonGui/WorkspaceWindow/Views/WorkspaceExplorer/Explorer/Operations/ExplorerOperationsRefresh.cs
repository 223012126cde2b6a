// Stand-in for GluonGui's workspace explorer operations: the views refreshed after an operation changed the workspace.
using System;

using PlasticGui;
using PlasticGui.WorkspaceWindow;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Operations
{
    internal static class ExplorerOperationsRefresh
    {
        internal static void Run(
            IRefreshView viewHost,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            Action afterOperation)
        {
            viewHost?.RefreshView(ViewType.WorkspaceExplorerView);
            viewHost?.RefreshView(ViewType.PendingChangesView);
            pendingChangesUpdater?.Update(DateTime.Now);
            incomingChangesUpdater?.Update(DateTime.Now);
            afterOperation?.Invoke();
        }
    }
}
