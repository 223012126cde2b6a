// Stand-in for GluonGui's workspace explorer operations: runs a configured external tool on an item; false when it
// could not start.
using System;

using Codice.Client.Common;
using PlasticGui.WorkspaceWindow.ExternalTools;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Operations
{
    public static class LaunchExternalToolOperation
    {
        public static bool Run(ExternalTool tool, string fullPath, string revisionSpec, string wkPath)
        {
            try
            {
                tool.Launch(fullPath, wkPath);
                return true;
            }
            catch (Exception e)
            {
                GuiMessage.ShowError(e.Message);
                return false;
            }
        }
    }
}
