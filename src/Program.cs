/*
 * Entry point: configures Avalonia with App, platform detection, the Inter font and trace logging,
 * then runs the classic desktop lifetime and returns its exit code.
 */
using System;

using Avalonia;

namespace GluonAvalonia
{
    internal static class Program
    {
        [STAThread]
        internal static int Main(string[] args)
        {
            return BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
        }

        internal static AppBuilder BuildAvaloniaApp()
        {
            return AppBuilder.Configure<App>()
                .UsePlatformDetect()
                .WithInterFont()
                .LogToTrace();
        }
    }
}
