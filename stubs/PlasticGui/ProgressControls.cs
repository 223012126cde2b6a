// Stand-in for PlasticGui: what an operation reports its progress and outcome to.
namespace PlasticGui
{
    public interface IProgressControls
    {
        void ShowProgress(string message);
        void HideProgress();
        void ShowError(string message);
        void ShowNotification(string message);
        void ShowWarning(string message);
        void ShowSuccess(string message);
    }

    public interface IPlasticDialogCloser
    {
        void CloseDialog();
    }
}
