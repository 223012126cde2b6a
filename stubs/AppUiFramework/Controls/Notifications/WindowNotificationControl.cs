// Stand-in for the AppUiFramework UI toolkit: the toasts shown over a window, on Avalonia's notification manager.
using System;

using Avalonia.Controls;
using Avalonia.Controls.Notifications;

namespace AppUiFramework.Controls.Notifications
{
    public class WindowNotificationControl : WindowNotificationManager
    {
        protected override Type StyleKeyOverride { get { return typeof(WindowNotificationManager); } }

        public WindowNotificationControl(TopLevel host) : base(host)
        {
        }
    }
}
