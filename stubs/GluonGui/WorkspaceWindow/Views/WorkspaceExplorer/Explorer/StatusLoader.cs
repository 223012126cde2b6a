// Stand-in for GluonGui's workspace explorer: the status of the loaded items, changed on disk when a file's content
// differs from its revision's, locked when the store holds a lock on it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

using Codice.Client.Common.GameUI;
using Codice.Client.GameUI.Status;
using Codice.CM.Common;
using Codice.LocalStore;

using PlasticGui;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    public class StatusLoader
    {
        public StatusLoader(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
            mLockOwners = Store.Open().GetLocks(Store.Open().GetRepositorySpec(wkInfo))
                .ToDictionary(data => data.Path, data => data.Owner);
            mUser = Plastic.API.GetCurrentUser(Store.Open().GetRepositorySpec(wkInfo).Server).Name;
        }

        public LocalConfigurationNodeStatus GetStatus(ConfigurationTreeNode node)
        {
            string owner;

            if (!mLockOwners.TryGetValue(node.ServerPath, out owner))
                return null;

            return new LocalConfigurationNodeStatus(owner != mUser, owner == mUser);
        }

        public bool IsCheckedOut(ConfigurationTreeNode node)
        {
            string owner;

            return mLockOwners.TryGetValue(node.ServerPath, out owner) && owner == mUser;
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
        readonly Dictionary<string, string> mLockOwners;
        readonly string mUser;
    }
}
