// Stand-in for PlasticGui's new-version logic. Downloading a new version needs the web service, which is not
// rebuilt; so automatic upgrade is supported nowhere and a download is never started.
namespace PlasticGui.NewVersion
{
    public class DownloadTask
    {
        public static DownloadTask Get()
        {
            return new DownloadTask();
        }
    }

    public class NewVersionNotificationLogic : INewVersionNotify
    {
        public interface IApplicationCloser
        {
            bool Close();
        }

        public enum AppToStartAfterUpgrade
        {
            Plastic,
            Gluon
        }

        public NewVersionNotificationLogic(
            IPushNotification pushNotification,
            IDownloadNewVersionBar downloadNewVersionBar,
            IApplicationCloser applicationCloser,
            NewVersionUpdater.INewVersionUpdater newVersionUpdater,
            AppToStartAfterUpgrade appToStartAfterUpgrade,
            DownloadTask downloadTask)
        {
            mPushNotification = pushNotification;
            mDownloadNewVersionBar = downloadNewVersionBar;
            mNewVersionUpdater = newVersionUpdater;
            mDownloadNewVersionBar?.SetNewVersionNotificationLogic(this);
            mNewVersionUpdater.RegisterNotify(this);
        }

        public void Dispose()
        {
            mNewVersionUpdater.UnregisterNotify(this);
        }

        void INewVersionNotify.OnNewVersion(
            Codice.Client.Common.WebApi.Responses.NewVersionResponse newVersion, bool isNewVersionDownloaded)
        {
            if (newVersion == null)
            {
                mPushNotification.Hide();
                return;
            }

            mPushNotification.ShowForUpdate();
        }

        readonly IPushNotification mPushNotification;
        readonly IDownloadNewVersionBar mDownloadNewVersionBar;
        readonly NewVersionUpdater.INewVersionUpdater mNewVersionUpdater;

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
