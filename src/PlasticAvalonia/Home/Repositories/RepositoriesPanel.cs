/*
 * Shows a home panel where the user picks an account, then, for cloud accounts, an organization
 * and a project, and sees the matching repositories with their workspaces next to a details area.
 * Control runs in a chain of callbacks: the accounts combo calls AccountSelectionChanged, which
 * either fetches organizations in the background or loads repositories straight from the account's
 * server. The repositories panel reports back through LoadStarted and LoadFinished, which refill
 * the projects combo, whose ProjectChanged pushes the chosen repositories into the list. Selecting
 * a list item swaps the details border's child between two details panels that are created lazily.
 * Every refresh request goes through RefreshAndSelectRepositoryWorkspace, which reuses the current
 * combo selections.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.Client.Gui;
using Codice.Client.Common.WebApi;

using PlasticAvalonia.Home.Repositories.Projects;
using PlasticAvalonia.Home.Repositories.Organizations;
using PlasticAvalonia.Home.Repositories.Accounts;
using PlasticAvalonia.Home.Repositories.Details;
using PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces;
using PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces.List;
using PlasticAvalonia.Home.Repositories.Accounts.CreateAccount;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Home;
using PlasticGui.WorkspaceWindow.Home.Repositories;
using PlasticGui.WorkspaceWindow.Home.Workspaces;

using PlasticAvalonia.Ui;

namespace PlasticAvalonia.Home.Repositories
{
    /// <summary>
    /// Root grid of the repositories home view; it implements the listener interfaces so that the
    /// child controls it builds can call back into it. Dispose is an ordinary method here, so the
    /// owner must call it to detach the key handler and release the children.
    /// </summary>
    internal class RepositoriesPanel : 
        Grid,
        RepositoriesWithWorkspacesListPanel.IShowDetails,
        RepositoriesWithWorkspacesPanel.ILoadStarted, 
        RepositoriesWithWorkspacesPanel.ILoadFinished,
        AccountsPopupPanel.IAccountCreateListener,
        AccountComboBoxItemMenu.IAccountActionsListener,
        IWorkspacesRefreshableView,
        IRepositoriesRefreshableView,
        IRefreshableView
    {
        internal AccountsComboBox AccountsCombo { get { return mAccountsCombo; } }
        internal ProjectsComboBox ProjectsComboBox { get { return mProjectsComboBox; } }
        internal RepositoriesWithWorkspacesPanel RepositoriesWithWorkspacesPanel { get { return mRepositoriesWithWorkspacesPanel; } }
        internal RepositoryDetailsPanel RepositoryDetailsPanel { get { return mRepositoryDetailsPanel; } }
        internal RepositoryMenuOperations RepositoryMenuOperations { get { return mRepositoryMenuOperations; } }
        internal WorkspaceMenuOperations WorkspaceMenuOperations { get { return mWorkspaceMenuOperations; } }
        internal OrganizationsComboBox OrganizationsComboBox { get { return mOrganizationsComboBox; } }

        /// <summary>
        /// The menu operations are built before BuildComponents because BuildContentGrid hands them
        /// to the repositories list panel, and the key handler is attached last, after every
        /// control it routes to exists.
        /// </summary>
        internal RepositoriesPanel(
            Avalonia.Controls.Window window,
            IOpenWorkspace openWorkspace,
            IPlasticWebRestApi restApi,
            IHomePanel homePanel,
            WorkspaceOperations.IDeleteWorkspacesListener deleteWorkspacesListener,
            RepositoryOperations.IDeleteRepositoriesListener deleteRepositoriesListener,
            RepositoryMenuOperations.IGetViewSwitcher getViewSwitcher,
            PlasticFlavor plasticFlavor,
            RepositoryDetailsPanel.IWorkspaceRefreshableView refreshableView,
            IProgressControls progressControls,
            PlasticAvalonia.Ui.NotifyStatusBar notifyStatusBar)
        {
            mWindow = window;
            mRestApi = restApi;
            mHomePanel = homePanel;
            mPlasticFlavor = plasticFlavor;
            mRefreshableView = refreshableView;
            mProgressControls = progressControls;
            mNotifyStatusBar = notifyStatusBar;

            // The account getter is a lambda, so it reads mAccountsCombo when it is called rather
            // than now; the combo is only created later inside BuildComponents, and the ?. yields
            // null for any call made before that.
            mWorkspaceMenuOperations = new WorkspaceMenuOperations(
                window, restApi, this, mProgressControls,
                openWorkspace, () => mAccountsCombo?.SelectedAccount,
                deleteWorkspacesListener,
                plasticFlavor);

            mWorkspacesViewMenu = new WorkspacesViewMenu(mWorkspaceMenuOperations);

            mRepositoryMenuOperations = new RepositoryMenuOperations(
                window, restApi, this, this, mProgressControls, openWorkspace, 
                getViewSwitcher,
                deleteRepositoriesListener,
                plasticFlavor.IsGluon());

            mRepositoriesViewMenu = new RepositoriesViewMenu(
                mRepositoryMenuOperations,
                plasticFlavor.IsGluon());

            BuildComponents(
                mWorkspaceMenuOperations,
                mWorkspacesViewMenu,
                mRepositoryMenuOperations,
                mRepositoriesViewMenu,
                window,
                plasticFlavor);

            // The handler goes through mEventExceptionsCatcher, and Dispose detaches the same
            // method through it, so both calls must name Panel_KeyDown.
            mEventExceptionsCatcher.SetKeyDownEvent(this, Panel_KeyDown);
        }

        internal void SetKeyboardFocusToFirstControl()
        {
            mRepositoriesWithWorkspacesPanel.FocusSelectedItem();
        }

        /// <summary>
        /// The two details panels are null-checked because they are only created the first time a
        /// repository or workspace is shown.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetKeyDownEvent(this, Panel_KeyDown);

            mRepositoriesWithWorkspacesPanel.Dispose();
            mOrganizationsComboBox.Dispose();
            mProjectsComboBox.Dispose();
            mRepositoryDetailsPanel?.Dispose();
            mWorkspaceDetailsPanel?.Dispose();
            mAccountsCombo.Dispose();
            mRepositoriesViewMenu.Dispose();
        }

        internal void ShowNoOrganizationsPanel()
        {
            mRepositoriesWithWorkspacesPanel.ShowNoOrganizationsPanel();
        }

        internal void OpenCreateWorkspaceDialog()
        {
            ((IWorkspaceMenuOperations)mWorkspaceMenuOperations).CreateWorkspace();
        }

        /// <summary>
        /// A null workspace gives null selection data, which is still passed on to the accounts
        /// combo.
        /// </summary>
        internal void SetSelection(WorkspaceInfo wkInfo)
        {
            SelectionData selectionData = SelectionData.CreateFromWorkspace(wkInfo);

            mAccountsCombo.SetSelection(selectionData, true);
        }

        /// <summary>
        /// Only cloud accounts refetch their organizations when the window is activated. The
        /// selected organization's server is passed as the selection so that it can be chosen again
        /// after the refill; when none is selected, the selection is null.
        /// </summary>
        internal void OnPlasticWindowActivated()
        {
            if (mAccountsCombo.SelectedAccount == null)
                return;

            if (mAccountsCombo.SelectedAccount.AccountType != UserAccount.Type.Cloud)
                return;

            SelectionData selectionData = mOrganizationsComboBox.SelectedOrganization != null ?
                new SelectionData(
                    null,
                    mOrganizationsComboBox.SelectedOrganization.Server,
                    null) : null;

            FillOrganizations(mAccountsCombo.SelectedAccount, selectionData);
        }

        void RepositoriesWithWorkspacesListPanel.IShowDetails.CleanDetails()
        {
            CleanDetails();
        }

        /// <summary>
        /// The repository details panel is built once and reused. Each call makes it the border's
        /// child and reloads it for the given repository.
        /// </summary>
        void RepositoriesWithWorkspacesListPanel.IShowDetails.ShowRepositoryDetails(RepositoryInfo repositoryInfo)
        {
            if (mRepositoryDetailsPanel == null)
                mRepositoryDetailsPanel = new RepositoryDetailsPanel(
                    mRepositoryMenuOperations, mRepositoriesViewMenu, mNotifyStatusBar,
                    mRefreshableView, mPlasticFlavor.IsGluon());

            mDetailsPanel.Child = mRepositoryDetailsPanel;
            mRepositoryDetailsPanel.LoadViewForRepository(repositoryInfo);
        }

        /// <summary>
        /// Same lazy create-and-reuse pattern as for repositories, using the workspace operations
        /// and menu.
        /// </summary>
        void RepositoriesWithWorkspacesListPanel.IShowDetails.ShowWorkspaceDetails(WorkspaceGuiEntry workspaceInfo)
        {
            if (mWorkspaceDetailsPanel == null)
                mWorkspaceDetailsPanel = new WorkspaceDetailsPanel(
                    mWorkspaceMenuOperations, mWorkspacesViewMenu, mNotifyStatusBar);

            mDetailsPanel.Child = mWorkspaceDetailsPanel;
            mWorkspaceDetailsPanel.LoadViewForWorkspace(workspaceInfo);
        }

        /// <summary>
        /// The account list is reloaded from storage so that it includes the new account before
        /// that account is selected by name and type.
        /// </summary>
        void AccountsPopupPanel.IAccountCreateListener.OnAccountCreated(string userName, UserAccount.Type type)
        {
            mAccountsCombo.SetAccounts(UserAccounts.Load(), null, false);
            mAccountsCombo.SelectAccount(userName, type);
        }

        /// <summary>
        /// The current selection and the in-memory list are captured before deletion, because
        /// SetAccounts later replaces the combo's list. The equality test uses the == operator on
        /// the two accounts, and the nearest account is looked up in the list after the deleted one
        /// has been removed from it.
        /// </summary>
        void AccountComboBoxItemMenu.IAccountActionsListener.OnAccountDelete(UserAccount deletedAccount)
        {
            UserAccount selectedAccount = mAccountsCombo.SelectedAccount;

            List<UserAccount> memoryAccounts = mAccountsCombo.UserAccountList;

            bool isDeletingSelectedAccount = deletedAccount == selectedAccount;

            UserAccounts.DeleteAccount(deletedAccount, memoryAccounts);

            UserAccount accountToSelect = isDeletingSelectedAccount ?
                UserAccounts.FindNearestAccount(deletedAccount, memoryAccounts): selectedAccount;

            mAccountsCombo.SetAccounts(
                UserAccounts.Load(), null, false);

            // No account is left to select, so the selection is cleared and the home panel
            // switches to account creation.
            if (accountToSelect == null)
            {
                mAccountsCombo.ClearSelectedAccount();
                mHomePanel.ShowCreateAccountPanel();
                return;
            }

            mAccountsCombo.SetSelectedUserName(accountToSelect.UserName, true);
        }

        /// <summary>
        /// Since this is async void, any exception from the dialog or the reload is caught here and
        /// handed to ExceptionsHandler. A null dialog result ends the method without touching the
        /// combo.
        /// </summary>
        async void AccountComboBoxItemMenu.IAccountActionsListener.OnAccountEdit(UserAccount editedAccount)
        {
            try
            {
                CreateAccountDialog.CreateAccountResult result =
                    await CreateAccountDialog.EditCredentialsAsync(
                        editedAccount, mRestApi, mWindow);

                if (result == null)
                    return;

                // The selection is read before SetAccounts reloads the list. If a different
                // account was edited, the previous selection is restored by name and type;
                // otherwise the edited account is selected by the name and type the dialog
                // returned, which may have changed.
                UserAccount selectedAccount = mAccountsCombo.SelectedAccount;

                mAccountsCombo.SetAccounts(UserAccounts.Load(), null, false);

                if (editedAccount != selectedAccount)
                {
                    mAccountsCombo.SelectAccount(selectedAccount.UserName, selectedAccount.AccountType);
                    return;
                }

                mAccountsCombo.SelectAccount(result.UserName, result.Type);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// The projects combo stays disabled until LoadFinished stores the new project list and
        /// re-enables it.
        /// </summary>
        void RepositoriesWithWorkspacesPanel.ILoadStarted.LoadStarted()
        {
            mProjectsComboBox.IsEnabled = false;
        }

        /// <summary>
        /// The projects and the current workspace are kept for ProjectChanged, which builds the
        /// "all projects" list from mProjects and passes mCurrentWorkspace to the list. The
        /// previous organization and project go to SetProjects together with the items to select.
        /// </summary>
        void RepositoriesWithWorkspacesPanel.ILoadFinished.LoadFinished(
            List<ProjectInfo> projects,
            RepositoryInfo repositoryToSelect,
            WorkspaceInfo workspaceToSelect,
            WorkspaceInfo currentWorkspace)
        {
            mRepositoriesWithWorkspacesPanel.ShowRepositoriesPanel();

            mProjects = projects;
            mCurrentWorkspace = currentWorkspace;

            mProjectsComboBox.IsEnabled = true;

            mProjectsComboBox.SetProjects(
                mCurrentOrganization, projects, 
                mCurrentProject, repositoryToSelect, workspaceToSelect);
        }

        /// <summary>
        /// All three refresh entry points share one reload and differ only in which repository or
        /// workspace, if any, is selected afterwards.
        /// </summary>
        void IWorkspacesRefreshableView.RefreshAndSelect(WorkspaceInfo workspaceInfo)
        {
            RefreshAndSelectRepositoryWorkspace(null, workspaceInfo);
        }

        void IRepositoriesRefreshableView.RefreshAndSelect(RepositoryInfo repositoryInfo)
        {
            RefreshAndSelectRepositoryWorkspace(repositoryInfo, null);
        }

        void PlasticGui.IRefreshableView.Refresh()
        {
            RefreshAndSelectRepositoryWorkspace(null, null);
        }

        /// <summary>
        /// For a cloud account the source is the selected organization's server plus the selected
        /// project's repository name, either of which may be null. Any other account loads from its
        /// own server with no project, and a missing account yields a null server.
        /// </summary>
        void RefreshAndSelectRepositoryWorkspace(
            RepositoryInfo repInfo = null, 
            WorkspaceInfo wkInfo = null)
        {
            if (mAccountsCombo.SelectedAccount?.AccountType == UserAccount.Type.Cloud)
            {
                mRepositoriesWithWorkspacesPanel.LoadRepositories(
                    mOrganizationsComboBox.SelectedOrganization?.Server,
                    mProjectsComboBox.SelectedProject?.ProjectRepository.Name,
                    repInfo,
                    wkInfo,
                    false);
                return;
            }

            mRepositoriesWithWorkspacesPanel.LoadRepositories(
                mAccountsCombo.SelectedAccount?.Server,
                null,
                repInfo,
                wkInfo,
                false);
        }

        /// <summary>
        /// A null account is ignored. A cloud account goes through the asynchronous organization
        /// fetch; any other account hides the organization combo, saves its server profile and then
        /// loads that server's repositories, selecting the workspace from the selection data if
        /// there is one.
        /// </summary>
        void AccountSelectionChanged(
            UserAccount userAccount,
            SelectionData selectionData)
        {
            if (userAccount == null)
                return;

            if (userAccount.AccountType == UserAccount.Type.Cloud)
            {
                FillOrganizations(userAccount, selectionData);
                return;
            }

            HideOrganizationCombo();

            WorkspaceInfo wkInfoToSelect = selectionData?.WorkspaceInfo;

            UserAccounts.SaveServerProfile(userAccount, userAccount.Server);

            mRepositoriesWithWorkspacesPanel.LoadRepositories(
                userAccount.Server,
                null,
                null,
                wkInfoToSelect,
                false);
        }

        void CleanDetails()
        {
            mDetailsPanel.Child = null;
        }

        /// <summary>
        /// Keys go to whichever details panel is showing. Only the two details panels are ever set
        /// as the border's child, so a non-null child that is not the repository panel is the
        /// workspace panel.
        /// </summary>
        void Panel_KeyDown(object sender, KeyEventArgs keyEvent)
        {
            if (mDetailsPanel.Child == null)
                return;

            if (mDetailsPanel.Child is RepositoryDetailsPanel)
            {
                mRepositoryDetailsPanel.ProcessKeyDown(keyEvent);
                return;
            }

            mWorkspaceDetailsPanel.ProcessKeyDown(keyEvent);
        }

        /// <summary>
        /// GetOrganizations runs in the waiter's first delegate and writes the captured local; the
        /// second delegate runs after it finishes and reads the result.
        /// </summary>
        void FillOrganizations(
            UserAccount selectedAccount,
            SelectionData selectionData)
        {
            List<OrganizationInfo> organizations = null;

            mRepositoriesWithWorkspacesPanel.ShowProgress();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(() =>
            {
                organizations = GetOrganizations.ForAccount(
                    selectedAccount, mRestApi);
            },
            () =>
            {
                mRepositoriesWithWorkspacesPanel.HideProgress();

                // If the user switched accounts while the fetch was running, the result is
                // dropped, after the progress has already been hidden.
                if (mAccountsCombo.SelectedAccount != selectedAccount)
                    return;

                // A failed fetch shows the log-in panel for this account's user name instead of
                // any organizations.
                if (waiter.Exception != null)
                {
                    HideOrganizationCombo();
                    mRepositoriesWithWorkspacesPanel.ShowLogInIntoPlasticSCMPanel(selectedAccount.UserName);
                    return;
                }

                if (!HasCloudOrganizations(organizations))
                {
                    HideOrganizationCombo();
                    ShowNoOrganizationsPanel();
                    return;
                }

                mOrganizationsComboBox.SetOrganizations(
                    organizations, selectionData);
                ShowOrganizationCombo();
            });
        }

        /// <summary>
        /// True when at least one organization is not on-premise; for example, [OnPremise, Cloud]
        /// gives true, while [OnPremise], an empty list or null gives false.
        /// </summary>
        bool HasCloudOrganizations(List<OrganizationInfo> organizations)
        {
            if (organizations == null || organizations.Count == 0)
                return false;

            foreach (OrganizationInfo org in organizations)
            {
                if (org.Type != OrganizationInfo.OrganizationType.OnPremise)
                    return true;
            }

            return false;
        }

        void ShowOrganizationCombo()
        {
            mOrganizationsComboBox.IsVisible = true;
        }

        void HideOrganizationCombo()
        {
            mOrganizationsComboBox.IsVisible = false;
        }

        /// <summary>
        /// The organization must not be null, because its server is read directly. The server is
        /// saved as the selected account's profile, the repositories load from it, and it is then
        /// written to the GUI config as the cloud server.
        /// </summary>
        void OrganizationChanged(
            OrganizationInfo organization, 
            SelectionData selectionData)
        {
            mCurrentOrganization = organization;
            WorkspaceInfo wkInfoToSelect = selectionData?.WorkspaceInfo;

            UserAccounts.SaveServerProfile(mAccountsCombo?.SelectedAccount, organization.Server);

            mRepositoriesWithWorkspacesPanel.LoadRepositories(
                organization.Server,
                null,
                null,
                wkInfoToSelect,
                false);

            SaveCloudServer.ToPlasticGuiConfig(organization.Server);
        }

        /// <summary>
        /// AllProjects is matched by reference and stands for every project in mProjects: for
        /// example, projects holding two and three repositories give one list of five. A null
        /// project leaves repositories null, and the method returns without changing the list.
        /// </summary>
        void ProjectChanged(
            ProjectInfo projectInfo,
            RepositoryInfo repositoryToSelect,
            WorkspaceInfo workspaceToSelect)
        {
            mCurrentProject = projectInfo;

            List<RepositoryWithWorkspaces> repositories = projectInfo?.Repositories;

            if (projectInfo == ProjectInfo.AllProjects)
            {
                repositories = new List<RepositoryWithWorkspaces>();

                foreach (ProjectInfo project in mProjects)
                {
                    repositories.AddRange(project.Repositories);
                }
            }

            if (repositories == null)
                return;

            mRepositoriesWithWorkspacesPanel.SetRepositories(
                repositories, repositoryToSelect,
                workspaceToSelect, mCurrentWorkspace, mCurrentProject?.ProjectRepository.Name);

            // The filter is applied again because the repository list was just replaced.
            mRepositoriesWithWorkspacesPanel.ApplyFilter();
            mRepositoriesWithWorkspacesPanel.ProjectChanged(projectInfo?.ProjectRepository.Name);
        }

        void BuildComponents(
            WorkspaceMenuOperations workspaceMenuOperations,
            WorkspacesViewMenu workspacesViewMenu,
            RepositoryMenuOperations repositoryMenuOperations,
            RepositoriesViewMenu repositoriesViewMenu,
            Avalonia.Controls.Window window,
            PlasticFlavor plasticFlavor)
        {
            Margin = new Avalonia.Thickness(0);

            mContentPanel = BuildContentGrid(
                workspaceMenuOperations,
                workspacesViewMenu,
                repositoryMenuOperations,
                repositoriesViewMenu,
                window,
                plasticFlavor);

            Children.Add(mContentPanel);
        }

        /// <summary>
        /// Three columns hold the list, an auto-width splitter and the details, split 37:63 by star
        /// width under minimum widths. For example, 1000 units of star space would give 370 and
        /// 630, but the first column is raised to its 374 minimum. Row 0 holds the combos across
        /// all three columns, and row 1 holds the list, splitter and details.
        /// </summary>
        Grid BuildContentGrid(
            WorkspaceMenuOperations workspaceMenuOperations,
            WorkspacesViewMenu workspacesViewMenu,
            RepositoryMenuOperations repositoryMenuOperations,
            RepositoriesViewMenu repositoriesViewMenu,
            Avalonia.Controls.Window window,
            PlasticFlavor plasticFlavor)
        {
            Grid result = new Grid
            {
                Margin = new Avalonia.Thickness(40, 20)
            };

            result.ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition { Width = new(0.37, GridUnitType.Star), MinWidth = MASTER_COLUMN_MIN_WIDTH },
                new ColumnDefinition { Width = new(1, GridUnitType.Auto) },
                new ColumnDefinition { Width = new(0.63, GridUnitType.Star), MinWidth = DETAILS_COLUMN_MIN_WIDTH },
            };

            result.RowDefinitions = new RowDefinitions("Auto,*");

            Panel accountsAndOrganizationsComboArea = CreateAccountsAndOrganizationComboBoxArea(window);

            // This panel is passed four times, once for each callback role the list panel takes,
            // such as showing details and reporting load start and finish.
            mRepositoriesWithWorkspacesPanel = new RepositoriesWithWorkspacesPanel(
                workspaceMenuOperations,
                workspacesViewMenu,
                repositoryMenuOperations,
                repositoriesViewMenu,
                this, this, this, this, mRestApi,
                mWindow,
                plasticFlavor.IsGluon());

            GridSplitter splitter = Splitters.CreateVerticalSplitter();
            splitter.BorderThickness = new Avalonia.Thickness(0);

            // The details border starts without a child; ShowRepositoryDetails,
            // ShowWorkspaceDetails and CleanDetails set its content.
            mDetailsPanel = Borders.CreateBorder(null, new Avalonia.Thickness(1));
            mDetailsPanel.CornerRadius = ThemeCornerRadius.GetCornerRadius(ThemeCornerRadius.Name.TopLeftRounded);

            Grid.SetColumn(accountsAndOrganizationsComboArea, 0);
            Grid.SetColumnSpan(accountsAndOrganizationsComboArea, 3);

            Grid.SetColumn(mRepositoriesWithWorkspacesPanel, 0);
            Grid.SetColumn(splitter, 1);
            Grid.SetColumn(mDetailsPanel, 2);

            Grid.SetRow(accountsAndOrganizationsComboArea, 0);
            Grid.SetRow(mRepositoriesWithWorkspacesPanel, 1);
            Grid.SetRow(splitter, 1);
            Grid.SetRow(mDetailsPanel, 1);

            result.Children.Add(accountsAndOrganizationsComboArea);
            result.Children.Add(mRepositoriesWithWorkspacesPanel);
            result.Children.Add(splitter);
            result.Children.Add(mDetailsPanel);

            return result;
        }

        /// <summary>
        /// The combos are placed left to right. The organization and project combos start hidden
        /// and are only made visible by the code that fills them for cloud accounts.
        /// </summary>
        Panel CreateAccountsAndOrganizationComboBoxArea(Avalonia.Controls.Window window)
        {
            StackPanel result = new()
            {
                Orientation = Orientation.Horizontal,
                Margin = new(0, 0, 0, 10),
                Spacing = 5
            };

            // The panel is passed twice so that the combo can report both account creation and the
            // delete and edit actions from its item menu.
            mAccountsCombo = new AccountsComboBox(
                AccountSelectionChanged, this, this, mRestApi,
                window);

            mOrganizationsComboBox = new OrganizationsComboBox(
                OrganizationChanged)
            {
                VerticalAlignment = VerticalAlignment.Stretch,
                IsVisible = false,
            };

            mProjectsComboBox = new ProjectsComboBox(
                ProjectChanged)
            {
                VerticalAlignment = VerticalAlignment.Stretch,
                IsVisible = false,
            };

            result.Children.Add(mAccountsCombo);
            result.Children.Add(mOrganizationsComboBox);
            result.Children.Add(mProjectsComboBox);

            return result;
        }

        /// <summary>
        /// Describes what to select after a reload: a server profile, an organization server and a
        /// workspace, any of which may be null depending on how the data was built.
        /// </summary>
        internal class SelectionData
        {
            internal ServerProfile ServerProfile { get; }
            internal string OrganizationServer { get; }
            internal WorkspaceInfo WorkspaceInfo { get; }

            /// <summary>
            /// Null in gives null out. The server comes from the workspace's repository spec; when
            /// no profile matches that server, a profile built from the client config data is used
            /// instead. That profile's server also stands in for the organization server when the
            /// spec gives none.
            /// </summary>
            internal static SelectionData CreateFromWorkspace(WorkspaceInfo wkInfo)
            {
                if (wkInfo == null)
                    return null;

                string server = PlasticGui.Plastic.API.GetRepositorySpec(wkInfo)?.Server;

                ServerProfile profile =
                    CmConnection.Get().GetProfileManager().GetProfileForServer(server);
                if (profile == null)
                {
                    profile = BuildWellKnownServerProfile.ForClientConfigData(
                        ClientConfig.Get().GetClientConfigData());
                }

                return new SelectionData(
                    profile,
                    server ?? profile.Server,
                    wkInfo);
            }

            internal SelectionData(
                ServerProfile serverProfile, string organizationServer, WorkspaceInfo workspaceInfo)
            {
                ServerProfile = serverProfile;
                OrganizationServer = organizationServer;
                WorkspaceInfo = workspaceInfo;
            }
        }

        internal interface IHomePanel
        {
            void ShowCreateAccountPanel();
        }

        /// <summary>
        /// Minimum widths, in Avalonia layout units, of the list column and the details column.
        /// </summary>
        const int MASTER_COLUMN_MIN_WIDTH = 374;
        const int DETAILS_COLUMN_MIN_WIDTH = 400;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new();

        AccountsComboBox mAccountsCombo;
        RepositoriesWithWorkspacesPanel mRepositoriesWithWorkspacesPanel;
        OrganizationsComboBox mOrganizationsComboBox;
        ProjectsComboBox mProjectsComboBox;
        Border mDetailsPanel;

        RepositoryDetailsPanel mRepositoryDetailsPanel;
        WorkspaceDetailsPanel mWorkspaceDetailsPanel;
        Grid mContentPanel;

        /// <summary>
        /// Load state stored by LoadFinished and the combo callbacks and read later by
        /// ProjectChanged and by the next SetProjects call.
        /// </summary>
        List<ProjectInfo> mProjects;
        OrganizationInfo mCurrentOrganization;
        ProjectInfo mCurrentProject;
        WorkspaceInfo mCurrentWorkspace;

        readonly Avalonia.Controls.Window mWindow;
        readonly WorkspaceMenuOperations mWorkspaceMenuOperations;
        readonly IProgressControls mProgressControls;
        readonly NotifyStatusBar mNotifyStatusBar;
        readonly RepositoryMenuOperations mRepositoryMenuOperations;
        readonly WorkspacesViewMenu mWorkspacesViewMenu;
        readonly RepositoriesViewMenu mRepositoriesViewMenu;
        readonly HomePanel.ITopbarContainer mTopbarContainer;
        readonly PlasticFlavor mPlasticFlavor;
        readonly RepositoryDetailsPanel.IWorkspaceRefreshableView mRefreshableView;
        readonly IPlasticWebRestApi mRestApi;
        readonly IHomePanel mHomePanel;
    }
}
