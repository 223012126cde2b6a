// Stand-in for the AppUiFramework UI toolkit: the toasts shown over a window, on Avalonia's notification manager.
using System;

using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using Avalonia.Layout;
using Avalonia.Styling;

namespace AppUiFramework.Controls.Notifications
{
    public class WindowNotificationControl : WindowNotificationManager
    {
        protected override Type StyleKeyOverride { get { return typeof(WindowNotificationManager); } }

        public WindowNotificationControl(TopLevel host) : base(host)
        {
            Styles.Add(new Style(selector => selector.OfType<NotificationCard>())
            {
                Setters = { new Setter(WidthProperty, double.NaN), new Setter(MaxWidthProperty, double.PositiveInfinity) }
            });
        }
    }
}
