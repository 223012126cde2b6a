/*
 * Defines the callback for a configuration tree node being activated, with a function that
 * supplies calculated explorer fields on demand.
 */
using System;

using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer;

namespace GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Configuration
{
    internal interface ISelectionActivator
    {
        void OnSelectionActivated(
            ConfigurationTreeViewNode node, Func<WkExplorerCalculatedFields> getCalculatedFields);
    }
}
