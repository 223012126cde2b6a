/*
 * Carries out the open, open-in-new-window, rename, delete and create actions of the workspaces
 * view against the selection the view last stored. SetSelectedWorkspaces has to be called before
 * the selection-based actions; until then they do nothing. Open and rename act only on the first
 * selected workspace, delete acts on the whole list, and create ignores the selection. Before
 * opening, the profiles of the fetched account that match the workspace's server are saved; rename
 * and create go through dialogs owned by mWindow and then through WorkspaceOperations.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Home;
using PlasticGui.WorkspaceWindow.Home.Workspaces;
using PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces.Dialogs;
using Avalonia.Controls;

namespace PlasticAvalonia.Home.Repositories
{
    internal class WorkspaceMenuOperations : IWorkspaceMenuOperations
    {
        internal WorkspaceMenuOperations(
            Window window,
            IPlasticWebRestApi restApi,
            IWorkspacesRefreshableView workspaceRefreshableView,
            IProgressControls progressControls,
            IOpenWorkspace openWorkspace,
            Func<UserAccount> fetchUserAccount,
            WorkspaceOperations.IDeleteWorkspacesListener deleteWorkspacesListener,
            PlasticFlavor plasticFlavor)
        {
            mWindow = window;
            mRestApi = restApi;
            mOpenWorkspace = openWorkspace;
            mFetchUserAccount = fetchUserAccount;
            mPlasticFlavor = plasticFlavor;
            mWorkspaceOperations = new WorkspaceOperations(
                workspaceRefreshableView,
                progressControls,
                deleteWorkspacesListener);
        }

        /// <summary>
        /// Copies the given workspaces into a new list, so later changes to the caller's array
        /// leave the selection unchanged; calling with no arguments gives an empty selection. A
        /// null array cannot be passed, since ToList throws on null.
        /// </summary>
        internal void SetSelectedWorkspaces(params WorkspaceInfo[] workspaces)
        {
            mWorkspaces = workspaces.ToList();
        }

        /// <summary>
        /// Returns a new empty list when no selection was ever set, so callers never receive null.
        /// </summary>
        List<WorkspaceInfo> IWorkspaceMenuOperations.GetSelectedWorkspaces()
        {
            return mWorkspaces ?? new List<WorkspaceInfo>();
        }

        public void OpenWorkspace()
        {
            WorkspaceInfo wkInfo = GetFirstSelectedWorkspace();

            if (wkInfo == null)
                return;

            if (mFetchUserAccount != null)
            {
                // The account delegate is optional; when none was supplied, the workspace opens
                // without saving any profile.
                UserAccount selectedAccount = mFetchUserAccount.Invoke();

                SetAccountAsDefault(selectedAccount, wkInfo);
            }

            mOpenWorkspace.OpenWorkspace(wkInfo);
        }

        public void OpenWorkspaceInANewWindow()
        {
            WorkspaceInfo wkInfo = GetFirstSelectedWorkspace();

            if (wkInfo == null)
                return;

            if (mFetchUserAccount != null)
            {
                UserAccount selectedAccount = mFetchUserAccount.Invoke();

                SetAccountAsDefault(selectedAccount, wkInfo);
            }

            mOpenWorkspace.LaunchWorkspaceWindow(wkInfo.ClientPath, false);
        }

        /// <summary>
        /// Exceptions from the dialog or from the rename are caught and reported here, because an
        /// async void method gives callers nothing to await.
        /// </summary>
        public async void RenameWorkspace()
        {
            try
            {
                WorkspaceInfo wkInfo = GetFirstSelectedWorkspace();
                if (wkInfo == null)
                    return;

                WorkspaceRenameData wkRenameData = await RenameWorkspaceDialog.RenameWorkspaceAsync(
                    wkInfo, mWindow);

                mWorkspaceOperations.RenameWorkspace(wkRenameData);
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        public void DeleteWorkspace()
        {
            if (mWorkspaces == null || mWorkspaces.Count == 0)
                return;

            // Passes the stored list itself, so every selected workspace is deleted, not only the
            // first.
            mWorkspaceOperations.DeleteWorkspace(mWorkspaces);
        }

        async void IWorkspaceMenuOperations.CreateWorkspace()
        {
            try
            {
                WorkspaceCreationData wkCreationData = await CreateWorkspaceDialog.CreateWorkspaceForWorkspacesViewAsync(
                    mRestApi,
                    mWindow,
                    mPlasticFlavor.IsGluon());

                mWorkspaceOperations.CreateWorkspace(wkCreationData);
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Saves each of the account's profiles whose server equals the workspace's repository
        /// server, ignoring case; for example, a profile for MYSERVER matches a repository on
        /// myserver, and several matching profiles are all saved. Nothing is saved when the
        /// account, the workspace or the repository spec is null.
        /// </summary>
        static void SetAccountAsDefault(UserAccount account, WorkspaceInfo wkInfo)
        {
            if (account == null)
                return;

            if (wkInfo == null)
                return;

            RepositorySpec repSpec = Plastic.API.GetRepositorySpec(wkInfo);
            if (repSpec == null)
                return;

            foreach (ServerProfile profile in account.Profiles)
            {
                if (!profile.Server.Equals(repSpec.Server, StringComparison.OrdinalIgnoreCase))
                    continue;

                ProfilesConfig.SaveProfile(profile);
            }
        }

        /// <summary>
        /// Returns null for a missing or empty selection; each caller treats null as nothing to do.
        /// </summary>
        WorkspaceInfo GetFirstSelectedWorkspace()
        {
            if (mWorkspaces == null)
                return null;

            if (mWorkspaces.Count == 0)
                return null;

            return mWorkspaces[0];
        }

        List<WorkspaceInfo> mWorkspaces;
        readonly PlasticFlavor mPlasticFlavor;
        readonly Window mWindow;
        readonly WorkspaceOperations mWorkspaceOperations;
        readonly IOpenWorkspace mOpenWorkspace;
        readonly Func<UserAccount> mFetchUserAccount;
        readonly IPlasticWebRestApi mRestApi;
    }
}
