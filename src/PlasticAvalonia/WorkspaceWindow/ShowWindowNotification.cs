/*
 * Shows short information notifications with an Ok icon when a workspace update, checkin or undo
 * completes. Each method builds the notification from a localized message and does nothing when
 * given a null notification control, so callers without a control can call it without a check.
 */
using Avalonia.Controls.Notifications;

using AppUiFramework.Controls.Notifications;
using AppUiFramework.ControlBuilder;
using Notifications = AppUiFramework.Controls.Notifications.Notifications;

using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow
{
    public static class ShowWindowNotification
    {
        public static void ForWorkspaceUpdateCompleted(
            WindowNotificationControl notificationControl)
        {
            // A null control leaves nowhere to show the notification, so the call returns without
            // doing anything.
            if (notificationControl == null)
                return;

            // The notification content and the Information type are passed separately; the other
            // two methods follow the same pattern with only the message changed.
            notificationControl.Show(
                Notifications.Create(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.WorkspaceUpdateCompleted),
                    Notifications.IconType.Ok),
                NotificationType.Information);
        }

        public static void ForCheckinCompleted(
            WindowNotificationControl notificationControl)
        {
            if (notificationControl == null)
                return;

            notificationControl.Show(
                Notifications.Create(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.CheckinCompleted),
                    Notifications.IconType.Ok),
                NotificationType.Information);
        }

        public static void ForUndoCompleted(
            WindowNotificationControl notificationControl)
        {
            if (notificationControl == null)
                return;

            notificationControl.Show(
                Notifications.Create(
                    PlasticLocalization.GetString(PlasticLocalization.Name.UndoCompleted),
                    Notifications.IconType.Ok),
                NotificationType.Information);
        }
    }
}
