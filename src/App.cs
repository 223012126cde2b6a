/*
 * Starts the Avalonia desktop app and chooses its first window. Initialize adds the Fluent theme
 * plus the TreeDataGrid and AvaloniaEdit styles. OnFrameworkInitializationCompleted hooks Start
 * onto the desktop lifetime's Startup event. Start runs a ping loop, builds one window handler
 * that also serves the app menu, then picks what to open. A command-line argument starting with
 * PLASTIC_LINK_PREFIX comes first. Otherwise the last opened workspace opens if it still resolves,
 * and failing that the home window opens.
 */
using System;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Themes.Fluent;

using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;

using PlasticGui;
using PlasticGui.Help;

using AppUiFramework.Theme;

using PlasticAvalonia;
using PlasticAvalonia.Ui;

using GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer;

namespace GluonAvalonia
{
    internal class App : Application
    {
        public override void Initialize()
        {
            Styles.Add(new FluentTheme());
            Styles.Add(new StyleInclude(new Uri("avares://Gluon/"))
            {
                Source = new Uri("avares://Avalonia.Controls.TreeDataGrid/Themes/Fluent.axaml")
            });
            Styles.Add(new StyleInclude(new Uri("avares://Gluon/"))
            {
                Source = new Uri("avares://AvaloniaEdit/Themes/Fluent/AvaloniaEdit.xaml")
            });
        }

        public override void OnFrameworkInitializationCompleted()
        {
            // Runs before Startup fires, so the message service exists by the time Start and any
            // window code run.
            GuiMessage.Initialize(new PlasticGuiMessage(null));

            IClassicDesktopStyleApplicationLifetime desktop =
                ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            // Only a classic desktop lifetime gets Start wired to Startup; under any other
            // lifetime this method opens no window.
            if (desktop != null)
                desktop.Startup += (sender, e) => Start(desktop);

            base.OnFrameworkInitializationCompleted();
        }

        internal static Window Start(IClassicDesktopStyleApplicationLifetime desktop)
        {
            // With OnExplicitShutdown, closing every window does not end the process by itself;
            // shutdown has to be requested explicitly.
            desktop.ShutdownMode = ShutdownMode.OnExplicitShutdown;

            PingEventLoop pingEventLoop = new PingEventLoop(PlasticTimerBuilder.Get());
            pingEventLoop.Start();

            LaunchWindow.IWindowHandler windowHandler = new WindowHandler(
                pingEventLoop, new GuiHelpEvents(), new PlasticWebRestApi(), desktop);
            // The same handler object is cast to AppMenu.IWindowHandler, so WindowHandler must
            // implement both interfaces or this cast throws InvalidCastException.
            AppMenu.Initialize((AppMenu.IWindowHandler)windowHandler, PlasticFlavor.Gluon);

            // Null Args yields null through the ?. operator. Only the first argument with the link
            // prefix counts; any later ones are ignored.
            string plasticLink = desktop.Args?.FirstOrDefault(arg => arg.StartsWith(PLASTIC_LINK_PREFIX));
            if (plasticLink != null)
                return OpenPlasticLink(plasticLink, windowHandler);

            string lastWkPath = PlasticGui.Plastic.ConfigAPI.GetLastOpenedWorkspace();
            // Both checks are needed: a stored path whose workspace no longer resolves falls
            // through to the home window.
            if (lastWkPath != null && PlasticGui.Plastic.API.GetWorkspaceFromPath(lastWkPath) != null)
                return windowHandler.OpenWorkspace(lastWkPath, false, new TraceTimer.Span("open workspace"));

            return windowHandler.OpenHome(new TraceTimer.Span("open home"));
        }

        static Window OpenPlasticLink(string plasticLink, LaunchWindow.IWindowHandler windowHandler)
        {
            if (plasticLink.Contains(FILE_LINK_PART))
                GluonProcessFilePlasticLink.ProcessLink(plasticLink, windowHandler);
            else
                OpenOrCreateWorkspace.FromPlasticLink(
                    plasticLink, windowHandler, PlasticGui.Plastic.API.GetAllWorkspaces());

            // The handlers open windows themselves; the returned window is simply the first
            // existing one, or null if none was opened.
            return windowHandler.GetExistingWindows(TraceTimer.Span.Empty).FirstOrDefault();
        }

        const string PLASTIC_LINK_PREFIX = "plastic://";
        const string FILE_LINK_PART = "/file/";
    }
}
