// Stand-in for PlasticGui's new-version logic. Downloading a new version needs the web service, which is not
// rebuilt; so automatic upgrade is supported nowhere and a download is never started.
namespace PlasticGui.NewVersion
{
    public class NewVersionNotificationLogic
    {
        public interface IDownloadNewVersionBar
        {
            bool IsVisible { get; set; }
            void ShowError(string text);
            void UpdateProgressText(string progressText, bool isFinishedDownloading);
            void UpdateProgressPercentage(int progressPercentage);
            void ShowRestartAndUpgradeButton();
            void Reset();
            void SetNewVersionNotificationLogic(NewVersionNotificationLogic newVersionNotificationLogic);
        }

        public interface IPushNotification
        {
            void ShowForUpdate();
            void ShowForInstall(System.Action installNewVersionAction);
            void Hide();
            void NotifyDownloadNewVersionStarted();
        }

        public static bool IsAutoUpgradeSupported()
        {
            return false;
        }

        public void CancelDownload()
        {
        }

        public void RestartAndUpgrade()
        {
        }

        public void DownloadNewVersion()
        {
        }
    }
}
