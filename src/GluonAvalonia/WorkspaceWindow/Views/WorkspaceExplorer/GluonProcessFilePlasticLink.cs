/*
 * Handles a file link for the Gluon Avalonia client. It opens the home window and passes the link,
 * together with the window's progress controls, message output, a workspace launcher and the
 * default workspace root, to the shared ProcessFilePlasticLink logic. That logic calls back into
 * LaunchWorkspaceWindow when it needs a workspace opened.
 */
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer;

using static Codice.Client.Common.GuiMessage;
using Codice.CM.Common;

using AppUiFramework.Theme;
using PlasticGui;
using static PlasticAvalonia.LaunchWindow;
using PlasticAvalonia.Ui;

namespace GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer
{
    public static class GluonProcessFilePlasticLink
    {
        internal static void ProcessLink(string link, IWindowHandler launchWindow)
        {
            // The cast assumes OpenHome returns a GluonWindow; any other window type throws
            // InvalidCastException here.
            GluonWindow gluonWindow = (GluonWindow)launchWindow.OpenHome(TraceTimer.Span.Empty);

            GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.ProcessFilePlasticLink.ProcessLink(
                link,
                gluonWindow.HomePanel.ProgressControls,
                new PlasticGuiMessage(gluonWindow),
                new LaunchWorkspaceWindow(gluonWindow),
                PlasticGuiConfig.Get().Configuration.DefaultWorkspaceRoot);
        }

        class LaunchWorkspaceWindow : GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.ProcessFilePlasticLink.ILaunchWorkspaceWindow
        {
            internal LaunchWorkspaceWindow(GluonWindow gluonWindow)
            {
                mOpenWorkspace = gluonWindow;
                mGluonWindow = gluonWindow;
            }

            /// <summary>
            /// First opens the workspace in the workspace explorer view. Only then does it read
            /// that window's workspace panel, so the returned progress handler, explorer progress
            /// controls and message output are taken after the switch to that workspace.
            /// </summary>
            GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.ProcessFilePlasticLink.WorkspaceWindow
                GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.ProcessFilePlasticLink.ILaunchWorkspaceWindow.ForWkInfo(
                    WorkspaceInfo wkInfo)
            {
                mOpenWorkspace.OpenWorkspace(wkInfo, ViewType.WorkspaceExplorerView);

                return new GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.ProcessFilePlasticLink.WorkspaceWindow
                {
                    UpdateProgressPanel = mGluonWindow.WorkspacePanel.OperationHandler,
                    ProgressControls = mGluonWindow.WorkspacePanel.GetWorkspaceExplorerView().ProgressControls,
                    GuiMessage = new PlasticGuiMessage(mGluonWindow),
                    IWorkspaceWindow = mGluonWindow
                };
            }

            /// <summary>
            /// Both fields hold the same window: one seen through IOpenWorkspace, the other as
            /// GluonWindow for its panel members.
            /// </summary>
            readonly IOpenWorkspace mOpenWorkspace;
            readonly GluonWindow mGluonWindow;
        }
    }
}
