// Stand-in for PlasticGui's history view logic: loads an item's history from the store off the UI thread (its
// revisions, moves and removals, their owners and branches, the workspace's branch and the revision it has loaded)
// and gives it to the view.
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.LocalStore;

using PlasticGui.WorkspaceWindow.Configuration;

namespace PlasticGui.WorkspaceWindow.History
{
    public class HistoryViewLogic
    {
        public interface IHistoryView
        {
            void UpdateData(
                List<ResolvedUser> resolvedUsers,
                ResolvedUser currentUser,
                Dictionary<BranchInfo, ChangesetInfo> branchesAndChangesets,
                BranchInfo workingBranch,
                HistoryRevisionList list,
                long loadedRevisionId,
                WorkspaceUIConfiguration config);
        }

        public HistoryViewLogic(WorkspaceInfo wkInfo, IHistoryView view, IProgressControls progressControls)
        {
            mWkInfo = wkInfo;
            mView = view;
            mProgressControls = progressControls;
        }

        public void RefreshForItem(RepositorySpec repSpec, long itemId, CancelToken cancelToken)
        {
            Data data = null;
            mProgressControls.ShowProgress(PlasticLocalization.GetString(PlasticLocalization.Name.LoadingData));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate { data = Load(repSpec, itemId); },
                delegate
                {
                    mProgressControls.HideProgress();

                    if (cancelToken.IsCancelled)
                        return;

                    if (waiter.Exception != null)
                    {
                        mProgressControls.ShowError(waiter.Exception.Message);
                        return;
                    }

                    mView.UpdateData(
                        data.Users, data.CurrentUser, data.Branches, data.WorkingBranch,
                        data.List, data.LoadedRevisionId, WorkspaceUIConfiguration.Get(mWkInfo));
                });
        }

        Data Load(RepositorySpec repSpec, long itemId)
        {
            Store store = Store.Open();
            List<RepObjectInfo> revisions = store.GetItemHistory(repSpec, itemId);
            ChangesetInfo loaded = mWkInfo == null ? null : store.GetWorkspaceChangeset(mWkInfo);

            Data result = new Data();
            result.List = new HistoryRevisionList(revisions);
            result.CurrentUser = Plastic.API.GetCurrentUser(repSpec.Server);
            result.Users = revisions
                .Select(rev => rev.Owner).Distinct()
                .Select(owner => new ResolvedUser(new SEID(owner, false), Plastic.API.GetUserName(repSpec.Server, owner)))
                .ToList();
            result.Branches = revisions.OfType<HistoryRevision>()
                .GroupBy(rev => rev.BranchId)
                .ToDictionary(
                    group => BranchInfoCache.GetBranch(repSpec, group.Key),
                    group => store.GetChangeset(repSpec, group.Max(rev => rev.ChangeSet)));
            result.WorkingBranch = loaded == null ? null : BranchInfoCache.GetBranch(repSpec, loaded.BranchId);
            result.LoadedRevisionId = loaded == null ? -1 : GetLoadedRevisionId(store, mWkInfo, itemId);
            return result;
        }

        static long GetLoadedRevisionId(Store store, WorkspaceInfo wkInfo, long itemId)
        {
            RevisionInfo revision = store.GetWorkspaceRevisions(wkInfo).Values
                .FirstOrDefault(rev => rev.ItemId == itemId);

            return revision == null ? -1 : revision.Id;
        }

        class Data
        {
            internal List<ResolvedUser> Users;
            internal ResolvedUser CurrentUser;
            internal Dictionary<BranchInfo, ChangesetInfo> Branches;
            internal BranchInfo WorkingBranch;
            internal HistoryRevisionList List;
            internal long LoadedRevisionId;
        }

        readonly WorkspaceInfo mWkInfo;
        readonly IHistoryView mView;
        readonly IProgressControls mProgressControls;
    }
}
