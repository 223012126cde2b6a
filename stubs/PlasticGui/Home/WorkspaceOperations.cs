// Stand-in for PlasticGui's Home workspace logic: create, rename and delete workspaces of the local store (folders on disk), their checks and proposed names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.LocalStore;

namespace PlasticGui.WorkspaceWindow.Home.Workspaces
{
    public interface IWorkspaceMenuOperations
    {
        List<WorkspaceInfo> GetSelectedWorkspaces();
        void OpenWorkspace();
        void OpenWorkspaceInANewWindow();
        void RenameWorkspace();
        void DeleteWorkspace();
        void CreateWorkspace();
    }

    public interface IWorkspacesRefreshableView
    {
        void RefreshAndSelect(WorkspaceInfo wkInfo);
    }

    public class WorkspaceCreationData
    {
        public readonly string WkName;
        public readonly string WkPath;
        public readonly string Repository;
        public readonly bool IsGluon;
        public readonly bool MakeDynamic;
        public bool Result;

        public WorkspaceCreationData(string wkName, string wkPath, string repository, bool bIsGluon, bool bMakeDynamic)
        {
            WkName = wkName;
            WkPath = wkPath;
            Repository = repository;
            IsGluon = bIsGluon;
            MakeDynamic = bMakeDynamic;
        }

        internal RepositorySpec GetRepSpec()
        {
            int at = Repository.LastIndexOf('@');
            return at < 0 ?
                new RepositorySpec(Repository, null) :
                new RepositorySpec(Repository.Substring(0, at), Repository.Substring(at + 1));
        }
    }

    public static class WorkspaceCreationValidation
    {
        public static void AsyncValidation(
            WorkspaceCreationData data, IPlasticDialogCloser closer, IProgressControls progressControls)
        {
            Repositories.Validate.Run(
                () => string.IsNullOrEmpty(data.Repository) ? EMPTY_REPOSITORY : GetError(data.WkName, data.WkPath),
                closer, progressControls);
        }

        internal static string GetError(string wkName, string wkPath)
        {
            if (string.IsNullOrWhiteSpace(wkName))
                return EMPTY_NAME;

            if (string.IsNullOrWhiteSpace(wkPath))
                return EMPTY_PATH;

            string fullPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(wkPath));

            WorkspaceInfo existing = Store.Open().GetWorkspaces().FirstOrDefault(
                wk => wk.Name == wkName || wk.ClientPath == fullPath);

            return existing == null ? null : string.Format(IN_USE, existing.Name, existing.ClientPath);
        }

        const string EMPTY_NAME = "The workspace name cannot be empty.";
        const string EMPTY_PATH = "The workspace path cannot be empty.";
        const string EMPTY_REPOSITORY = "Select the repository of the workspace.";
        const string IN_USE = "There is already a workspace '{0}' at '{1}'.";
    }

    public class WorkspaceOperations
    {
        public interface IDeleteWorkspacesListener
        {
            void OnDeleteWorkspaces(IList<WorkspaceInfo> wkInfos);
        }

        public WorkspaceOperations(
            IWorkspacesRefreshableView refreshableView,
            IProgressControls progressControls,
            IDeleteWorkspacesListener deleteWorkspacesListener)
        {
            mRefreshableView = refreshableView;
            mProgressControls = progressControls;
            mDeleteWorkspacesListener = deleteWorkspacesListener;
        }

        public void CreateWorkspace(WorkspaceCreationData data)
        {
            if (data == null || !data.Result)
                return;

            WorkspaceInfo wkInfo = null;
            Run(() => wkInfo = Create(data), () => mRefreshableView.RefreshAndSelect(wkInfo));
        }

        public void RenameWorkspace(WorkspaceRenameData data)
        {
            if (!data.Result)
                return;

            Run(() => Store.Open().RenameWorkspace(data.WkInfo, data.NewName),
                () => mRefreshableView.RefreshAndSelect(data.WkInfo));
        }

        public void DeleteWorkspace(List<WorkspaceInfo> wkInfos)
        {
            Run(() =>
                {
                    Store store = Store.Open();
                    foreach (WorkspaceInfo wkInfo in wkInfos)
                        store.DeleteWorkspace(wkInfo);
                },
                () =>
                {
                    mDeleteWorkspacesListener?.OnDeleteWorkspaces(wkInfos);
                    mRefreshableView.RefreshAndSelect(null);
                });
        }

        internal static WorkspaceInfo Create(WorkspaceCreationData data)
        {
            return Plastic.API.CreateWorkspace(data.WkName, data.WkPath, data.GetRepSpec());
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

        readonly IWorkspacesRefreshableView mRefreshableView;
        readonly IProgressControls mProgressControls;
        readonly IDeleteWorkspacesListener mDeleteWorkspacesListener;
    }
}

namespace PlasticGui.WorkspaceWindow.Home.Repositories
{
    public class CreateWorkspaceDialogUserAssistant
    {
        public static CreateWorkspaceDialogUserAssistant ForWkPathAndName(
            string defaultWorkspaceRoot, WorkspaceInfo[] workspaces)
        {
            return new CreateWorkspaceDialogUserAssistant(
                string.IsNullOrEmpty(defaultWorkspaceRoot) ? GetDefaultPath(null) : defaultWorkspaceRoot,
                workspaces);
        }

        public static string GetDefaultPath(string path)
        {
            if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
                return path;

            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), DEFAULT_ROOT);
        }

        CreateWorkspaceDialogUserAssistant(string root, WorkspaceInfo[] workspaces)
        {
            mRoot = root;
            mWorkspaces = workspaces;
        }

        public void RepositoryChanged(string repositoryName, string wkName, string wkPath)
        {
            string name = repositoryName.Replace('/', '_');
            mProposedName = name;

            for (int i = 1; IsInUse(mProposedName); i++)
                mProposedName = string.Format("{0}_{1}", name, i);
        }

        public string GetProposedWorkspaceName()
        {
            return mProposedName;
        }

        public string GetProposedWorkspacePath()
        {
            return Path.Combine(mRoot, mProposedName);
        }

        bool IsInUse(string name)
        {
            string path = Path.GetFullPath(Path.Combine(mRoot, name));
            return mWorkspaces.Any(wk => wk.Name == name || wk.ClientPath == path) || Directory.Exists(path);
        }

        string mProposedName;

        readonly string mRoot;
        readonly WorkspaceInfo[] mWorkspaces;

        const string DEFAULT_ROOT = "wkspaces";
    }
}

namespace PlasticGui.WorkspaceWindow.Home.Workspaces
{
    public static class CreateWorkspace
    {
        public static void ForHomeView(
            WorkspaceCreationData data, IProgressControls progressControls, Action<WorkspaceInfo> afterCreation)
        {
            if (data == null || !data.Result)
                return;

            WorkspaceInfo wkInfo = null;

            progressControls.ShowProgress(string.Empty);

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                () => wkInfo = WorkspaceOperations.Create(data),
                () =>
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        progressControls.ShowError(waiter.Exception.Message);
                        return;
                    }

                    afterCreation(wkInfo);
                });
        }
    }
}
