// Stand-in for GluonGui's workspace configuration: the text of a configuration tree's columns for an item (its name,
// load status or status on disk (changed, deleted, moved, added), size, date, changeset and last editor).
using System.Linq;

using Codice.Client.Common.GameUI;
using PlasticGui;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Configuration
{
    public static class ConfigurationTreeInfoView
    {
        public static string GetColumnText(
            ConfigurationTreeNode node, WkExplorerCalculatedFields calculatedFields, string columnName)
        {
            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.StatusColumn))
                return GetStatus(node, calculatedFields?.GetStatusLoader());

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.SizeColumn))
                return SizeText.Get(calculatedFields?.GetCalculatedSizes()?.GetSize(node) ?? node.GetSize());

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.DateModifiedColumn))
                return node.IsDirectory ? string.Empty : node.Timestamp.ToLocalTime().ToString("g");

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetNumberColumn))
                return node.RevInfo == null ? string.Empty : node.RevInfo.Changeset.ToString();

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.OWNER_VERSION_COLUMN))
                return node.RevInfo == null ? string.Empty : node.RevInfo.Changeset.ToString();

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.LastEditedByColumn))
                return GetNodeOwner(node);

            return node.Name;
        }

        public static string GetNodeOwner(ConfigurationTreeNode node)
        {
            return node.RevInfo != null ? node.RevInfo.Owner : string.Empty;
        }

        public static bool GetNodeChecked(ConfigurationTreeNode node)
        {
            return node.IsChecked;
        }

        static string GetStatus(ConfigurationTreeNode node, Explorer.StatusLoader statusLoader)
        {
            if (statusLoader != null && statusLoader.IsMoved(node))
                return "Moved";

            if (statusLoader != null && statusLoader.IsAdded(node))
                return "Added";

            if (node is PrivateConfigurationTreeNode)
                return "Private";

            if (statusLoader != null && statusLoader.IsCheckedOut(node))
                return "Checked out";

            if (statusLoader != null && statusLoader.IsDeleted(node))
                return "Deleted";

            if (statusLoader != null && statusLoader.IsChanged(node))
                return "Changed";

            if (node.IsChecked != node.IsLoaded && !node.IsDirectory)
                return node.IsChecked ? "To be loaded" : "To be unloaded";

            if (!node.IsLoaded)
                return "Not loaded";

            return IsPartiallyLoaded(node) ? "Partially loaded" : "Loaded";
        }

        static bool IsPartiallyLoaded(ConfigurationTreeNode node)
        {
            return node.Children.Any(child => !child.IsLoaded || IsPartiallyLoaded(child));
        }
    }
}
