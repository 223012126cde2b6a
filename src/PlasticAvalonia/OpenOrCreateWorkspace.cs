/*
 * Turns a link into a repository spec and either opens an existing workspace bound to that spec or
 * asks the window handler to create and open one. A link that yields no spec is logged and
 * ignored. Both paths receive the same trace span.
 */
using System;
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.CM.Common;
using Codice.LogWrapper;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Home.Workspaces;

namespace PlasticAvalonia
{
    internal static class OpenOrCreateWorkspace
    {
        internal static void FromPlasticLink(
            string plasticLink,
            LaunchWindow.IWindowHandler windowHandler,
            List<WorkspaceGuiEntry> allWorkspaces)
        {
            // The Uri constructor throws on a malformed link, and that exception is not caught
            // here.
            RepositorySpec repSpec = CreateRepSpecFromUri.GetRepSpecFromUri(
                new Uri(plasticLink));

            if (repSpec == null)
            {
                mLog.Warn("Cannot get rep spec from plastic link: " + plasticLink);
                return;
            }

            WorkspaceInfo wkInfo = GetWorkspaceMatching.RepSpec(
                allWorkspaces, repSpec);

            AppUiFramework.Theme.TraceTimer.Span span = new AppUiFramework.Theme.TraceTimer.Span(
                "OpenHomeFromPlasticLink");

            // A matching workspace is opened by its client path, so no new workspace is created
            // for a spec that already has one.
            if (wkInfo != null)
            {
                windowHandler.OpenWorkspace(
                    wkInfo.ClientPath, true, span);
                return;
            }

            windowHandler.CreateAndOpenWorkspace(repSpec, span);
        }

        static ILog mLog = LogManager.GetLogger("OpenOrCreateWorkspace");
    }
}
