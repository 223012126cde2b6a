// Stand-in for Gluon's workspace configuration: the ticked items loaded and the unticked ones unloaded from the local
// store, then the explorer back out of configuration mode.
using System;

using Codice.Client.Common;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Gluon;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Configuration
{
    public static class ApplyConfigurationUIOperation
    {
        public static void ApplyConfiguration(
            WorkspaceInfo wkInfo,
            IRefreshView viewHost,
            ConfigurationTreeModel model,
            IWorkspaceExplorerView workspaceExplorerView,
            IProgressControls progressControls,
            GuiMessage.IGuiMessage guiMessage,
            IUpdateProgress updateProgress,
            IUpdateReport updateReport,
            GuiHelp guiHelp,
            IHelpPanel helpPanel,
            IIncomingChangesUpdater incomingChangesUpdater)
        {
            try
            {
                model.ApplyConfiguration();
            }
            catch (Exception e)
            {
                progressControls.HideProgress();
                guiMessage.ShowError(e.Message);
                return;
            }

            workspaceExplorerView.ExitConfigurationMode();
            viewHost?.RefreshView(ViewType.PendingChangesView);
            incomingChangesUpdater?.Update(DateTime.Now);
        }
    }
}
