// Stand-in for the ImagesGui preview descriptors: the file or directory to preview, and its status (as the workspace
// explorer's tree shows it) and the revision the workspace has loaded, read from the local store.
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands;
using Codice.Client.Common.GameUI;
using Codice.CM.Common;
using Codice.LocalStore;

using PlasticGui;

using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Configuration;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;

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
            WorkspaceInfo wkInfo = Store.Open().GetWorkspaceFromPath(path);
            StatusLoader statusLoader = node.IsLoaded && wkInfo != null ? new StatusLoader(wkInfo) : null;

            return new PreviewDescriptor(path, node.IsDirectory, ConfigurationTreeInfoView.GetColumnText(
                node, WkExplorerCalculatedFields.BuildForExplorerMode(statusLoader, null),
                PlasticLocalization.GetString(PlasticLocalization.Name.StatusColumn)));
        }
    }
}
