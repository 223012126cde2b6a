/*
 * Builds the gear drop-down in the top bar, whose context menu holds version update items,
 * preferences, dark theme, zoom, documentation, about, switching to the other application flavor
 * and, on cloud editions, a dashboard link. Click handlers are attached through one exceptions
 * catcher while building and detached in Dispose, so the owner must call Dispose when the control
 * goes away. The new-version logic drives the control through the IPushNotification methods, which
 * swap the check-for-updates item for an update or install item and show a warning dot on the
 * button. Window actions go through the IWindowHandler given to the constructor. SetWorkspace
 * supplies the workspace used when switching flavor and when tracking that event.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Interactivity;
using Avalonia.Layout;

using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.CM.Common;
using Codice.Utils;

using PlasticGui;
using PlasticGui.EventTracking;
using PlasticGui.NewVersion;

using PlasticAvalonia.Ui;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;
using AppUiFramework.Theme;

using PlasticAvalonia.WorkspaceWindow.Topbar;

namespace PlasticAvalonia.WorkspaceWindow.Topbar
{
    /// <summary>
    /// Implements IPushNotification so that the new-version logic can change this menu without
    /// touching its controls.
    /// </summary>
    public class OptionsContextMenuButton :
        Avalonia.Controls.Panel,
        NewVersionNotificationLogic.IPushNotification
    {
        internal ContextMenu Menu { get { return mMenu; } }
        internal MenuItem UpdateVersionMenuItem { get { return mUpdateVersionMenuItem; } }
        internal MenuItem InstallVersionMenuItem { get { return mInstallVersionMenuItem; } }
        internal MenuItem CheckForUpdatesMenuItem { get { return mCheckForUpdatesMenuItem; } }
        internal MenuItem OpenUnityDashboardMenuItem { get { return mOpenUnityDashboardMenuItem; } }
        internal MenuItem DocumentationMenuItem { get { return mDocumentationMenuItem; } }
        internal Control PushNotification { get { return mPushNotification; } }
        internal CheckMenuItem DarkThemeMenuItem { get { return mDarkThemeMenuItem; } }

        internal OptionsContextMenuButton(
            IWindowHandler windowHandler,
            PlasticFlavor flavor)
        {
            mWindowHandler = windowHandler;
            mFlavor = flavor;

            // BuildComponents must run first, because UpdateMenuItems reads the dark-theme item it
            // creates and sets that item's check mark to match the current theme.
            BuildComponents();
            UpdateMenuItems();
        }

        /// <summary>
        /// Stores the workspace that SwitchToPlasticGluon_Click launches into, and that TrackEvent
        /// uses to find the repository for event tracking.
        /// </summary>
        internal void SetWorkspace(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
        }

        /// <summary>
        /// Detaches every click handler attached in BuildComponents, including the dashboard
        /// item's, even when that item was left out of the menu. The zoom items run commands rather
        /// than click handlers, so they have nothing to detach.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mDarkThemeMenuItem.MenuItem, DarkTheme_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mPreferencesMenuItem, Preferences_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mAboutMenuItem, About_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mDocumentationMenuItem, Documentation_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mSwitchToPlasticGluonMenuItem, SwitchToPlasticGluon_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mUpdateVersionMenuItem, UpdateVersion_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mInstallVersionMenuItem, InstallVersion_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCheckForUpdatesMenuItem, CheckForUpdates_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mOpenUnityDashboardMenuItem, OpenUnityDashboard_Click);
        }

        /// <summary>
        /// Shows the update item and the warning dot and hides check-for-updates. The install item
        /// is left as it is, so only Hide clears both version items.
        /// </summary>
        void NewVersionNotificationLogic.IPushNotification.ShowForUpdate()
        {
            mUpdateVersionMenuItem.IsVisible = true;
            mPushNotification.IsVisible = true;
            mCheckForUpdatesMenuItem.IsVisible = false;
        }

        void NewVersionNotificationLogic.IPushNotification.ShowForInstall(
            Action installNewVersionAction)
        {
            // Kept for InstallVersion_Click, which invokes it with no null check. The install item
            // becomes visible only here, so the action is set before that item can be clicked.
            // Hide does not clear it.
            mInstallNewVersion = installNewVersionAction;

            mInstallVersionMenuItem.IsVisible = true;
            mPushNotification.IsVisible = true;
            mCheckForUpdatesMenuItem.IsVisible = false;
        }

        /// <summary>
        /// Restores the resting state: both version items and the dot are hidden, and
        /// check-for-updates is shown again.
        /// </summary>
        void NewVersionNotificationLogic.IPushNotification.Hide()
        {
            mInstallVersionMenuItem.IsVisible = false;
            mUpdateVersionMenuItem.IsVisible = false;
            mPushNotification.IsVisible = false;
            mCheckForUpdatesMenuItem.IsVisible = true;
        }

        void NewVersionNotificationLogic.IPushNotification
            .NotifyDownloadNewVersionStarted()
        {
        }

        /// <summary>
        /// Toggles between dark and light, then syncs the check mark. For example, if the current
        /// theme is Dark, it switches to Light and UpdateMenuItems unchecks the item.
        /// </summary>
        void DarkTheme_Click(object sender, EventArgs args)
        {
            AppTheme.SwitchTheme(AppTheme.CurrentTheme == AppTheme.Name.Dark ?
                AppTheme.Name.Light : AppTheme.Name.Dark);

            UpdateMenuItems();
        }

        void Preferences_Click(object sender, EventArgs args)
        {
            mWindowHandler.LaunchPreferencesWindow();
        }

        void About_Click(object sender, EventArgs args)
        {
            mWindowHandler.LaunchAboutWindow();
        }

        void Documentation_Click(object sender, EventArgs args)
        {
            OpenBrowser.TryOpen(DOCUMENTATION_URL);
        }

        void OpenUnityDashboard_Click(object sender, EventArgs args)
        {
            OpenBrowser.TryOpen(UnityUrl.UnityDashboard.Plastic.Get());
        }

        /// <summary>
        /// The item's label was chosen in BuildComponents from the same IsGluon() test. A click
        /// therefore always launches the other application in the current workspace, records which
        /// direction the switch went, and then closes this application.
        /// </summary>
        void SwitchToPlasticGluon_Click(object sender, EventArgs e)
        {
            if (mFlavor.IsGluon())
            {
                TrackEvent("switch to Plastic SCM");

                LaunchPlasticX.InWorkspace(mWkInfo);
                mWindowHandler.CloseApplication();
                return;
            }

            TrackEvent("switch to Gluon");

            LaunchGluonX.InWorkspace(mWkInfo);
            mWindowHandler.CloseApplication();
        }

        /// <summary>
        /// Update and check-for-updates both open the new-version window; they differ only in the
        /// tracked event name.
        /// </summary>
        void UpdateVersion_Click(object sender, EventArgs e)
        {
            TrackFeatureUseEvent.For(
                GetEventCloudOrganization.Default(),
                "update version click");

            mWindowHandler.LaunchNewVersionWindow();
        }

        void InstallVersion_Click(object sender, EventArgs e)
        {
            TrackFeatureUseEvent.For(
                GetEventCloudOrganization.Default(),
                "install new version click");

            mInstallNewVersion();
        }

        void CheckForUpdates_Click(object sender, RoutedEventArgs e)
        {
            TrackFeatureUseEvent.For(
                GetEventCloudOrganization.Default(),
                "check for updates click");

            mWindowHandler.LaunchNewVersionWindow();
        }

        /// <summary>
        /// With a workspace set, the event is attributed to that workspace's repository spec.
        /// Without one, it goes to the default cloud organization, which is also where every
        /// version-related event in this class is recorded.
        /// </summary>
        void TrackEvent(string featureName)
        {
            if (mWkInfo != null)
            {
                TrackFeatureUseEvent.For(
                    Plastic.API.GetRepositorySpec(
                        mWkInfo),
                    featureName);

                return;
            }

            TrackFeatureUseEvent.For(
                GetEventCloudOrganization.Default(),
                featureName);
        }

        void UpdateMenuItems()
        {
            mDarkThemeMenuItem.IsChecked = AppTheme.CurrentTheme ==
                AppTheme.Name.Dark;
        }

        /// <summary>
        /// Builds every item and wires its click handler, then assembles the menu in display order.
        /// Only after that does it create the button, because BuildOptionsButton hands mMenu to the
        /// drop-down and mMenu must already exist.
        /// </summary>
        void BuildComponents()
        {
            mUpdateVersionMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.UpdateAvailableLink),
                PlasticImages.Name.StatusOutdated);
            // The update and install items start hidden, and only ShowForUpdate and ShowForInstall
            // reveal them. Check-for-updates starts visible.
            mUpdateVersionMenuItem.IsVisible = false;
            mEventExceptionsCatcher.SetClickEvent(
                mUpdateVersionMenuItem, UpdateVersion_Click);

            mInstallVersionMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.InstallNewVersionLink),
                PlasticImages.Name.Install);
            mInstallVersionMenuItem.IsVisible = false;
            mEventExceptionsCatcher.SetClickEvent(
                mInstallVersionMenuItem, InstallVersion_Click);

            mCheckForUpdatesMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.CheckForUpdatesLink),
                PlasticImages.Name.Install);
            mEventExceptionsCatcher.SetClickEvent(
                mCheckForUpdatesMenuItem, CheckForUpdates_Click);

            mVersionMenuSeparator = new Separator();

            mPreferencesMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.Preferences),
                PlasticImages.Name.Settings);

            mPreferencesMenuItem.InputGesture = GetPlasticShortcut.ForAppMenuPreferences();

            mEventExceptionsCatcher.SetClickEvent(
                mPreferencesMenuItem, Preferences_Click);

            // The about and switch labels depend on the flavor. When IsGluon() is true, the about
            // item uses Gluon_AboutMenu and the switch item uses
            // HomeTopbarSwitchToPlasticMenuItem; otherwise each uses the opposite text.
            mAboutMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                mFlavor.IsGluon() ?
                    PlasticLocalization.Name.Gluon_AboutMenu :
                    PlasticLocalization.Name.Plastic_AboutMenu));
            mEventExceptionsCatcher.SetClickEvent(
                mAboutMenuItem, About_Click);

            mSwitchToPlasticGluonMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                mFlavor.IsGluon() ?
                    PlasticLocalization.Name.HomeTopbarSwitchToPlasticMenuItem :
                    PlasticLocalization.Name.HomeTopbarSwitchToGluonMenuItem));
            mEventExceptionsCatcher.SetClickEvent(
                mSwitchToPlasticGluonMenuItem, SwitchToPlasticGluon_Click);

            // BuildCheckMenuItem returns a wrapper. The click handler and the menu list use its
            // inner MenuItem, while IsChecked is set on the wrapper itself.
            mDarkThemeMenuItem = MenuBuilder.BuildCheckMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.DarkTheme));
            mEventExceptionsCatcher.SetClickEvent(
                mDarkThemeMenuItem.MenuItem, DarkTheme_Click);

            mDocumentationMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.Documentation));
            mEventExceptionsCatcher.SetClickEvent(
                mDocumentationMenuItem, Documentation_Click);

            mOpenUnityDashboardMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.OpenUnityDashboard));
            mEventExceptionsCatcher.SetClickEvent(
                mOpenUnityDashboardMenuItem, OpenUnityDashboard_Click);

            mZoomMenuItem = BuildZoomMenu();

            mMenu = new ContextMenu();

            // The plain list used as ItemsSource fixes the display order: version items and their
            // separator, preferences, theme and zoom, the help items, then the flavor switch.
            List<Control> items = new List<Control>();
            items.Add(mUpdateVersionMenuItem);
            items.Add(mInstallVersionMenuItem);
            items.Add(mCheckForUpdatesMenuItem);
            items.Add(mVersionMenuSeparator);
            items.Add(mPreferencesMenuItem);
            items.Add(new Separator());
            items.Add(mDarkThemeMenuItem.MenuItem);
            items.Add(mZoomMenuItem);
            items.Add(new Separator());
            items.Add(mDocumentationMenuItem);
            items.Add(mAboutMenuItem);
            items.Add(new Separator());
            items.Add(mSwitchToPlasticGluonMenuItem);

            // The dashboard item is added only on cloud editions, yet it is built and wired on
            // every edition.
            if (EditionToken.IsCloudEdition())
                items.Add(mOpenUnityDashboardMenuItem);

            mMenu.ItemsSource = items;

            Children.Add(BuildOptionsButton());
        }

        /// <summary>
        /// Builds the Zoom submenu, in which each child item runs a ZoomHandler command and shows
        /// its shortcut.
        /// </summary>
        MenuItem BuildZoomMenu()
        {
            MenuItem resetZoomMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.ZoomReset));
            resetZoomMenuItem.InputGesture = GetPlasticShortcut.ForZoomReset;
            resetZoomMenuItem.Command = ZoomHandler.ZoomResetCommand;

            MenuItem zoomInMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.ZoomInMenu));
            zoomInMenuItem.InputGesture = GetPlasticShortcut.ForZoomIn;
            zoomInMenuItem.Command = ZoomHandler.ZoomInCommand;

            MenuItem zoomOutMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.ZoomOutMenu));
            zoomOutMenuItem.InputGesture = GetPlasticShortcut.ForZoomOut;
            zoomOutMenuItem.Command = ZoomHandler.ZoomOutCommand;

            MenuItem result = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.Zoom));

            result.ItemsSource = new List<MenuItem>()
            {
                resetZoomMenuItem,
                zoomInMenuItem,
                zoomOutMenuItem,
            };

            return result;
        }

        /// <summary>
        /// Places the gear drop-down and the warning dot in the same grid cell. The dot is added
        /// second, so it draws over the button's top-right corner.
        /// </summary>
        Control BuildOptionsButton()
        {
            Grid result = new Grid();

            Avalonia.Controls.DropDownButton menuButton = ControlBuilder.SideBar.CreateSideBarDropDownButton(
                PlasticImages.GetImage(PlasticImages.Name.Gear, ThemeBrushes.Name.TextNeutral),
                mMenu);
            menuButton.Margin = new Thickness(5, 0);
            menuButton.Padding = new Thickness(4);
            menuButton.MinHeight = 0;
            menuButton.BorderThickness = new Thickness(1);

            // An 11-unit dot outlined in the top bar background color at 1.5 thickness. It starts
            // hidden until a push notification shows it.
            mPushNotification = new Ellipse()
            {
                Fill = ThemeBrushes.GetBrush(ThemeBrushes.Name.StatusWarning),
                Width = 11,
                Height = 11,
                Stroke = Topbar.BACKGROUND_BRUSH,
                StrokeThickness = 1.5,
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 3, 1, 0),
                IsVisible = false
            };

            result.Children.Add(menuButton);
            result.Children.Add(mPushNotification);

            return result;
        }

        /// <summary>
        /// Supplied by the host window. This control never opens windows or closes the application
        /// itself; it goes through these calls.
        /// </summary>
        public interface IWindowHandler
        {
            void LaunchPreferencesWindow();
            void LaunchAboutWindow();

            void LaunchNewVersionWindow();

            void CloseApplication();
        }

        /// <summary>
        /// Set only by ShowForInstall and null until then.
        /// </summary>
        Action mInstallNewVersion;

        const string DOCUMENTATION_URL = "https://docs.scm-vendor.example";

        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();

        readonly IWindowHandler mWindowHandler;
        readonly PlasticFlavor mFlavor;

        MenuItem mPreferencesMenuItem;
        MenuItem mAboutMenuItem;
        MenuItem mSwitchToPlasticGluonMenuItem;
        MenuItem mZoomMenuItem;
        MenuItem mUpdateVersionMenuItem;
        MenuItem mInstallVersionMenuItem;
        MenuItem mCheckForUpdatesMenuItem;
        MenuItem mDocumentationMenuItem;
        MenuItem mOpenUnityDashboardMenuItem;

        AppUiFramework.Menu.CheckMenuItem mDarkThemeMenuItem;

        Separator mVersionMenuSeparator;

        Control mPushNotification;

        ContextMenu mMenu;

        /// <summary>
        /// Null until SetWorkspace is called, and TrackEvent checks for that case.
        /// </summary>
        WorkspaceInfo mWkInfo;
    }
}
