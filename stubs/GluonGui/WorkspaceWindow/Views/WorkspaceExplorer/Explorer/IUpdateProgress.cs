// Stand-in for GluonGui's workspace explorer: what shows the progress of an update of the workspace.
using Codice.Client.BaseCommands;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    public interface IUpdateProgress
    {
        void ShowNoCancelableProgress();
        void ShowCancelableProgress();
        void RefreshProgress(UpdateProgress updateProgress, UpdateProgressData updateProgressData);
        void EndProgress();
    }
}
