// Stand-in for Gluon's file plastic link handling: a link "plastic://server/repos/rep/file/changeset/path" opens a workspace of that repository (made under the default workspace root when there is none) and focuses the file in its explorer.
using System;
using System.IO;
using System.Linq;

using Codice.CM.Common;
using Codice.Client.Common;

using PlasticGui;

using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer
{
    public static class ProcessFilePlasticLink
    {
        public interface ILaunchWorkspaceWindow
        {
            WorkspaceWindow ForWkInfo(WorkspaceInfo wkInfo);
        }

        public class WorkspaceWindow
        {
            public IUpdateProgress UpdateProgressPanel { get; set; }
            public IProgressControls ProgressControls { get; set; }
            public GuiMessage.IGuiMessage GuiMessage { get; set; }
            public IWorkspaceWindow IWorkspaceWindow { get; set; }
        }

        public static void ProcessLink(
            string link,
            IProgressControls progressControls,
            GuiMessage.IGuiMessage guiMessage,
            ILaunchWorkspaceWindow launchWorkspaceWindow,
            string defaultWorkspaceRoot)
        {
            string[] parts = new Uri(link).AbsolutePath.Trim('/').Split('/');
            if (parts.Length < 5 || parts[0] != "repos" || parts[2] != "file")
            {
                guiMessage.ShowError(string.Format("Invalid file link: {0}", link));
                return;
            }

            string repName = Uri.UnescapeDataString(parts[1]);
            RepositoryInfo repInfo = Plastic.API.GetAllRepositories(null, false, RepositoryType.All)
                .FirstOrDefault(rep => rep.Name == repName);
            if (repInfo == null)
            {
                guiMessage.ShowError(string.Format("The repository {0} does not exist", repName));
                return;
            }

            WorkspaceInfo wkInfo = FindOrCreateWorkspace(repInfo.GetRepSpec(), defaultWorkspaceRoot);
            WorkspaceWindow window = launchWorkspaceWindow.ForWkInfo(wkInfo);

            string relativePath = string.Join(
                Path.DirectorySeparatorChar.ToString(), parts.Skip(4).Select(Uri.UnescapeDataString));
            window.IWorkspaceWindow.FocusWorkspaceExplorerPath(
                Path.Combine(wkInfo.ClientPath, relativePath), parts[3]);
        }

        static WorkspaceInfo FindOrCreateWorkspace(RepositorySpec repSpec, string defaultWorkspaceRoot)
        {
            WorkspaceInfo wkInfo = Plastic.API.GetAllWorkspacesArray()
                .FirstOrDefault(wk => repSpec.Equals(Plastic.API.GetRepositorySpec(wk)));
            if (wkInfo != null)
                return wkInfo;

            if (string.IsNullOrEmpty(defaultWorkspaceRoot))
                defaultWorkspaceRoot = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "wkspaces");

            string wkPath = Path.Combine(defaultWorkspaceRoot, repSpec.Name);
            Directory.CreateDirectory(wkPath);
            return Plastic.API.CreateWorkspace(repSpec.Name, wkPath, repSpec);
        }
    }
}
