/*
 * Declares, inside a static holder class, the contract that the launcher uses to open the
 * application's windows: home, workspaces, the items view, merge and annotate views, and workspace
 * creation. Every operation takes a TraceTimer.Span so that launch time can be traced into the
 * window that gets opened. Calls that return a Window hand back the window they opened, and
 * IsWindowOpened lets a caller check such a window later.
 */
using System.Collections.Generic;

using Avalonia.Controls;

using AppUiFramework.Theme;

using Codice.CM.Common;

using PlasticGui;

namespace PlasticAvalonia
{
    internal static class LaunchWindow
    {
        internal interface IWindowHandler
        {
            Window OpenHome(TraceTimer.Span launchTimer);

            void OpenCreateWorkspaceDialog(TraceTimer.Span launchTimer);

            void CreateAndOpenWorkspace(RepositorySpec repSpec, TraceTimer.Span launchTimer);

            Window OpenWorkspace(
                string wkPath,
                ViewType viewToShow,
                bool shouldCloseOtherWorkspaceWindows,
                TraceTimer.Span launchTimer);

            /// <summary>
            /// Unlike the overload above, this one takes no ViewType, so the implementation decides
            /// which view the workspace opens on.
            /// </summary>
            Window OpenWorkspace(
                string wkPath,
                bool shouldCloseOtherWorkspaceWindows,
                TraceTimer.Span launchWorkspaceTimer);

            Window OpenWorkspaceInNewWindow(WorkspaceInfo wkInfo, TraceTimer.Span launchTimer);

            IEnumerable<Window> GetExistingWindows(TraceTimer.Span launchTimer);

            /// <summary>
            /// pathsToSelect is handed on as given; an empty list asks for no selection.
            /// </summary>
            Window OpenItemsView(
                string wkPath,
                bool shouldCloseOtherWorkspaceWindows,
                List<string> pathsToSelect,
                TraceTimer.Span launchTimer);

            void Merge(
                string srcBranch,
                string dstBranch,
                string wkPath,
                TraceTimer.Span launchWorkspaceTimer);

            Window OpenAnnotate(
                string wkPath,
                string revisionSpec,
                string cmPath,
                TraceTimer.Span launchWorkspaceTimer);

            bool IsWindowOpened(Window window);
        }
    }
}
