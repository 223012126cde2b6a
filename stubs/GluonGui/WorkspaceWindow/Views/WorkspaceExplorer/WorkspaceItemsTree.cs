// Stand-in for GluonGui's workspace explorer: builds the tree of a workspace's items from the local store, marked
// loaded or not by the workspace's configuration, and adds the private items found on disk that ignore.conf doesn't
// ignore.
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.Client.Common.GameUI;
using Codice.CM.Common;
using Codice.LocalStore;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer
{
    public static class WorkspaceItemsTree
    {
        public static ConfigurationTreeNode Build(WorkspaceInfo wkInfo, bool bOnlyLoaded)
        {
            Store store = Store.Open();
            HashSet<string> loadedPaths = new HashSet<string>(store.GetLoadedPaths(wkInfo));
            ConfigurationTreeNode root = new ConfigurationTreeNode("/", "/", null, null, false);
            root.RepSpec = store.GetRepositorySpec(wkInfo);

            foreach (KeyValuePair<string, RevisionInfo> entry in
                store.GetWorkspaceRevisions(wkInfo).OrderBy(entry => entry.Key))
            {
                bool bIsLoaded = loadedPaths.Contains(entry.Key);

                if (bIsLoaded || !bOnlyLoaded)
                    AddFile(root, entry.Key, entry.Value, bIsLoaded);
            }

            UpdateDirectoryChecks(root);
            return root;
        }

        public static void AddPrivateItems(ConfigurationTreeNode directory, string path)
        {
            AddPrivateItems(directory, path, path);
        }

        static void AddPrivateItems(ConfigurationTreeNode directory, string path, string clientPath)
        {
            foreach (string entry in Directory.EnumerateFileSystemEntries(path).Order())
            {
                string name = Path.GetFileName(entry);
                bool bIsDirectory = Directory.Exists(entry);
                ConfigurationTreeNode child = directory.Children.FirstOrDefault(node => node.Name == name);

                if (child == null && name != PLASTIC_FOLDER && !GetStatus.IsIgnored(clientPath, entry))
                {
                    child = new PrivateConfigurationTreeNode(
                        name, directory.ServerPath.TrimEnd('/') + "/" + name, directory, bIsDirectory,
                        bIsDirectory ? 0 : new FileInfo(entry).Length, File.GetLastWriteTimeUtc(entry));
                    directory.Children.Add(child);
                }

                if (child != null && bIsDirectory)
                    AddPrivateItems(child, entry, clientPath);
            }
        }

        static void AddFile(ConfigurationTreeNode root, string serverPath, RevisionInfo revInfo, bool bIsLoaded)
        {
            string[] names = serverPath.Trim('/').Split('/');
            ConfigurationTreeNode parent = root;

            for (int i = 0; i < names.Length - 1; i++)
                parent = GetOrAddDirectory(parent, names[i]);

            parent.Children.Add(new ConfigurationTreeNode(names[^1], serverPath, revInfo, parent, bIsLoaded));
        }

        static ConfigurationTreeNode GetOrAddDirectory(ConfigurationTreeNode parent, string name)
        {
            ConfigurationTreeNode result = parent.Children.FirstOrDefault(
                child => child.IsDirectory && child.Name == name);

            if (result != null)
                return result;

            result = new ConfigurationTreeNode(
                name, parent.ServerPath.TrimEnd('/') + "/" + name, null, parent, false);
            parent.Children.Insert(parent.Children.Count(child => child.IsDirectory), result);
            return result;
        }

        static void UpdateDirectoryChecks(ConfigurationTreeNode node)
        {
            if (!node.IsDirectory)
                return;

            foreach (ConfigurationTreeNode child in node.Children)
                UpdateDirectoryChecks(child);

            node.IsChecked = node.Children.Any(child => child.IsChecked);
        }

        const string PLASTIC_FOLDER = ".plastic";
    }
}
