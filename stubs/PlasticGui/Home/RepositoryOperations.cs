// Stand-in for PlasticGui's Home repository logic: create, rename, delete and undelete repositories of the local store, with their checks and the dialogs' data.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.LocalStore;

using PlasticGui.WorkspaceWindow.Home.Workspaces;

namespace PlasticGui.WorkspaceWindow.Home.Repositories
{
    public interface IRepositoryMenuOperations
    {
        List<RepositoryInfo> GetSelectedRepositories();
        void CreateSyncView();
        void OpenRepository();
        void DownloadRepository();
        void CopyLink();
        void RenameRepository();
        void DeleteRepository();
        void UndeleteRepository();
        void ViewPathPermissions();
        void ViewPermissions();
        void ViewRepositoryServerPermissions();
    }

    public interface IConfirmDeleteRepository
    {
        Task<bool> Confirm(List<RepositoryInfo> repInfos);
    }

    public interface IRepositoriesRefreshableView
    {
        void RefreshAndSelect(RepositoryInfo repInfo);
    }

    public class RepositoryCreationData
    {
        public readonly string RepName;
        public readonly string ServerName;
        public bool Result;

        public RepositoryCreationData(string repName, string serverName)
        {
            RepName = repName;
            ServerName = serverName;
        }
    }

    public class RepositoryRenameData
    {
        public readonly RepositoryInfo RepInfo;
        public readonly string NewName;
        public bool Result;

        public RepositoryRenameData()
        {
        }

        public RepositoryRenameData(RepositoryInfo repInfo, string newName)
        {
            RepInfo = repInfo;
            NewName = newName;
        }
    }

    public class RepositoryAndWorkspaceCreationData
    {
        public readonly string RepName;
        public readonly string Server;
        public readonly string WkName;
        public readonly string WkPath;
        public readonly bool CreateWorkspace;
        public readonly bool MakeDynamic;
        public bool Result;

        public RepositoryAndWorkspaceCreationData(
            string repName, string server, string wkName, string wkPath,
            bool bCreateWorkspace, bool bMakeDynamic)
        {
            RepName = repName;
            Server = server;
            WkName = wkName;
            WkPath = wkPath;
            CreateWorkspace = bCreateWorkspace;
            MakeDynamic = bMakeDynamic;
        }

        public RepositoryCreationData ToRepositoryCreationData()
        {
            return new RepositoryCreationData(RepName, Server) { Result = Result };
        }

        public WorkspaceCreationData ToWorkspaceCreationData(bool bIsGluon)
        {
            return new WorkspaceCreationData(
                WkName, WkPath, new RepositorySpec(RepName, Server).ToString(), bIsGluon, MakeDynamic)
            { Result = Result };
        }
    }

    public static class RepositoryCreationValidation
    {
        public static void AsyncValidation(
            RepositoryCreationData data, IPlasticDialogCloser closer, IProgressControls progressControls)
        {
            Validate.Run(
                () => RepositoryNameChecker.GetError(data.RepName, rep => true),
                closer, progressControls);
        }
    }

    public static class RepositoryRenameValidation
    {
        public static void AsyncValidation(
            RepositoryRenameData data, IPlasticDialogCloser closer, IProgressControls progressControls)
        {
            Validate.Run(
                () => RepositoryNameChecker.GetError(data.NewName, rep => !rep.Equals(data.RepInfo)),
                closer, progressControls);
        }
    }

    public static class RepositoryAndWorkspaceCreationValidation
    {
        public static void AsyncValidation(
            RepositoryAndWorkspaceCreationData data, IPlasticDialogCloser closer, IProgressControls progressControls)
        {
            Validate.Run(
                () => RepositoryNameChecker.GetError(data.RepName, rep => true) ??
                    (data.CreateWorkspace ?
                        WorkspaceCreationValidation.GetError(data.WkName, data.WkPath) : null),
                closer, progressControls);
        }
    }

    public static class DeleteRepositoryDialogStrings
    {
        public static string GetTitleLabel()
        {
            return TITLE;
        }

        public static string GetWarningLabel(IList<string> repositoryNames)
        {
            return string.Format(WARNING, string.Join(", ", repositoryNames));
        }

        public static string GetCannotUndoLabel()
        {
            return CANNOT_UNDO;
        }

        public static string GetConfirmDeleteLabel(IList<string> repositoryNames)
        {
            return string.Format(CONFIRM, GetRequiredConfirmationText(repositoryNames));
        }

        public static string GetRequiredConfirmationText(IList<string> repositoryNames)
        {
            return repositoryNames.Count == 1 ? repositoryNames[0] : DELETE_ALL;
        }

        const string TITLE = "Delete repository";
        const string WARNING = "You are about to delete: {0}. Its branches, changesets and contents go with it.";
        const string CANNOT_UNDO = "The repository is kept as deleted until you undelete it.";
        const string CONFIRM = "Type '{0}' to confirm:";
        const string DELETE_ALL = "delete all";
    }

