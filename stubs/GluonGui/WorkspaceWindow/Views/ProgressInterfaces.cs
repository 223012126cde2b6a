// Stand-in for GluonGui's operation progress: what an update and a check-in report their progress to while they run.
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

namespace GluonGui.WorkspaceWindow.Views.Checkin.Operations
{
    public interface ICheckinProgress
    {
        void ShowProgress();
        void RefreshProgress(CheckinProgressData progress);
        void EndProgress();
    }
}
