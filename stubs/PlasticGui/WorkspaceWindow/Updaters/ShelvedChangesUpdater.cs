// Stand-in for PlasticGui's shelved changes updater: now and then, and when asked, looks in the local store for the shelve kept for the workspace's branch by a switch and tells the notification panel.
using System;

using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Common.Threading;
using Codice.LocalStore;

using PlasticGui.SwitchAndShelve;
using PlasticGui.WorkspaceWindow;

namespace Codice.Client.BaseCommands
{
    public class BaseCommandsImpl
    {
        public ChangesetInfo GetKeptShelve(WorkspaceInfo wkInfo)
        {
            Store store = Store.Open();
            BranchInfo branch = store.GetWorkingBranch(wkInfo);
            return SwitchAndShelveOperation.FindKeptShelve(store, wkInfo, branch.Name);
        }
    }
}

namespace PlasticGui.WorkspaceWindow.CheckShelvedChanges
{
    public class CalculateShelvedChanges
    {
        public CalculateShelvedChanges(BaseCommandsImpl baseCommands)
        {
            mBaseCommands = baseCommands;
        }

        public void Calculate(WorkspaceInfo wkInfo, IUpdateShelvedChangesNotification notification)
        {
            ChangesetInfo shelve = mBaseCommands.GetKeptShelve(wkInfo);
            if (shelve == null)
            {
                notification.Hide(wkInfo);
                return;
            }

            notification.Show(wkInfo, Store.Open().GetRepositorySpec(wkInfo), shelve);
        }

        readonly BaseCommandsImpl mBaseCommands;
    }

    public class ShelvedChangesUpdater : WorkspaceUpdater, IShelvedChangesUpdater
    {
        public ShelvedChangesUpdater(
            WorkspaceInfo wkInfo,
            IPlasticTimerBuilder timerBuilder,
            IRefreshView refreshView,
            CalculateShelvedChanges calculateShelvedChanges,
            IUpdateShelvedChangesNotification notification)
            : base(wkInfo, timerBuilder)
        {
            mRefreshView = refreshView;
            mCalculateShelvedChanges = calculateShelvedChanges;
            mNotification = notification;
        }

        void IShelvedChangesUpdater.Update(DateTime time)
        {
            AutoUpdate();
        }

        protected override void CheckWorkspace(WorkspaceInfo wkInfo)
        {
            mCalculateShelvedChanges.Calculate(wkInfo, mNotification);
            mRefreshView?.RefreshView(ViewType.ShelvesView);
        }

        readonly IRefreshView mRefreshView;
        readonly CalculateShelvedChanges mCalculateShelvedChanges;
        readonly IUpdateShelvedChangesNotification mNotification;
    }
}
