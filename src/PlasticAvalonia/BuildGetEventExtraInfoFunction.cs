/*
 * Builds a function that, on each call, assembles the extra info string for a ping event. It reads
 * the GUI and client configuration fresh every time and concatenates the screen resolution with
 * several configuration-derived segments in a fixed order. The resolution is taken from a window
 * obtained through a caller-supplied delegate, on the GUI thread.
 */
using System;
using Avalonia.Controls;

using AppUiFramework;

using PlasticGui.Configuration;
using PlasticGui;
using Codice.Client.Common;

namespace PlasticAvalonia
{
    internal static class BuildGetEventExtraInfoFunction
    {
        internal static Func<string> ForPingEvent(Func<Window> getWindow)
        {
            // The configuration is read when the returned function runs, not when ForPingEvent is
            // called, so later changes are picked up.
            return () =>
            {
                PlasticGuiConfigData plasticGuiConfigData = PlasticGuiConfig.Get().Configuration;
                ClientConfigData clientConfigData = ClientConfig.Get().GetClientConfigData();

                return
                    GetScreenResolution(getWindow) +
                    GetPingEventExtraInfo.GetTheme(PlasticGuiConfig.GetConfigFile()) +
                    GetPingEventExtraInfo.GetChangelistsEnabled(plasticGuiConfigData) +
                    GetPingEventExtraInfo.GetHelpDisabled(plasticGuiConfigData) +
                    GetPingEventExtraInfo.GetPendingChangesTreeViewModeEnabled(plasticGuiConfigData) +
                    GetPingEventExtraInfo.GetBranchesTreeViewModeEnabled(plasticGuiConfigData) +
                    GetPingEventExtraInfo.GetPendingChangesGroupInCategoriesDisabled(plasticGuiConfigData) +
                    GetPingEventExtraInfo.GetSwitchBehaviorWithChangedItems(clientConfigData) +
                    GetPingEventExtraInfo.GetBranchExplorerDisplayOptions(
                        GetCurrentWorkspace.InfoFromConfig());
            };
        }
        
        private static string GetScreenResolution(Func<Window> getWindow)
        {
            string resolution = null;

            // The window is fetched and measured inside a GUI action; the captured variable is
            // read only after RunGuiAction returns.
            GUIActionRunner.RunGuiAction(() =>
            {
                Window window = getWindow.Invoke();

                if (window == null)
                    return;

                resolution = ScreenResolution.Get(window);
            });

            // A null window or a null resolution adds nothing to the string rather than a key with
            // no value.
            if (resolution == null)
                return string.Empty;

            return string.Format(":screenresolution={0}", resolution);
        }
    }
}
