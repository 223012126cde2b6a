// Stand-in for Gluon's details history: which item's history the details panel shows, from an item of the
// configuration tree or a pending change of the workspace; none for a directory or a private file.
using Codice.Client.BaseCommands;
using Codice.Client.Common.GameUI;
using Codice.CM.Common;
using Codice.LocalStore;

namespace GluonGui.WorkspaceWindow.Views.Details.History
{
    public class HistoryDescriptor
    {
        public RepositorySpec RepSpec { get; }
        public long ItemId { get; }
        public string Path { get; }

        public HistoryDescriptor(RepositorySpec repSpec, long itemId, string path)
        {
            RepSpec = repSpec;
            ItemId = itemId;
            Path = path;
        }
    }

    public static class BuildHistoryDescriptor
    {
        public static HistoryDescriptor FromConfigurationTreeNode(ConfigurationTreeNode node, string path)
        {
            if (node.IsDirectory)
                return null;

            return FromPath(path);
        }

        public static HistoryDescriptor FromChangeInfo(ChangeInfo changeInfo)
        {
            if (changeInfo.IsDirectory || changeInfo.Type == ChangeType.Private)
                return null;

            return FromPath(changeInfo.OldPath ?? changeInfo.GetFullPath());
        }

        static HistoryDescriptor FromPath(string path)
        {
            RepositorySpec repSpec;
            RevisionInfo revision = LoadedRevision.ForPath(path, out repSpec);

            return revision != null ? new HistoryDescriptor(repSpec, revision.ItemId, path) : null;
        }
    }
}
