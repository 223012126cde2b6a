// Stand-in for GluonGui's check-in view operations on the local store: check in (releasing the user's locks unless
// kept; changes in conflict with the branch head listed in the conflicts dialog, whose OK checks in the others) or
// shelve the chosen changes (with the folders they need, refused on conflicts with the branch head or locks of another
// user; then the shelved or the other changes undone as the shelve undo setting says), undo changes back to the loaded
// revisions (the user's locks released), the changes checked in or undone taken out of their changelists, check out
// (make files writable and lock them as the explorer does), delete private files, and the comments kept per workspace.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.CM.Common.Checkin.Partial;
using Codice.LocalStore;

using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.PendingChanges;

using GluonGui.Dialog;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Operations;

namespace GluonGui.WorkspaceWindow.Views.Checkin.Operations
{
    public delegate void SuccessOperationDelegateForCreatedChangeset(RepositorySpec repSpec, long createdChangesetId);

    public partial class CheckinUIOperation
    {
        public CheckinUIOperation(
            WorkspaceInfo wkInfo,
            IRefreshView refreshView,
            IProgressControls progressControls,
            GuiMessage.IGuiMessage guiMessage,
            ICheckinConflictsDialog conflictsDialog,
            DependenciesHandler.IDependenciesDialog dependenciesDialog,
            ICheckinView checkinView,
            ICheckinProgress checkinProgress,
            IToolLauncher mergeLauncher,
            IPendingChangesUpdater pendingChangesUpdater)
        {
            mWkInfo = wkInfo;
            mRefreshView = refreshView;
            mProgressControls = progressControls;
            mConflictsDialog = conflictsDialog;
            mDependenciesDialog = dependenciesDialog;
            mCheckinView = checkinView;
            mPendingChangesUpdater = pendingChangesUpdater;
        }

        public void Checkin(
            List<ChangeInfo> changes,
            List<ChangeInfo> dependenciesCandidates,
            string comment,
            bool bKeepItemsLocked,
            bool bShelve,
            Action openShelvesOptions,
            object extendedInfo,
            object checkinListener,
            SuccessOperationDelegateForCreatedChangeset successDelegate)
        {
            try
            {
                if (!DependenciesHandler.AddDependencies(mWkInfo, changes, dependenciesCandidates, mDependenciesDialog))
                    return;

                if (!bShelve && !LeaveOutConflicts(changes))
                    return;

                Store store = Store.Open();
                List<string> paths = CheckinPaths.Get(changes);
                string user = Plastic.API.GetCurrentUser(store.GetRepositorySpec(mWkInfo).Server).Name;
                ChangesetInfo created = bShelve ?
                    store.CreateShelve(mWkInfo, user, paths, comment) :
                    store.Checkin(mWkInfo, paths, comment, user, bKeepItemsLocked);

                if (bShelve)
                    UndoAfterShelve(changes);
                else
                    ChangeLists.RemovePaths(mWkInfo, changes.Select(change => change.Path).ToList());

                mCheckinView.ClearComments();
                mCheckinView.CollapseWarningMessagePanel();
                mPendingChangesUpdater?.Update(DateTime.Now);
                mRefreshView?.RefreshView(ViewType.CheckinView);
                mRefreshView?.RefreshView(ViewType.WorkspaceExplorerView);
                successDelegate?.Invoke(store.GetRepositorySpec(mWkInfo), created.ChangesetId);
            }
            catch (Exception ex)
            {
                mProgressControls.ShowError(ex.Message);
            }
        }

        void UndoAfterShelve(List<ChangeInfo> shelved)
        {
            UndoShelveBehavior behavior = PlasticGuiConfig.Get().Configuration.ShelvingUndoBehavior;

            if (behavior == UndoShelveBehavior.None)
                return;

            List<ChangeInfo> changes = behavior == UndoShelveBehavior.UndoShelveProcessedItemsOnly ? shelved :
                GetStatus.ForWorkspace(mWkInfo, GetStatus.DefaultOptions(), PendingChangesOptions.GetMovedMatchingOptions())
                    .Changes.Where(change => !shelved.Any(item => item.Path == change.Path)).ToList();

            new UndoUIOperation(mWkInfo, null, null, mProgressControls, null, null)
                .Undo(changes, new List<ChangeInfo>(), null, null);
        }

        bool LeaveOutConflicts(List<ChangeInfo> changes)
        {
            List<CheckinConflict> conflicts = CheckinConflict.Get(mWkInfo, changes);

            if (conflicts.Count == 0)
                return true;

            if (mConflictsDialog.Show(conflicts,
                    PlasticLocalization.Name.CheckinConflictsDialogTitle,
                    PlasticLocalization.Name.ChangesTheBranchHeadChangedStayPendingTheOthersAreCheckedInMessage,
                    PlasticLocalization.Name.CheckinButton) != Result.Ok)
                return false;

            changes.RemoveAll(change => conflicts.Any(conflict => conflict.Change == change));
            return changes.Count > 0;
        }

        readonly WorkspaceInfo mWkInfo;
        readonly IRefreshView mRefreshView;
        readonly IProgressControls mProgressControls;
        readonly ICheckinConflictsDialog mConflictsDialog;
        readonly DependenciesHandler.IDependenciesDialog mDependenciesDialog;
        readonly ICheckinView mCheckinView;
        readonly IPendingChangesUpdater mPendingChangesUpdater;
    }

