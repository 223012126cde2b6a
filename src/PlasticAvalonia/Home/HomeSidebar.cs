/*
 * A two-entry list that switches the home screen between a repositories panel and a workspaces
 * panel. Selecting an entry raises SelectionChanged, and the handler stores the entry's view type
 * and asks the home panel to show the matching panel. Window activation, refresh and keyboard
 * focus are sent to the panel that matches the stored view type, and any type other than
 * Workspaces goes to the repositories panel. CreateAndOpenWorkspace makes a folder under the
 * configured default root, or under the user profile when no root is set. It then creates a
 * workspace there and passes it to the open-workspace callback.
 */
using System.Collections.Generic;
using System.IO;

using Avalonia.Controls;

using Codice.CM.Common;

using PlasticGui;

using PlasticAvalonia.Home.Repositories;
using PlasticAvalonia.Home.Workspaces;

namespace PlasticAvalonia.Home
{
    internal class HomeSidebar : ListBox
    {
        internal ViewType CurrentViewType { get { return mCurrentViewType; } }

        protected override System.Type StyleKeyOverride => typeof(ListBox);

        internal HomeSidebar(
            HomePanel homePanel,
            IOpenWorkspace openWorkspace,
            RepositoriesPanel repositoriesPanel,
            WorkspacesPanel workspacesPanel)
        {
            mHomePanel = homePanel;
            mOpenWorkspace = openWorkspace;
            mRepositoriesPanel = repositoriesPanel;
            mWorkspacesPanel = workspacesPanel;

            BuildComponents();
        }

        /// <summary>
        /// Setting SelectedItem raises SelectionChanged when the selection actually changes, and
        /// that handler updates the current view type. A view type with no matching entry, such as
        /// None, leaves the selection as it is.
        /// </summary>
        internal void Select(ViewType viewType)
        {
            foreach (HomeSidebarItem item in mItems)
            {
                if (item.ViewType == viewType)
                    SelectedItem = item;
            }
        }

        internal void OpenCreateWorkspaceDialog()
        {
            // The repositories entry is selected first so the repositories panel is already on
            // screen when its dialog opens.
            Select(ViewType.Repositories);
            mRepositoriesPanel.OpenCreateWorkspaceDialog();
        }

        internal void CreateAndOpenWorkspace(RepositorySpec repSpec)
        {
            // Example: with no configured root and a profile folder of /home/u, repository "game"
            // gets /home/u/wkspaces/game.
            string root = PlasticGuiConfig.Get().Configuration.DefaultWorkspaceRoot;
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(
                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "wkspaces");

            string wkPath = Path.Combine(root, repSpec.Name);
            // CreateDirectory also creates missing parent folders and does nothing if the folder
            // already exists.
            Directory.CreateDirectory(wkPath);

            mOpenWorkspace.OpenWorkspace(
                PlasticGui.Plastic.API.CreateWorkspace(repSpec.Name, wkPath, repSpec));
        }

        internal void SetSelection(WorkspaceInfo wkInfo)
        {
            if (wkInfo == null)
                return;

            mRepositoriesPanel.SetSelection(wkInfo);
            mWorkspacesPanel.SetSelection(wkInfo);
        }

        internal void OnPlasticWindowActivated()
        {
            // This also covers None, before any entry has been selected, which goes to the
            // repositories panel.
            if (mCurrentViewType == ViewType.Workspaces)
            {
                mWorkspacesPanel.OnPlasticWindowActivated();
                return;
            }

            mRepositoriesPanel.OnPlasticWindowActivated();
        }

        internal void RefreshCurrentView()
        {
            IRefreshableView view = mCurrentViewType == ViewType.Workspaces ?
                mWorkspacesPanel : mRepositoriesPanel;
            view.Refresh();
        }

        internal void SetKeyboardFocusToCurrentView()
        {
            if (mCurrentViewType == ViewType.Workspaces)
            {
                mWorkspacesPanel.SetKeyboardFocusToFirstControl();
                return;
            }

            mRepositoriesPanel.SetKeyboardFocusToFirstControl();
        }

        void Sidebar_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            HomeSidebarItem item = SelectedItem as HomeSidebarItem;
            // A cleared selection leaves the previous view type and panel in place.
            if (item == null)
                return;

            mCurrentViewType = item.ViewType;
            mHomePanel.ShowPanel(mCurrentViewType == ViewType.Workspaces ?
                mWorkspacesPanel : mRepositoriesPanel);
        }

        void BuildComponents()
        {
            mItems.Add(new HomeSidebarItem(
                ViewType.Repositories, AppUiFramework.PlasticImages.Name.RepositoryIcon));
            mItems.Add(new HomeSidebarItem(
                ViewType.Workspaces, AppUiFramework.PlasticImages.Name.WorkspaceLocal));

            ItemsSource = mItems;
            SelectionChanged += Sidebar_SelectionChanged;
        }

        /// <summary>
        /// Stays None until the first selection event fires.
        /// </summary>
        ViewType mCurrentViewType = ViewType.None;

        readonly List<HomeSidebarItem> mItems = new List<HomeSidebarItem>();
        readonly HomePanel mHomePanel;
        readonly IOpenWorkspace mOpenWorkspace;
        readonly RepositoriesPanel mRepositoriesPanel;
        readonly WorkspacesPanel mWorkspacesPanel;
    }
}
