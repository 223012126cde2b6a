// Stand-in for GluonGui's workspace explorer: the status of a loaded file on disk, changed when its content differs
// from its revision's.
using System;
using System.IO;
using System.Security.Cryptography;

using Codice.Client.Common.GameUI;
using Codice.Client.GameUI.Status;
using Codice.CM.Common;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    public class StatusLoader
    {
        public StatusLoader(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
        }

        public LocalConfigurationNodeStatus GetStatus(ConfigurationTreeNode node)
        {
            return node is PrivateConfigurationTreeNode ? null : new LocalConfigurationNodeStatus(IsChanged(node));
        }

        public bool IsChanged(ConfigurationTreeNode node)
        {
            if (node.IsDirectory || node is PrivateConfigurationTreeNode)
                return false;

            string path = Path.Combine(mWkInfo.ClientPath, node.ServerPath.TrimStart('/'));

            return !File.Exists(path) ||
                Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(path))) != node.RevInfo.Hash;
        }

        readonly WorkspaceInfo mWkInfo;
    }
}
