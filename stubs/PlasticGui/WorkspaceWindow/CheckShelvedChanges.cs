// Stand-in for the GUI logic library's shelved changes notification: what shows or hides it for a workspace, and
// the discard of the shelve it tells about (deleted from the store, the notification hidden, the views told).
using System;

using Codice.CM.Common;
using Codice.LocalStore;

namespace PlasticGui.WorkspaceWindow
{
    public interface IViewSwitcher
    {
    }
}

namespace PlasticGui.WorkspaceWindow.CheckShelvedChanges
{
    public interface IUpdateShelvedChangesNotification
    {
        void Show(WorkspaceInfo wkInfo, RepositorySpec repSpec, ChangesetInfo shelveInfo);
        void Hide(WorkspaceInfo wkInfo);
    }

    public static class ShelvedChangesNotificationPanelOperations
    {
        public static void DiscardShelvedChanges(
            WorkspaceInfo wkInfo,
            ChangesetInfo shelveInfo,
            IUpdateShelvedChangesNotification notification,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IViewSwitcher viewSwitcher,
            IRefreshView refreshView)
        {
            Store store = Store.Open();
            store.DeleteShelve(store.GetRepositorySpec(wkInfo), shelveInfo.ChangesetId);

            notification.Hide(wkInfo);
            shelvedChangesUpdater?.Update(DateTime.Now);
            refreshView?.RefreshView(ViewType.ShelvesView);
        }
    }
}