    public partial class RepositoryOperations
    {
        public interface IDeleteRepositoriesListener
        {
            void OnDeleteRepositories(IList<RepositoryInfo> repInfos);
        }

        public RepositoryOperations(
            IRefreshableView refreshableView,
            IRepositoriesRefreshableView repositoriesRefreshableView,
            IProgressControls progressControls,
            IDeleteRepositoriesListener deleteRepositoriesListener)
        {
            mRefreshableView = refreshableView;
            mRepositoriesRefreshableView = repositoriesRefreshableView;
            mProgressControls = progressControls;
            mDeleteRepositoriesListener = deleteRepositoriesListener;
        }

        public void CreateRepository(RepositoryCreationData data)
        {
            if (!data.Result)
                return;

            RepositoryInfo repInfo = null;
            Run(() => repInfo = Plastic.API.CreateRepository(data.ServerName, data.RepName),
                () => mRepositoriesRefreshableView.RefreshAndSelect(repInfo));
        }

        public void CreateRepositoryAndWorkspace(
            RepositoryCreationData repData,
            WorkspaceCreationData wkData,
            Action<WorkspaceInfo> openWorkspace)
        {
            if (!repData.Result)
                return;

            WorkspaceInfo wkInfo = null;
            Run(() =>
                {
                    RepositoryInfo repInfo = Plastic.API.CreateRepository(repData.ServerName, repData.RepName);
                    wkInfo = Plastic.API.CreateWorkspace(wkData.WkName, wkData.WkPath, repInfo.GetRepSpec());
                },
                () => openWorkspace(wkInfo));
        }

        public void DownloadRepository(WorkspaceCreationData wkData, Action<WorkspaceInfo> openWorkspace)
        {
            if (wkData == null || !wkData.Result)
                return;

            WorkspaceInfo wkInfo = null;
            Run(() => wkInfo = WorkspaceOperations.Create(wkData), () => openWorkspace(wkInfo));
        }

        public void RenameRepository(RepositoryRenameData data)
        {
            if (!data.Result || data.RepInfo.Name == data.NewName)
                return;

            Run(() => Store.Open().RenameRepository(data.RepInfo, data.NewName),
                () =>
                {
                    data.RepInfo.Name = data.NewName;
                    mRepositoriesRefreshableView.RefreshAndSelect(data.RepInfo);
                });
        }

        public async void DeleteRepository(List<RepositoryInfo> repInfos, IConfirmDeleteRepository confirm)
        {
            if (!await confirm.Confirm(repInfos))
                return;

            Run(() => SetDeleted(repInfos, true),
                () =>
                {
                    mDeleteRepositoriesListener?.OnDeleteRepositories(repInfos);
                    mRefreshableView.Refresh();
                });
        }

        public void UndeleteRepository(List<RepositoryInfo> repInfos)
        {
            Run(() => SetDeleted(repInfos, false),
                () => mRepositoriesRefreshableView.RefreshAndSelect(repInfos[0]));
        }

        static void SetDeleted(List<RepositoryInfo> repInfos, bool bDeleted)
        {
            Store store = Store.Open();

            foreach (RepositoryInfo repInfo in repInfos)
                store.SetRepositoryDeleted(repInfo, bDeleted);
        }

        void Run(Action operation, Action afterOperation)
        {
            mProgressControls.ShowProgress(string.Empty);

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                () => operation(),
                () =>
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        GuiMessage.ShowError(waiter.Exception.Message);
                        return;
                    }

                    afterOperation();
                });
        }

        readonly IRefreshableView mRefreshableView;
        readonly IRepositoriesRefreshableView mRepositoriesRefreshableView;
        readonly IProgressControls mProgressControls;
        readonly IDeleteRepositoriesListener mDeleteRepositoriesListener;
    }

    static class Validate
    {
        internal static void Run(Func<string> getError, IPlasticDialogCloser closer, IProgressControls progressControls)
        {
            string error = null;

            progressControls.ShowProgress(string.Empty);

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                () => error = getError(),
                () =>
                {
                    progressControls.HideProgress();

                    string message = waiter.Exception?.Message ?? error;

                    if (message != null)
                    {
                        progressControls.ShowError(message);
                        return;
                    }

                    closer.CloseDialog();
                });
        }
    }
}

namespace PlasticGui
{
    public static class RepositoryNameChecker
    {
        public static string GetNonExistingRepositoryName(string proposedName, List<string> existingNames)
        {
            string result = proposedName;

            for (int i = 1; existingNames.Contains(result); i++)
                result = string.Format("{0}-{1}", proposedName, i);

            return result;
        }

        internal static string GetError(string name, Func<RepositoryInfo, bool> isOther)
        {
            if (string.IsNullOrWhiteSpace(name))
                return EMPTY_NAME;

            if (Store.Open().GetRepositories().Any(rep => rep.Name == name && isOther(rep)))
                return string.Format(NAME_IN_USE, name);

            return null;
        }

        const string EMPTY_NAME = "The repository name cannot be empty.";
        const string NAME_IN_USE = "There is already a repository named '{0}'.";
    }
}
