// Stand-in for Gluon's workspace update: the workspace's loaded files with no local change brought to its branch head
// from the local store, then the explorer refreshed.
using System;
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.CM.Common;
using Codice.LocalStore;
using PlasticGui;
using PlasticGui.Gluon;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    public static class UpdateExplorerOperation
    {
        public interface IModelOperations
        {
            void Refresh();
        }

        public static void UpdateExplorerTree(
            WorkspaceInfo wkInfo,
            IRefreshView viewHost,
            IModelOperations model,
            IProgressControls progressControls,
            GuiMessage.IGuiMessage guiMessage,
            IUpdateProgress updateProgress,
            IUpdateReport updateReport,
            GuiHelpEvents guiHelpEvents,
            IWorkspaceModeNotificationUpdater workspaceModeNotificationUpdater,
            GuiHelp guiHelp,
            IHelpPanel helpPanel,
            IIncomingChangesUpdater incomingChangesUpdater,
            Action afterUpdateAction)
        {
            guiHelpEvents?.AddGuiEvent("explorer-update", DateTime.Now);
            progressControls.ShowProgress("Updating the workspace...");

            try
            {
                UpdateToBranchHead(Store.Open(), wkInfo);
            }
            catch (Exception e)
            {
                progressControls.HideProgress();
                guiMessage.ShowError(e.Message);
                return;
            }

            progressControls.HideProgress();
            model.Refresh();
            viewHost?.RefreshView(ViewType.PendingChangesView);
            incomingChangesUpdater?.Update(DateTime.Now);
            afterUpdateAction?.Invoke();
        }

        static void UpdateToBranchHead(Store store, WorkspaceInfo wkInfo)
        {
            store.UpdatePaths(wkInfo, new List<string> { wkInfo.ClientPath });
        }
    }
}
