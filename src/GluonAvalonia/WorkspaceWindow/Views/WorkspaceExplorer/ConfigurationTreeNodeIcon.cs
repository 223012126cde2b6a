/*
 * Picks the image shown for one node of the workspace configuration tree. It reads the node's
 * status flags through ItemIcon.GetFlagsFromStatus with the given status loader. Two lock-related
 * overlays take priority. After that, the choice depends on whether the node is a directory or a
 * file, with a status-specific icon for each. The file variants are given the full path.
 */
using Avalonia.Media;

using Codice.Client.Common.GameUI;

namespace GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer
{
    internal class ConfigurationTreeNodeIcon
    {
        internal static IImage GetIcon(
            ConfigurationTreeNode node,
            string fullPath,
            GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.StatusLoader statusLoader)
        {
            Codice.ThemeImages.ItemIconImageType flags =
                GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.ItemIcon.GetFlagsFromStatus(node, statusLoader);

            // These checks use HasFlag, so they match even when other bits are set. Checked out by
            // another user wins over Locked, and both win over the directory/file split.
            if (flags.HasFlag(Codice.ThemeImages.ItemIconImageType.CheckedoutByOther))
                return AppUiFramework.PlasticImages.GetImage(AppUiFramework.PlasticImages.Name.Overlay_CheckedOut);

            if (flags.HasFlag(Codice.ThemeImages.ItemIconImageType.Locked))
                return AppUiFramework.PlasticImages.GetImage(AppUiFramework.PlasticImages.Name.Overlay_Locked);

            if (node.IsDirectory)
                return GetDirectoryIcon(flags);

            return GetFileIcon(flags, fullPath);
        }

        static IImage GetDirectoryIcon(Codice.ThemeImages.ItemIconImageType flags)
        {
            // A switch compares the whole flags value, so only a single exact value picks a case.
            // A combined value, such as Checkedout together with Controlled, falls through to the
            // plain directory icon.
            switch (flags)
            {
                // Directories have no case for Copy or ControlledOutOfDate, so those values also
                // get the default icon.
                case Codice.ThemeImages.ItemIconImageType.Ignored:
                    return AppUiFramework.PlasticImages.GetIgnoredDirectoryIcon();
                case Codice.ThemeImages.ItemIconImageType.Deleted:
                    return AppUiFramework.PlasticImages.GetDeletedDirectoryIcon();
                case Codice.ThemeImages.ItemIconImageType.Checkedout:
                    return AppUiFramework.PlasticImages.GetCheckedOutDirectoryIcon();
                case Codice.ThemeImages.ItemIconImageType.Controlled:
                    return AppUiFramework.PlasticImages.GetControlledDirectoryIcon();
                case Codice.ThemeImages.ItemIconImageType.Hidden:
                    return AppUiFramework.PlasticImages.GetNotOnDiskDirectoryIcon();
            }

            return AppUiFramework.PlasticImages.GetDirectoryIcon();
        }

        static IImage GetFileIcon(Codice.ThemeImages.ItemIconImageType flags, string fullPath)
        {
            // This is an exact-value match as in GetDirectoryIcon: any value not listed, including
            // combinations of flags, falls through to GetFileIcon(fullPath).
            switch (flags)
            {
                case Codice.ThemeImages.ItemIconImageType.Ignored:
                    return AppUiFramework.PlasticImages.GetIgnoredFileIcon(fullPath);
                case Codice.ThemeImages.ItemIconImageType.Deleted:
                    return AppUiFramework.PlasticImages.GetDeletedFileIcon(fullPath);
                case Codice.ThemeImages.ItemIconImageType.Checkedout:
                    return AppUiFramework.PlasticImages.GetCheckedOutFileIcon(fullPath);
                case Codice.ThemeImages.ItemIconImageType.Copy:
                    return AppUiFramework.PlasticImages.GetChangedFileIcon(fullPath);
                case Codice.ThemeImages.ItemIconImageType.ControlledOutOfDate:
                    return AppUiFramework.PlasticImages.GetOutOfDateFileIcon(fullPath);
                case Codice.ThemeImages.ItemIconImageType.Controlled:
                    return AppUiFramework.PlasticImages.GetControlledFileIcon(fullPath);
                case Codice.ThemeImages.ItemIconImageType.Hidden:
                    return AppUiFramework.PlasticImages.GetNotOnDiskFileIcon(fullPath);
            }

            return AppUiFramework.PlasticImages.GetFileIcon(fullPath);
        }
    }
}
