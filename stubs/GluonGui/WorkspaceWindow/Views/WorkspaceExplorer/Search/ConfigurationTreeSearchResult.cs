// Stand-in for GluonGui's search of files: an item of the configuration tree whose name matches the searched text,
// with its full path and container folder; the search walks the tree for the names that hold the text.
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Common;
using Codice.Client.Common.GameUI;
using Codice.ThemeImages;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Search
{
    public class ConfigurationTreeSearchResult : SearchResult
    {
        public ConfigurationTreeNode Node { get; }
        public bool IsDirectory { get { return Node.IsDirectory; } }
        public string FullPath { get; }
        public string[] Parameters { get; }

        public ItemIconImageType IconImageFlags
        {
            get
            {
                if (Node is PrivateConfigurationTreeNode)
                    return ItemIconImageType.Private;

                return Node.IsLoaded ? ItemIconImageType.Controlled : ItemIconImageType.Hidden;
            }
        }

        public ConfigurationTreeSearchResult(ConfigurationTreeNode node, string wkPath)
            : base(node.Name)
        {
            Node = node;
            FullPath = Path.Combine(wkPath, node.ServerPath.TrimStart('/'));
            Parameters = new[] { Path.GetDirectoryName(FullPath), wkPath };
        }

        public static List<ConfigurationTreeSearchResult> Search(
            ConfigurationTreeNode root, string wkPath, string text)
        {
            List<ConfigurationTreeSearchResult> result = new List<ConfigurationTreeSearchResult>();
            AddMatches(root, wkPath, text, result);
            return result;
        }

        static void AddMatches(
            ConfigurationTreeNode node, string wkPath, string text, List<ConfigurationTreeSearchResult> result)
        {
            foreach (ConfigurationTreeNode child in node.Children)
            {
                if (child.Name.Contains(text, StringComparison.OrdinalIgnoreCase))
                    result.Add(new ConfigurationTreeSearchResult(child, wkPath));

                AddMatches(child, wkPath, text, result);
            }
        }
    }
}
