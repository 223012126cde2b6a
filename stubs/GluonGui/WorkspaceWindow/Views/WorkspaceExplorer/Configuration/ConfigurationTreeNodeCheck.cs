// Stand-in for GluonGui's workspace configuration: whether an item is ticked whole or only in part (a folder with
// some of its items ticked).
using System.Linq;

using Codice.Client.Common.GameUI;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Configuration
{
    public static class ConfigurationTreeNodeCheck
    {
        public static bool IsFullCheck(ConfigurationTreeNode node)
        {
            if (!node.IsChecked)
                return false;

            return node.Children.All(IsFullCheck);
        }

        public static DirectoryUpdateMode GetDirectoryUpdateMode(ConfigurationTreeNode node)
        {
            return IsFullCheck(node) ? DirectoryUpdateMode.All : DirectoryUpdateMode.Partial;
        }
    }
}
