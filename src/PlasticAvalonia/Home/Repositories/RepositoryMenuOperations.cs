/*
 * Carries out the repository operations offered by the repositories menu for whatever repositories
 * the view last selected. The view stores the selection with SetSelectedRepositories, and each
 * operation then reads it. Single-item operations use only the first repository, while copy link,
 * delete and undelete act on the whole list. Most operations open a dialog first and then hand its
 * result to a shared RepositoryOperations instance, giving it callbacks that open the resulting
 * workspace or switch views. The class also serves as the delete confirmation that
 * RepositoryOperations calls back into, and it opens a temporary workspace when a repository is
 * opened directly.
 */
using System;

using Avalonia.Controls;

using Codice.Client.Common.Threading;
using Codice.Client.Common.EventTracking;
using Codice.Client.Common.WebApi;

using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Home;
using PlasticGui.WorkspaceWindow.Home.Repositories;
using PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces.Dialogs;
using PlasticAvalonia.WorkspaceWindow.Security;
using PlasticAvalonia.Ui;

using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.Home.Workspaces;
using Avalonia;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static PlasticGui.WorkspaceWindow.Home.Repositories.RepositoryOperations;

namespace PlasticAvalonia.Home.Repositories
{
    public class RepositoryMenuOperations :
        IRepositoryMenuOperations,
        IConfirmDeleteRepository
    {
        internal RepositoryMenuOperations(
            Window window,
            IPlasticWebRestApi restApi,
            IRefreshableView refreshableView,
            IRepositoriesRefreshableView repositoriesRefreshableView,
            IProgressControls progressControls,
            IOpenWorkspace openWorkspace,
            IGetViewSwitcher getViewSwitcher,
            IDeleteRepositoriesListener deleteRepositoriesListener,
            bool bIsGluon)
        {
            mWindow = window;
            mRestApi = restApi;
            mProgressControls = progressControls;
            mOpenWorkspace = openWorkspace;
            mbIsGluon = bIsGluon;
            mGetViewSwitcher = getViewSwitcher;
            // RepositoryOperations receives the refresh, progress and delete-listener
            // collaborators; this class keeps only the window, REST API, progress, workspace
            // opener and view switcher for its own dialogs and callbacks.
            mRepositoryOperations = new RepositoryOperations(
                refreshableView,
                repositoriesRefreshableView,
                progressControls,
                deleteRepositoriesListener);
        }

        internal void SetSelectedRepositories(params RepositoryInfo[] repositories)
        {
            // The List constructor copies the array, so later changes to the caller's array do not
            // affect the stored selection; calling it with no arguments stores an empty list.
            mRepositories = new(repositories);
        }

        /// <summary>
        /// Returns the stored list itself, which the menu uses to compute which items are enabled.
        /// </summary>
        List<RepositoryInfo> IRepositoryMenuOperations.GetSelectedRepositories()
        {
            return mRepositories;
        }

        /// <summary>
        /// Declared async void, so the catch below is what routes dialog or creation failures to
        /// ExceptionsHandler.
        /// </summary>
        async void IRepositoryMenuOperations.CreateSyncView()
        {
            try
            {
                // When nothing is selected, the dialog receives null in place of a repository spec
                // string.
                var result = await Dialogs.CreateSyncViewDialog.CreateSyncViewAsync(
                mRestApi, GetFirstSelectedRepository()?.GetRepSpec().ToString(), mWindow);

                PlasticGui.CreateSyncViewDialog.SyncViewCreationData creationData = result;

                // Once the sync view has been created, the callback shows it by the name the user
                // entered.
                mRepositoryOperations.CreateSyncView(
                    creationData,
                    () => CreateSyncViewSuccessfullyFinished(mGetViewSwitcher, creationData.SyncViewName));
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        public void OpenRepository()
        {
            OpenRepository(null);
        }

        /// <summary>
        /// Exceptions are caught here because an async void method gives its caller no task to
        /// observe.
        /// </summary>
        public async void DownloadRepository()
        {
            try
            {
                RepositoryInfo selectedRepository = GetFirstSelectedRepository();

                if (selectedRepository == null)
                    return;

                WorkspaceCreationData wkCreationData = await CreateWorkspaceDialog.CreateWorkspaceForHomePanelAsync(
                    mRestApi, mWindow, selectedRepository.GetRepSpec(), mbIsGluon);

                // When the download finishes, the new workspace is opened and updated through
                // OpenWorkspaceAndUpdate.
                mRepositoryOperations.DownloadRepository(wkCreationData, OpenWorkspaceAndUpdate);
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Puts one link per selected repository on the clipboard, each on its own line; for two
        /// repositories the text is two lines, each ending with a line break.
        /// </summary>
        public void CopyLink()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var r in mRepositories)
            {
                sb.AppendLine(GetRepositoryPlasticLink.FromRepositorySpec(r.GetRepSpec(), mbIsGluon));
            }

            // When the window has no clipboard, the null-conditional call skips the copy without
            // raising an error.
            mWindow.Clipboard?.SetTextAsync(sb.ToString());
        }

        void OpenWorkspaceAndUpdate(WorkspaceInfo wkInfo)
        {
            mOpenWorkspace.OpenWorkspaceAndUpdate(wkInfo);
        }

        /// <summary>
        /// Returns a Task and has no catch, so callers that await it see any exception.
        /// </summary>
        public async System.Threading.Tasks.Task CreateRepositoryAndWorkspace(string server, string project)
        {
            var result = await CreateRepositoryAndWorkspaceDialog.CreateRepositoryAndWorkspaceAsync(
                mWindow, server, project);

            // A false Result means the dialog was dismissed, and nothing is created.
            if (!result.Result)
                return;

            // When the user chose not to create a workspace, only the repository is created, and
            // no workspace is opened afterward.
            if (!result.CreateWorkspace)
            {
                mRepositoryOperations.CreateRepository(result.ToRepositoryCreationData());
                return;
            }

            mRepositoryOperations.CreateRepositoryAndWorkspace(
                result.ToRepositoryCreationData(),
                result.ToWorkspaceCreationData(mbIsGluon),
                OpenWorkspaceAndUpdate);
        }

        /// <summary>
        /// Renames only the first selected repository, using the data returned by the dialog.
        /// </summary>
        public async void RenameRepository()
        {
            try
            {
                RepositoryInfo selectedRepository = GetFirstSelectedRepository();

                if (selectedRepository == null)
                    return;

                RepositoryRenameData repRenameData =
                    await RenameRepositoryDialog.RenameRepositoryAsync(selectedRepository, mWindow);

                mRepositoryOperations.RenameRepository(repRenameData);
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Passes the whole selection and this object, which supplies the Confirm step
        /// RepositoryOperations uses before deleting.
        /// </summary>
        public void DeleteRepository()
        {
            if (mRepositories == null || mRepositories.Count == 0)
                return;

            mRepositoryOperations.DeleteRepository(mRepositories, this);
        }

        void IRepositoryMenuOperations.UndeleteRepository()
        {
            if (mRepositories == null || mRepositories.Count == 0)
                return;

            mRepositoryOperations.UndeleteRepository(mRepositories);
        }

        void IRepositoryMenuOperations.ViewPathPermissions()
        {
            RepositoryInfo repInfo = GetFirstSelectedRepository();

            if (repInfo == null)
                return;

            PermissionsDialog.ShowRepositoryPathPermissions(
                repInfo.GetRepSpec(),
                repInfo,
                null,
                mWindow,
                new PlasticGuiMessage(mWindow));
        }

        void IRepositoryMenuOperations.ViewPermissions()
        {
            RepositoryInfo repInfo = GetFirstSelectedRepository();

            if (repInfo == null)
                return;

            PermissionsDialog.ShowPermissions(
                repInfo.GetRepSpec(),
                repInfo,
                repInfo.Server,
                null,
                mWindow,
                new PlasticGuiMessage(mWindow));
        }

        void IRepositoryMenuOperations.ViewRepositoryServerPermissions()
        {
            RepositoryInfo repInfo = GetFirstSelectedRepository();

            if (repInfo == null)
                return;

            PermissionsDialog.ShowRepositoryServerPermissions(
                repInfo.GetRepSpec(),
                repInfo.Server,
                mWindow,
                new PlasticGuiMessage(mWindow));
        }

        /// <summary>
        /// Returns null both when no selection has been set and when it is empty, so single-item
        /// operations can return early on that one check.
        /// </summary>
        RepositoryInfo GetFirstSelectedRepository()
        {
            if (mRepositories == null || mRepositories.Count == 0)
                return null;

            return mRepositories[0];
        }

        /// <summary>
        /// If a view switcher is already available the sync view is shown at once; otherwise the
        /// repository is opened first and the switcher is asked for again afterward.
        /// </summary>
        void CreateSyncViewSuccessfullyFinished(
            IGetViewSwitcher getViewSwitcher, string syncViewName)
        {
            IViewSwitcher switcher = getViewSwitcher?.Get();

            if (switcher != null)
            {
                switcher.ShowSyncView(syncViewName);
            }
            else
                OpenRepository(() => {
                    getViewSwitcher?.Get()?.ShowSyncView(syncViewName);
                });
        }

        /// <summary>
        /// Creates a temporary workspace for the first selected repository on a worker through
        /// ThreadWaiter, then on completion opens it in the branches view and runs the optional
        /// follow-up.
        /// </summary>
        void OpenRepository(System.Action successOperationDelegate)
        {
            RepositorySpec selectedRepository = GetFirstSelectedRepository()?.GetRepSpec();

            if (selectedRepository == null)
                return;

            TrackFeatureUseEvent.For(selectedRepository, "open repository");

            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.OpenRepositoryProgressMessage));

            // Written by the first delegate and read by the second, which ThreadWaiter runs after
            // the first has finished.
            WorkspaceInfo wkInfo = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate {
                    wkInfo = PlasticGui.Plastic.API.CreateTemporaryWorkspace(selectedRepository);
                },
                delegate {
                    // Progress is hidden before the error check, so it is cleared whether or not
                    // workspace creation failed.
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // The follow-up runs only after the workspace has opened successfully; on
                    // failure only the exception is displayed.
                    mOpenWorkspace.OpenWorkspace(wkInfo, ViewType.BranchesView);

                    if (successOperationDelegate != null)
                        successOperationDelegate();
                }
            );
        }

        /// <summary>
        /// Asks the user to confirm deletion by showing the repository names; a null list is passed
        /// on to the dialog as null.
        /// </summary>
        async System.Threading.Tasks.Task<bool> IConfirmDeleteRepository.Confirm(List<RepositoryInfo> repInfos)
        {
            return await DeleteRepositoryDialog.UserConfirmsDelete(
                mWindow, repInfos?.Select(repo => repo.Name).ToList());
        }

        /// <summary>
        /// Supplies the view switcher on demand; Get may return null, and the code above checks for
        /// that.
        /// </summary>
        internal interface IGetViewSwitcher
        {
            IViewSwitcher Get();
        }

        readonly bool mbIsGluon;

        /// <summary>
        /// Null until SetSelectedRepositories is first called; replaced as a whole on each later
        /// call.
        /// </summary>
        List<RepositoryInfo> mRepositories;
        readonly Window mWindow;
        readonly RepositoryOperations mRepositoryOperations;
        readonly IPlasticWebRestApi mRestApi;
        readonly IOpenWorkspace mOpenWorkspace;
        readonly IGetViewSwitcher mGetViewSwitcher;
        readonly IProgressControls mProgressControls;
    }
}
