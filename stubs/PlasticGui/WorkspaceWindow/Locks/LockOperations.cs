// Stand-in for PlasticGui's locks view logic: loads a repository's locks from the local store into the list, and
// releases (all or none: only the owner's own locks) or removes the selected ones.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.LocalStore;

using PlasticGui.WorkspaceWindow.QueryViews;

namespace PlasticGui.WorkspaceWindow.Locks
{
    [Flags]
    public enum LockMenuOperations
    {
        None = 0,
        ReleaseLocks = 1 << 0,
        RemoveLocks = 1 << 1
    }

    public interface ILockMenuOperations
    {
        List<LockInfo.LockStatus> GetSelectedLocksStatus();
        void ReleaseLocks();
        void RemoveLocks();
    }

    public static class LockMenuUpdater
    {
        public static LockMenuOperations GetAvailableMenuOperations(List<LockInfo.LockStatus> selectedStatus)
        {
            if (selectedStatus.Count == 0)
                return LockMenuOperations.None;

            return LockMenuOperations.ReleaseLocks | LockMenuOperations.RemoveLocks;
        }
    }

    public class FillLocksTable
    {
        public interface IShowContentView
        {
            void ShowEmptyStatePanel(string explanationText);
            void ShowErrorPanel(string errorText);
            void ShowContentPanel();
        }

        public interface ILocksList
        {
            void Fill(LockInfoList lockInfoList, Filter filter);
        }

        public FillLocksTable(IShowContentView showContentView, IGetFilter getFilter)
        {
            mShowContentView = showContentView;
            mGetFilter = getFilter;
        }

        public void FillTable(RepositorySpec repSpec, ILocksList locksList, IProgressControls progressControls)
        {
            progressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.ListViewLoadingItems));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            LockInfoList locks = null;

            waiter.Execute(
                () => locks = new LockInfoList(Store.Open().GetLocks(repSpec).Select(data => new LockInfo(data))),
                () =>
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        mShowContentView.ShowErrorPanel(waiter.Exception.Message);
                        return;
                    }

                    locksList.Fill(locks, mGetFilter.Get());
                });
        }

        public void ShowContentOrEmptyStatePanel(IEnumerable<LockInfo> locks)
        {
            if (locks.Any())
            {
                mShowContentView.ShowContentPanel();
                return;
            }

            mShowContentView.ShowEmptyStatePanel(mGetFilter.Get().IsEmpty ?
                "There are no locks in this repository." : "No locks match the filter.");
        }

        readonly IShowContentView mShowContentView;
        readonly IGetFilter mGetFilter;
    }

    public static class LockOperations
    {
        public static void ReleaseLocks(
            RepositorySpec repSpec,
            List<LockInfo> locks,
            IRefreshableView locksView,
            IRefreshView refreshView,
            IProgressControls progressControls,
            Action afterOperation)
        {
            string user = Plastic.API.GetCurrentUser(repSpec.Server).Name;

            Run(store => store.ReleaseLocks(repSpec, locks.Select(info => info.Path).ToList(), user),
                locksView, refreshView, progressControls, afterOperation);
        }

        public static void RemoveLocks(
            RepositorySpec repSpec,
            List<LockInfo> locks,
            IRefreshableView locksView,
            IRefreshView refreshView,
            IProgressControls progressControls,
            Action afterOperation)
        {
            Run(store => store.RemoveLocks(repSpec, locks.Select(info => info.Path).ToList()),
                locksView, refreshView, progressControls, afterOperation);
        }

        static void Run(
            Action<Store> operation,
            IRefreshableView locksView,
            IRefreshView refreshView,
            IProgressControls progressControls,
            Action afterOperation)
        {
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            waiter.Execute(
                () => operation(Store.Open()),
                () =>
                {
                    if (waiter.Exception != null)
                    {
                        progressControls.ShowWarning(waiter.Exception.Message);
                        return;
                    }

                    locksView.Refresh();
                    refreshView?.RefreshView(ViewType.LocksView);
                    refreshView?.RefreshView(ViewType.WorkspaceExplorerView);
                    afterOperation?.Invoke();
                });
        }
    }
}
