// Stand-in for PlasticGui's external tools: the tools the user configured for a kind of target (the ExternalTools
// section of guiclient.conf), launched on a file with "@object" in their arguments standing for it.
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

using Codice.Client.BaseCommands.Config;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.ExternalTools
{
    public interface IExternalToolsMenuOperations
    {
        void LaunchExternalTool(ExternalTool tool);
        WorkspaceInfo GetWorkspaceInfo();
        ExternalTool.ExternalToolTarget GetExternalToolTarget();
    }

    public class ExternalTool
    {
        public string Name { get; set; }
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public ExternalToolTarget Target { get; set; }
        public string Executable { get; set; }
        public string Arguments { get; set; }

        public void Launch(string objectPath, string workingDirectory)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(
                Executable, (Arguments ?? OBJECT).Replace(OBJECT, "\"" + objectPath + "\""));
            startInfo.WorkingDirectory = workingDirectory;
            Process.Start(startInfo);
        }

        public enum ExternalToolTarget
        {
            FileSystemItem,
            Diff,
            RepositoryFile,
            WorkspaceExplorer,
            PendingChangesViewContextMenu
        }

        const string OBJECT = "@object";
    }

    public static class LoadExternalTools
    {
        public static List<ExternalTool> GetAllConfiguredExternalTools(
            IGlobalConfig globalConfig,
            WorkspaceInfo wkInfo,
            ExternalTool.ExternalToolTarget target,
            bool bIsGluonMode)
        {
            List<ExternalTool> tools = PlasticGuiConfig.ReadSection(SECTION)?.Deserialize<List<ExternalTool>>() ??
                new List<ExternalTool>();

            return tools.Where(tool => tool.Target == target).ToList();
        }

        const string SECTION = "ExternalTools";
    }
}
