/*
 * Home screen of the window. A sidebar is docked on the left, and the remaining space is a content
 * area wrapped in a progress overlay. The repositories and workspaces panels share that overlay's
 * progress controls. Each panel gets its own NotifyStatusBar, and their messages reach the window
 * status bar only while the sidebar shows that panel's view. ShowPanel swaps what the content area
 * displays. The create-account panel replaces it when no accounts exist or when the repositories
 * panel asks for it, and closing it returns to the repositories view. Dispose releases the child
 * panels.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;

using Codice.CM.Common;
using Codice.Client.Common.WebApi;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Home;
using PlasticGui.WorkspaceWindow.Home.Repositories;
using PlasticGui.WorkspaceWindow.Home.Workspaces;

using AppUiFramework;
using AppUiFramework.Controls;

using PlasticAvalonia.Home.Repositories;
using PlasticAvalonia.Home.Repositories.Accounts;
using PlasticAvalonia.Home.Repositories.Accounts.CreateAccount;
using PlasticAvalonia.Home.Repositories.Details;
using PlasticAvalonia.Home.Workspaces;
using PlasticAvalonia.Ui;

namespace PlasticAvalonia.Home
{
    internal partial class HomePanel : DockPanel,
        RepositoriesPanel.IHomePanel,
        CreateAccountPanel.IContainer,
        NotifyStatusBar.INotify,
        IDisposable
    {
        internal HomeSidebar Sidebar { get { return mSidebar; } }
        internal IProgressControls ProgressControls { get { return mProgressControls; } }
        internal RepositoriesPanel RepositoriesPanel { get { return mRepositoriesPanel; } }
        internal WorkspacesPanel WorkspacesPanel { get { return mWorkspacesPanel; } }

        internal HomePanel(
            Window window,
            WindowStatusBar statusBar,
            IOpenWorkspace openWorkspace,
            IPlasticWebRestApi restApi,
            WorkspaceInfo currentWkInfo,
            WorkspaceOperations.IDeleteWorkspacesListener deleteWorkspacesListener,
            RepositoryOperations.IDeleteRepositoriesListener deleteRepositoriesListener,
            ITopbarContainer topbarContainer,
            RepositoryMenuOperations.IGetViewSwitcher getViewSwitcher,
            PlasticFlavor plasticFlavor,
            RepositoryDetailsPanel.IWorkspaceRefreshableView refreshableView)
        {
            mWindow = window;
            mStatusBar = statusBar;
            mRestApi = restApi;

            mContent = new DockPanel();
            // The overlay wraps mContent, so the overlay, not mContent, is what gets added to the
            // layout below.
            OverlayProgressControl overlay = new OverlayProgressControl(mContent);
            mProgressControls = new ProgressControlsForViews(overlay);

            // Both panels are built before the sidebar, which receives them.
            mRepositoriesPanel = new RepositoriesPanel(
                window, openWorkspace, restApi, this, deleteWorkspacesListener,
                deleteRepositoriesListener, getViewSwitcher, plasticFlavor, refreshableView,
                mProgressControls, new NotifyStatusBar(ViewType.Repositories, this));
            mWorkspacesPanel = new WorkspacesPanel(
                window, openWorkspace, restApi, deleteWorkspacesListener, plasticFlavor,
                mProgressControls, new NotifyStatusBar(ViewType.Workspaces, this));

            mSidebar = new HomeSidebar(this, openWorkspace, mRepositoriesPanel, mWorkspacesPanel);
            mSidebar.SetSelection(currentWkInfo);

            DockPanel.SetDock(mSidebar, Dock.Left);
            Children.Add(mSidebar);
            // As the last DockPanel child, the overlay fills the space to the right of the
            // sidebar.
            Children.Add(overlay);

            // The repositories view is selected first, so if LoadAccounts finds no accounts the
            // create-account panel then replaces it.
            ShowView(ViewType.Repositories);
            LoadAccounts(currentWkInfo);
        }

        internal void ShowView(ViewType viewType)
        {
            mSidebar.Select(viewType);
        }

        internal void ShowPanel(Control panel)
        {
            // Clearing first keeps exactly one panel in the content area.
            mContent.Children.Clear();
            mContent.Children.Add(panel);
        }

        internal void SetKeyboardFocusToFirstControl()
        {
            mSidebar.SetKeyboardFocusToCurrentView();
        }

        internal void Dispose()
        {
            // The create-account panel exists only while shown, hence the null check.
            mCreateAccountPanel?.Dispose();
            mRepositoriesPanel.Dispose();
            mWorkspacesPanel.Dispose();
        }

        /// <summary>
        /// The explicit interface member forwards to the internal Dispose, so both routes release
        /// the same panels.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose();
        }

        void RepositoriesPanel.IHomePanel.ShowCreateAccountPanel()
        {
            // A new panel is created for each request.
            mCreateAccountPanel = new CreateAccountContainerPanel(mRestApi, this, mWindow);
            ShowPanel(mCreateAccountPanel);
        }

        void CreateAccountPanel.IContainer.Activate()
        {
            mWindow.Activate();
        }

        void CreateAccountPanel.IContainer.Close(DialogResult dialogResult)
        {
            // The user name and account type are read before the panel is disposed below.
            if (dialogResult == DialogResult.OK)
                ((AccountsPopupPanel.IAccountCreateListener)mRepositoriesPanel).OnAccountCreated(
                    mCreateAccountPanel.UserName, mCreateAccountPanel.AccountType);
            mCreateAccountPanel?.Dispose();
            mCreateAccountPanel = null;
            // Both the view and the panel are set, so the sidebar and the content area end up
            // showing repositories.
            ShowView(ViewType.Repositories);
            ShowPanel(mRepositoriesPanel);
        }

        void NotifyStatusBar.INotify.ShowMessage(ViewType viewType, NotifyStatusBar.Message message)
        {
            // The null-conditional also covers messages raised while the panels are built, before
            // mSidebar is assigned; null never equals a view type, so those messages are dropped.
            if (mSidebar?.CurrentViewType != viewType)
                return;

            mStatusBar.SetStatusBarMessage(message);
        }

        void LoadAccounts(WorkspaceInfo currentWkInfo)
        {
            List<UserAccount> accounts = UserAccounts.Load();
            // The initially selected account is based on the workspace that is currently open.
            mRepositoriesPanel.AccountsCombo.SetAccounts(
                accounts, RepositoriesPanel.SelectionData.CreateFromWorkspace(currentWkInfo), true);

            // With no stored accounts, the user is sent straight to account creation.
            if (accounts.Count == 0)
                ((RepositoriesPanel.IHomePanel)this).ShowCreateAccountPanel();
        }

        CreateAccountContainerPanel mCreateAccountPanel;

        readonly Window mWindow;
        readonly WindowStatusBar mStatusBar;
        readonly IPlasticWebRestApi mRestApi;
        readonly DockPanel mContent;
        readonly IProgressControls mProgressControls;
        readonly HomeSidebar mSidebar;
        readonly RepositoriesPanel mRepositoriesPanel;
        readonly WorkspacesPanel mWorkspacesPanel;
    }
}
