// Stand-in for GluonGui's workspace explorer operations: what a diff with the previous revision of a loaded file needs,
// and whether the file is changed on disk.
using System.IO;

using Codice.Client.Common.GameUI;
using Codice.CM.Common;
using Codice.LocalStore;
using PlasticGui.WorkspaceWindow.Diff;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Operations
{
    public static class DiffInfoBuilder
    {
        public static DiffWithPreviousInfo GetSelectedDiffInfoForDiffWithPrevious(
            WorkspaceInfo wkInfo, ConfigurationTreeNode node, string fullPath)
        {
            return new DiffWithPreviousInfo(
                wkInfo, node.RepSpec ?? Store.Open().GetRepositorySpec(wkInfo), fullPath, node.RevInfo,
                new StatusLoader(wkInfo).IsChanged(node) && File.Exists(fullPath));
        }
    }
}