    public class UndoUIOperation
    {
        public UndoUIOperation(
            WorkspaceInfo wkInfo,
            IRefreshView refreshView,
            DependenciesHandler.IDependenciesDialog dependenciesDialog,
            IProgressControls progressControls,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater)
        {
            mWkInfo = wkInfo;
            mRefreshView = refreshView;
            mDependenciesDialog = dependenciesDialog;
            mProgressControls = progressControls;
            mPendingChangesUpdater = pendingChangesUpdater;
        }

        public void Undo(
            List<ChangeInfo> changes,
            List<ChangeInfo> dependenciesCandidates,
            object extendedInfo,
            Action successDelegate)
        {
            try
            {
                if (!DependenciesHandler.AddDependencies(mWkInfo, changes, dependenciesCandidates, mDependenciesDialog))
                    return;

                foreach (ChangeInfo change in changes.Where(ChangeInfoType.IsControlled))
                    UndoChange(change);

                ChangeLists.RemovePaths(mWkInfo,
                    changes.Where(ChangeInfoType.IsControlled).Select(change => change.Path).ToList());

                mPendingChangesUpdater?.Update(DateTime.Now);
                mRefreshView?.RefreshView(ViewType.WorkspaceExplorerView);
                successDelegate?.Invoke();
            }
            catch (Exception ex)
            {
                mProgressControls.ShowError(ex.Message);
            }
        }

        void UndoChange(ChangeInfo change)
        {
            if (change.Type == ChangeType.Moved && File.Exists(change.Path))
                File.Delete(change.Path);

            string path = change.OldPath ?? change.Path;
            Store store = Store.Open();
            string serverPath = "/" + Path.GetRelativePath(mWkInfo.ClientPath, path).Replace('\\', '/');

            if (change.Type == ChangeType.Added)
            {
                store.SetAddedPaths(mWkInfo, store.GetAddedPaths(mWkInfo).Where(added => added != serverPath).ToList());
                return;
            }

            RevertFiles.Run(mWkInfo, new List<string> { path });
        }

        readonly WorkspaceInfo mWkInfo;
        readonly IRefreshView mRefreshView;
        readonly DependenciesHandler.IDependenciesDialog mDependenciesDialog;
        readonly IProgressControls mProgressControls;
        readonly IPendingChangesUpdater mPendingChangesUpdater;
    }

    public class CheckoutUIOperation
    {
        public CheckoutUIOperation(
            WorkspaceInfo wkInfo,
            IRefreshView refreshView,
            DependenciesHandler.IDependenciesDialog dependenciesDialog,
            IProgressControls progressControls,
            GuiMessage.IGuiMessage guiMessage,
            IPendingChangesUpdater pendingChangesUpdater)
        {
            mWkInfo = wkInfo;
            mRefreshView = refreshView;
            mDependenciesDialog = dependenciesDialog;
            mProgressControls = progressControls;
            mGuiMessage = guiMessage;
            mPendingChangesUpdater = pendingChangesUpdater;
        }

        public void Checkout(
            List<ChangeInfo> changes,
            List<ChangeInfo> dependenciesCandidates,
            Action<List<ChangeInfo>> successDelegate)
        {
            if (!DependenciesHandler.AddDependencies(mWkInfo, changes, dependenciesCandidates, mDependenciesDialog))
                return;

            foreach (ChangeInfo change in changes.Where(change => File.Exists(change.Path)))
                File.SetAttributes(change.Path, File.GetAttributes(change.Path) & ~FileAttributes.ReadOnly);

            mProgressControls.HideProgress();
            CheckoutOperation.Checkout(
                mRefreshView, mProgressControls, mGuiMessage, changes.Select(change => change.Path).ToArray(), true,
                mPendingChangesUpdater, null, () => successDelegate?.Invoke(changes), mWkInfo);
        }

        readonly WorkspaceInfo mWkInfo;
        readonly IRefreshView mRefreshView;
        readonly DependenciesHandler.IDependenciesDialog mDependenciesDialog;
        readonly IProgressControls mProgressControls;
        readonly GuiMessage.IGuiMessage mGuiMessage;
        readonly IPendingChangesUpdater mPendingChangesUpdater;
    }

    public static class CheckinViewDeleteOperation
    {
        public static void DeletePrivate(
            List<ChangeInfo> changes,
            IProgressControls progressControls,
            IRefreshView refreshView,
            object extendedInfo,
            GuiMessage.IGuiMessage guiMessage,
            IPendingChangesUpdater pendingChangesUpdater)
        {
            foreach (ChangeInfo change in changes.Where(change => !ChangeInfoType.IsControlled(change)))
            {
                if (Directory.Exists(change.Path))
                    Directory.Delete(change.Path, true);
                else if (File.Exists(change.Path))
                    File.Delete(change.Path);
            }

            pendingChangesUpdater?.Update(DateTime.Now);
            refreshView?.RefreshView(ViewType.CheckinView);
        }
    }

    static class CheckinPaths
    {
        internal static List<string> Get(List<ChangeInfo> changes)
        {
            return changes
                .SelectMany(change => change.OldPath == null ?
                    new[] { change.Path } : new[] { change.OldPath, change.Path })
                .Distinct()
                .ToList();
        }
    }

    public static class PendingChangesCommentsStorage
    {
        public static void SaveComment(string wkId, string comment)
        {
            File.WriteAllText(GetFile(wkId), comment ?? string.Empty);
        }

        public static string GetComment(Guid wkGuid)
        {
            string file = GetFile(wkGuid.ToString());
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        static string GetFile(string wkId)
        {
            string folder = Path.Combine(ClientConfigFolder.Get(), "checkincomments");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, wkId + ".txt");
        }
    }
}
