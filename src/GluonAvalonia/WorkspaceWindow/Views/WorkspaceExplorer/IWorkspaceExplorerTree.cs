/*
 * Contract for a workspace explorer tree control: it exposes the grid and a search provider,
 * reports refresh state, selects an item by full path, sets paths to focus, and refreshes or shows
 * help using the help objects passed in.
 */
using System.Collections.Generic;

using Codice.Client.Common;
using PlasticGui.Help;

namespace GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer
{
    internal interface IWorkspaceExplorerTree
    {
        Avalonia.Controls.TreeDataGrid Tree { get; }
        bool IsRefreshing { get; }
        ISearchProvider SearchProvider { get; }
        bool FindAndSelectPath(string fullPath, bool bReloadParentIfNotFound);
        void SetPathsToFocus(List<string> paths);
        void Refresh(GuiHelpEvents guiHelpEvents, GuiHelp guiHelp, IHelpPanel helpPanel);
        void ShowHelp(GuiHelpEvents guiHelpEvents, GuiHelp guiHelp, IHelpPanel helpPanel);
        void Dispose();
    }
}
