// Stand-in for PlasticGui's workspace mode notification: now and then, and when asked, checks whether the workspace folder is on disk and tells the panel to show that the workspace needs an update when it is not.
using System.IO;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow
{
    public class WorkspaceModeNotificationUpdater : WorkspaceUpdater, IWorkspaceModeNotificationUpdater
    {
        public interface IWorkspaceModeNotificationPanel
        {
            void ShowNotification();
            void HideNotification();
        }

        public static WorkspaceModeNotificationUpdater BuildForGluon(
            WorkspaceInfo wkInfo, IWorkspaceModeNotificationPanel panel, IPlasticTimerBuilder timerBuilder)
        {
            return new WorkspaceModeNotificationUpdater(wkInfo, panel, timerBuilder);
        }

        WorkspaceModeNotificationUpdater(
            WorkspaceInfo wkInfo, IWorkspaceModeNotificationPanel panel, IPlasticTimerBuilder timerBuilder)
            : base(wkInfo, timerBuilder)
        {
            mPanel = panel;
        }

        protected override void CheckWorkspace(WorkspaceInfo wkInfo)
        {
            if (!Directory.Exists(wkInfo.ClientPath))
            {
                mPanel.ShowNotification();
                return;
            }

            mPanel.HideNotification();
        }

        readonly IWorkspaceModeNotificationPanel mPanel;
    }
}
