/*
 * Restyles a reused list container and refreshes its panel for whichever repository or workspace
 * model it now shows.
 */
using Avalonia.Controls;
using Avalonia.VisualTree;

namespace PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces.List
{
    internal static class BuildListBoxItemPanel
    {
        internal static void SetupContainer(
            ListBoxItem container,
            ListBoxItemModel model)
        {
            if (model is RepositoryListBoxItemModel repositoryItem)
            { 
                // Replace wipes every class left from the container's previous item, such as
                // lastWorkspace, before the new one is applied.
                container.Classes.Replace(new System.Collections.Generic.List<string>() { "repository"});

                // Only deleted repositories lose the actions panel; if no RepositoryPanel is found
                // in the container, nothing changes.
                if (!Codice.CM.Common.RepositoryInfo.IsDeleted(repositoryItem.RepInfo))
                    return;

                RepositoryPanel repositoryPanel = container.FindDescendantOfType<RepositoryPanel>();
                repositoryPanel?.HideActionsPanel();
            }
            else if (model is WorkspaceListBoxItemModel workspaceItem)
            {
                container.Classes.Replace(new System.Collections.Generic.List<string>() { "workspace" });

                if (workspaceItem.IsLastWorkspace)
                    container.Classes.Add("lastWorkspace");

                WorkspacePanel workspacePanel = container.FindDescendantOfType<WorkspacePanel>();
                // The current and dynamic flags are pushed again because a reused panel may still
                // hold another workspace's values.
                workspacePanel?.SetWorkspaceProperties(
                    workspaceItem.IsCurrentWorkspace,
                    workspaceItem.WkGuiEntry.Info.IsDynamic);
            }
        }
    }
}
