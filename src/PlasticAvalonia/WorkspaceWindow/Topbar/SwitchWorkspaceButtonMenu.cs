/*
 * Builds the drop-down menu for the switch-workspace button: one entry for each recent workspace,
 * then fixed entries for the workspaces and repositories views. The recent workspaces list is
 * loaded and saved on a thread pool thread and published under a lock, and the UI thread reads it
 * when building the menu. Opening a workspace goes through IOpenWorkspace on the dispatcher. Click
 * handlers are registered on each rebuilt menu and removed from the previous one, so handlers do
 * not pile up across clicks.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;
using AppUiFramework.Threading;

using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.LogWrapper;

using PlasticGui;
using PlasticGui.EventTracking;
using PlasticGui.WorkspaceWindow.Topbar;

namespace PlasticAvalonia.WorkspaceWindow.Topbar
{
    internal class SwitchWorkspaceButtonMenu
    {
        internal MenuItem ViewWorkspacesMenuItem
        {
            get => mViewWorkspacesMenuItem;
        }

        internal MenuItem ViewRepositoriesMenuItem
        {
            get => mViewRepositoriesMenuItem;
        }

        internal SwitchWorkspaceButtonMenu(IOpenWorkspace openWorkspace)
        {
            mOpenWorkspace = openWorkspace;
        }

        internal void SetWorkspace(WorkspaceInfo wkInfo)
        {
            mCurrentWkInfo = wkInfo;
            // Recording the workspace runs in the background, so the menu may still show the older
            // list for a short time.
            InitRecentWorkspaceList(wkInfo);
        }

        internal void ReloadRecentWorkspaces()
        {
            // Reloads without adding or saving; errors are only logged, because nothing on the
            // thread pool thread would catch them.
            PlasticThreadPool.Run(delegate(object o)
            {
                try
                {
                    SetRecentWorkspaces(LoadRecentWorkspaces());
                }
                catch (System.Exception ex)
                {
                    mLog.ErrorFormat("Error reloading recent workspaces: {0}", ex.Message);
                    mLog.DebugFormat("Stack trace: {0}", ex.StackTrace);
                }
            });
        }

        internal ContextMenu GetMenu()
        {
            // Returns null until a background load has published a list at least once.
            if (GetRecentWorkspaces() == null)
                return null;

            if (mContextMenu != null)
                DisposeContextMenu(mContextMenu);

            mContextMenu = CreateContextMenu();
            return mContextMenu;
        }

        internal void Dispose()
        {
            if (mContextMenu == null)
                return;

            DisposeContextMenu(mContextMenu);
        }

        async void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem menuItem = sender as MenuItem;

                // The tags are private sentinel objects compared by reference, so they can never
                // match a WorkspaceInfo tag.
                if (menuItem.Tag == mViewWorkspacesMenuItemTag)
                {
                    TrackFeatureUseEvent.For(
                        GetEventCloudOrganization.Default(),
                        "switch workspace button view workspaces");

                    PlasticDispatcher.Post(mOpenWorkspace.ShowWorkspacesView);
                    return;
                }

                if (menuItem.Tag == mViewRepositoriesMenuItemTag)
                {
                    TrackFeatureUseEvent.For(
                        GetEventCloudOrganization.Default(),
                        "switch workspace button view repositories");

                    PlasticDispatcher.Post(mOpenWorkspace.ShowRepositoriesView);
                    return;
                }

                // Any other item carries a WorkspaceInfo tag; a null result is handled by
                // OpenWorkspace.
                WorkspaceInfo wkInfo = menuItem.Tag as WorkspaceInfo;

                PlasticDispatcher.Post(() => OpenWorkspace(wkInfo));
            }
            catch (System.Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        void OpenWorkspace(WorkspaceInfo wkInfo)
        {
            if (wkInfo == null)
                return;

            // Moves the chosen workspace into the recent list before opening it.
            InitRecentWorkspaceList(wkInfo);

            mOpenWorkspace.OpenWorkspace(wkInfo);
        }

        void InitRecentWorkspaceList(WorkspaceInfo wkInfo)
        {
            // Temporary workspaces are never added to the recent list.
            if (wkInfo.IsTemporary)
                return;

            PlasticThreadPool.Run(delegate(object o)
            {
                try
                {
                    // Builds the list from all known workspaces, adds this one, saves, and only
                    // then publishes it for the menu.
                    RecentWorkspacesList recentWorkspaces = LoadRecentWorkspaces();

                    recentWorkspaces.Add(wkInfo);

                    recentWorkspaces.Save();

                    SetRecentWorkspaces(recentWorkspaces);
                }
                catch (System.Exception ex)
                {
                    mLog.ErrorFormat("Error loading recent workspaces: {0}", ex.Message);
                    mLog.DebugFormat("Stack trace: {0}", ex.StackTrace);
                }
            });
        }

        ContextMenu CreateContextMenu()
        {
            List<Control> menuItems = new List<Control>();

            // For example, three recent workspaces give three items, a separator and the two fixed
            // items: six controls, of which five are menu items that get click handlers.
            foreach (WorkspaceInfo wkInfo in GetRecentWorkspaces().AsList())
            {
                MenuItem item = MenuBuilder.BuildMenuItem(
                    wkInfo.Name, GetWorkspaceImage(wkInfo));

                item.Tag = wkInfo;

                menuItems.Add(item);
            }

            // The separator is added only when at least one recent workspace is listed.
            if (menuItems.Count > 0)
                menuItems.Add(new Separator());

            mViewWorkspacesMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.ViewAllWorkspaces));

            mViewWorkspacesMenuItem.Tag = mViewWorkspacesMenuItemTag;

            mViewRepositoriesMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.Repositories));

            mViewRepositoriesMenuItem.Tag = mViewRepositoriesMenuItemTag;

            menuItems.Add(mViewWorkspacesMenuItem);
            menuItems.Add(mViewRepositoriesMenuItem);

            foreach (MenuItem item in 
                GetMenuItems(menuItems))
            {
                mEventExceptionsCatcher.SetClickEvent(item, MenuItem_Click);
            }

            return MenuBuilder.BuildMenu(menuItems);
        }

        Image GetWorkspaceImage(WorkspaceInfo wkInfo)
        {
            // Matches by Id, so the current workspace gets a distinct icon even when it is a
            // different WorkspaceInfo instance.
            bool bIsCurrentWorkspace = mCurrentWkInfo != null && mCurrentWkInfo.Id.Equals(wkInfo.Id);

            IImage image = PlasticImages.GetWorkspaceIcon(
                bIsCurrentWorkspace, wkInfo.IsDynamic, AppUiFramework.Theme.ThemeBrushes.Name.MenuItemIconFg);

            return AppUiFramework.ControlBuilder.Images.CreateMenuImage(image);
        }

        void DisposeContextMenu(ContextMenu menu)
        {
            foreach (MenuItem item in GetMenuItems(menu.ItemsSource))
            {
                mEventExceptionsCatcher.UnsetClickEvent(item, MenuItem_Click);
            }
        }

        static IEnumerable<MenuItem> GetMenuItems(IEnumerable menuItems)
        {
            // OfType skips the Separator, so handlers are set and unset on menu items only.
            return menuItems.OfType<MenuItem>();
        }

        RecentWorkspacesList LoadRecentWorkspaces()
        {
            WorkspaceInfo[] wkInfos = Plastic.API.GetAllWorkspacesArray();

            // A null array from the API becomes an empty list.
            List<WorkspaceInfo> allWorkspaces = wkInfos == null ? new List<WorkspaceInfo>() : wkInfos.ToList();

            return new RecentWorkspacesList(
                PlasticGuiConfig.Get().Configuration.RecentWorkspacesCount, allWorkspaces);
        }

        RecentWorkspacesList GetRecentWorkspaces()
        {
            // The lock guards the list, which thread pool callbacks write and the UI thread reads.
            lock (mLock)
            {
                return mRecentWorkspaceList;
            }
        }

        void SetRecentWorkspaces(RecentWorkspacesList recentWorkspaces)
        {
            lock (mLock)
            {
                mRecentWorkspaceList = recentWorkspaces;
            }
        }

        static readonly ILog mLog = LogManager.GetLogger("SwitchWorkspaceButtonMenu");

        /// <summary>
        /// Used only to choose the current-workspace icon.
        /// </summary>
        WorkspaceInfo mCurrentWkInfo;
        RecentWorkspacesList mRecentWorkspaceList;
        ContextMenu mContextMenu;
        MenuItem mViewWorkspacesMenuItem;
        MenuItem mViewRepositoriesMenuItem;

        readonly IOpenWorkspace mOpenWorkspace;
        readonly object mLock = new();
        readonly object mViewWorkspacesMenuItemTag = new();
        readonly object mViewRepositoriesMenuItemTag = new();
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
