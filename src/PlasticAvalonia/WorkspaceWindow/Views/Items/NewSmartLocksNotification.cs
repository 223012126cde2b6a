/*
 * Creates the panel that introduces smart locks for a workspace's repository and, unless the user
 * has already dismissed it, adds it to the given container inside a closable notification at the
 * bottom. Closing the notification disposes the panel and saves the dismissal to the GUI
 * configuration file, so later builds return the panel without showing it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

using AppUiFramework.Controls.Notifications;

using Codice.CM.Common;

using PlasticGui;

using PlasticAvalonia.WorkspaceWindow.Views.Locks;

using WorkspaceInfo = Codice.CM.Common.WorkspaceInfo;

namespace PlasticAvalonia.WorkspaceWindow.Views.Items
{
    internal class NewSmartLocksNotification
    {
        /// <summary>
        /// The panel is returned whether or not it is shown, so the caller always gets a reference
        /// it can use.
        /// </summary>
        internal static DiscoverNewSmartLocksPanel Build(
            Panel content,
            WorkspaceInfo wkInfo)
        {
            RepositorySpec repSpec = Plastic.API.GetRepositorySpec(wkInfo);

            DiscoverNewSmartLocksPanel panel = new DiscoverNewSmartLocksPanel(repSpec);

            // When the dismissed flag is already saved, the panel is returned without being added
            // to content.
            if (NotificationSettings.SmartLocks.IsNotificationDismissed(
                    PlasticGuiConfig.GetConfigFile()))
                return panel;

            content.Children.Add(
                BuildNotificationControl(panel));

            return panel;
        }

        static NotificationControl BuildNotificationControl(DiscoverNewSmartLocksPanel panel)
        {
            // This close callback disposes the panel and sets the dismissed flag that Build
            // checks, so the notification stays hidden after it is closed.
            NotificationControl result = new NotificationControl(
                Avalonia.Controls.Notifications.NotificationType.Information,
                () =>
                {
                    panel.Dispose();
                    panel = null;
                    NotificationSettings.SmartLocks.SaveIsNotificationDismissed(
                        PlasticGuiConfig.GetConfigFile(), true);
                });

            // Docked at the bottom with a top border only, separating it from the content above.
            result.VerticalAlignment = VerticalAlignment.Bottom;
            result.BorderThickness = new Thickness(0, 1, 0, 0);

            result.Content = panel;

            return result;
        }
    }
}
