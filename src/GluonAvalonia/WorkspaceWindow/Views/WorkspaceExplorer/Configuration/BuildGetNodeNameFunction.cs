/*
 * Builds the name lookup for configuration tree nodes: the returned function yields the wrapped
 * node's Name, or null for any node that isn't a ConfigurationTreeViewNode.
 */
using System;

namespace GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Configuration
{
    public static class BuildGetNodeNameFunction
    {
        public static Func<PlasticGui.IPlasticTreeNode, string> ForConfigurationTreeViewNode()
        {
            return (node) =>
                {
                    var configurationTreeViewNode = node as ConfigurationTreeViewNode;
                    if (configurationTreeViewNode == null)
                        return null;
                    return configurationTreeViewNode.Node.Name;
                };
        }
    }
}
