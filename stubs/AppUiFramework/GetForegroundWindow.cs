// Stand-in for the AppUiFramework UI toolkit: finds the window the user is working in.
using System;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;

namespace AppUiFramework
{
    public static class GetForegroundWindow
    {
        public static Window ForApp(Application application)
        {
            return BuildFunction(application)();
        }

        public static Window ForApp(IClassicDesktopStyleApplicationLifetime desktop)
        {
            if (desktop == null)
                return null;

            return desktop.Windows.FirstOrDefault(w => w.IsActive)
                ?? desktop.Windows.LastOrDefault(w => w.IsVisible);
        }

        public static Func<Window> BuildFunction(Application application)
        {
            return () =>
            {
                IClassicDesktopStyleApplicationLifetime desktop =
                    application?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;

                return ForApp(desktop);
            };
        }
    }
}
