// Stand-in for GluonGui's workspace explorer: which icon an item gets, not loaded, changed on disk or checked out, or
// loaded.
using Codice.Client.Common.GameUI;
using Codice.ThemeImages;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer
{
    public static class ItemIcon
    {
        public static ItemIconImageType GetFlagsFromStatus(ConfigurationTreeNode node, StatusLoader statusLoader)
        {
            if (!node.IsLoaded)
                return ItemIconImageType.Hidden;

            if (statusLoader != null && (statusLoader.IsChanged(node) || statusLoader.IsCheckedOut(node)))
                return ItemIconImageType.Checkedout;

            return ItemIconImageType.Controlled;
        }
    }
}
