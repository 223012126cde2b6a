// Stand-in for GluonGui's workspace explorer: finds the ".meta" file beside an item, or the item beside a ".meta"
// file, which are loaded and unloaded together.
using System;
using System.Linq;

using PlasticGui;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer
{
    public static class BuildMetaPairFinderFunction
    {
        public static Func<IPlasticTreeNode, IPlasticTreeNode> ForTree(Func<IPlasticTreeNode, string> getNodeName)
        {
            return node =>
            {
                IPlasticTreeNode parent = node.GetParent();
                string name = getNodeName(node);

                if (parent == null || name == null)
                    return null;

                string pairName = name.EndsWith(META_EXTENSION, StringComparison.OrdinalIgnoreCase) ?
                    name.Substring(0, name.Length - META_EXTENSION.Length) :
                    name + META_EXTENSION;

                return parent.GetChildren().FirstOrDefault(
                    sibling => string.Equals(getNodeName(sibling), pairName, StringComparison.OrdinalIgnoreCase));
            };
        }

        const string META_EXTENSION = ".meta";
    }
}
