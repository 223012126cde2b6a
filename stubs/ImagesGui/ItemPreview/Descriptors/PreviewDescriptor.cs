// Stand-in for the ImagesGui preview descriptors: the file or directory to preview, and its status and the revision
// the workspace has loaded, read from the local store.
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands;
using Codice.Client.Common.GameUI;
using Codice.CM.Common;
using Codice.LocalStore;

using PlasticGui;

namespace ImagesGui.ItemPreview.Descriptors
{
    public class PreviewDescriptor
    {
        public string Path { get { return mPath; } }
        public bool IsDirectory { get { return mbIsDirectory; } }

        public PreviewDescriptor(string path, bool bIsDirectory, string status)
        {
            mPath = path;
            mbIsDirectory = bIsDirectory;
            mStatus = status;
        }

        public string GetStoreProperties()
        {
            List<string> result = new List<string>();

            if (mStatus != null)
                result.Add(PlasticLocalization.GetString(PlasticLocalization.Name.StatusColumn, mStatus));

            RevisionInfo revision = LoadedRevision.ForPath(mPath);

            if (revision != null)
                result.Add(PlasticLocalization.GetString(PlasticLocalization.Name.Changeset, revision.Changeset));

            if (revision != null && !File.Exists(mPath))
                result.Add(PlasticLocalization.GetString(PlasticLocalization.Name.SizeLabel, revision.Size));

            return string.Join(Environment.NewLine, result);
        }

        readonly string mPath;
        readonly bool mbIsDirectory;
        readonly string mStatus;
    }

    public static class ChangeInfoDescriptor
    {
        public static PreviewDescriptor FromChangeInfo(ChangeInfo changeInfo)
        {
            return new PreviewDescriptor(
                changeInfo.GetFullPath(), changeInfo.IsDirectory, changeInfo.Type.ToString());
        }
    }

    public static class ConfigurationTreeNodeDescriptor
    {
        public static PreviewDescriptor FromConfigurationTreeNode(
            string path, ConfigurationTreeNode node, bool bIsDynamic)
        {
            return new PreviewDescriptor(path, node.IsDirectory, GetStatus(node, bIsDynamic));
        }

        static string GetStatus(ConfigurationTreeNode node, bool bIsDynamic)
        {
            if (node is PrivateConfigurationTreeNode)
                return "Private";

            if (bIsDynamic || node.IsLoaded)
                return "Loaded";

            return "Not loaded";
        }
    }
}
