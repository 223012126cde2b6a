// Stand-in for PlasticGui's notification bar updater: the cloud organization's help actions come from the web REST API, which is not rebuilt, so the bar is told to show no actions for the open workspace.
using System;

using Codice.CM.Common;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;

namespace PlasticGui.WorkspaceWindow.NotificationBar
{
    public class NotificationBarUpdater : IDisposable
    {
        public class NotificationBarConfig
        {
        }

        public NotificationBarUpdater(
            INotificationBar notificationBar,
            IPlasticWebRestApi restApi,
            IPlasticTimerBuilder timerBuilder,
            NotificationBarConfig config,
            string application,
            string version,
            string platform)
        {
            mNotificationBar = notificationBar;
            mTimer = timerBuilder.Get(INTERVAL_MS, Update);
        }

        public void Start()
        {
            mTimer.Start();
        }

        public void SetWorkspace(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
            Update();
        }

        public void Dispose()
        {
            mTimer.Stop();
        }

        void Update()
        {
            if (mWkInfo == null)
                return;

            mNotificationBar.CleanActions();
        }

        WorkspaceInfo mWkInfo;
        readonly INotificationBar mNotificationBar;
        readonly IPlasticTimer mTimer;

        const int INTERVAL_MS = 300000;
    }
}
