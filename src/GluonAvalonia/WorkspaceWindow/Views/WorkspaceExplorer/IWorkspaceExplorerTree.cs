using System.Collections.Generic;

namespace GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer
{
    internal interface IWorkspaceExplorerTree
    {
        Avalonia.Controls.TreeDataGrid Tree { get; }
        bool FindAndSelectPath(string fullPath, bool bReloadParentIfNotFound);
        void SetPathsToFocus(List<string> paths);
        void Dispose();
    }
}
