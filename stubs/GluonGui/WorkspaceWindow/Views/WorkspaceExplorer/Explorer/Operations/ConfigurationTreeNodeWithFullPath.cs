// Stand-in for GluonGui's workspace explorer operations: an item the operations run on, with its path on disk.
using Codice.Client.Common.GameUI;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Operations
{
    public class ConfigurationTreeNodeWithFullPath
    {
        public ConfigurationTreeNode Node { get; }
        public string FullPath { get; }

        public ConfigurationTreeNodeWithFullPath(ConfigurationTreeNode node, string relativePath, string wkPath)
        {
            Node = node;
            FullPath = WorkspaceExplorer.FullPath.Get(wkPath, relativePath);
        }
    }
}
