// Stand-in for GluonGui's workspace explorer: the status of the loaded items, changed on disk when a file's content
// differs from its revision's or the file is missing, deleted when missing, moved when the check-in view's move
// matching pairs it with a private file, added when added to version control, locked when the store holds a lock on it,
// checked out when the lock is the user's in this workspace; a file's size on disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common.GameUI;
using Codice.Client.GameUI.Status;
using Codice.CM.Common;
using Codice.LocalStore;

using PlasticGui;
using PlasticGui.WorkspaceWindow.PendingChanges;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    public class StatusLoader
    {
        public StatusLoader(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
            mLocks = Store.Open().GetLocks(Store.Open().GetRepositorySpec(wkInfo)).ToDictionary(data => data.Path);
            mUser = Plastic.API.GetCurrentUser(Store.Open().GetRepositorySpec(wkInfo).Server).Name;
            mChanges = Codice.Client.BaseCommands.GetStatus.ForWorkspace(
                wkInfo, WorkspaceStatusOptions.Moved, PendingChangesOptions.GetMovedMatchingOptions()).Changes;
        }

        public LocalConfigurationNodeStatus GetStatus(ConfigurationTreeNode node)
        {
            LockData data;

            if (!mLocks.TryGetValue(node.ServerPath, out data))
                return null;

            return new LocalConfigurationNodeStatus(data.Owner != mUser, data.Owner == mUser);
        }

        public bool IsCheckedOut(ConfigurationTreeNode node)
        {
            LockData data;

            return mLocks.TryGetValue(node.ServerPath, out data) &&
                data.Owner == mUser && data.Workspace == mWkInfo.Name;
        }

        public bool IsChanged(ConfigurationTreeNode node)
        {
            if (node.IsDirectory || node is PrivateConfigurationTreeNode)
                return false;

            string path = GetFullPath(node);

            return !File.Exists(path) ||
                Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(path))) != node.RevInfo.Hash;
        }

        public bool IsDeleted(ConfigurationTreeNode node)
        {
            return !File.Exists(GetFullPath(node)) && IsChanged(node) && !IsMoved(node);
        }

        public bool IsMoved(ConfigurationTreeNode node)
        {
            return HasChange(node, ChangeType.Moved);
        }

        public bool IsAdded(ConfigurationTreeNode node)
        {
            return HasChange(node, ChangeType.Added);
        }

        public long GetSize(ConfigurationTreeNode node)
        {
            FileInfo file = new FileInfo(GetFullPath(node));
            return file.Exists ? file.Length : node.GetSize();
        }

        bool HasChange(ConfigurationTreeNode node, ChangeType type)
        {
            string path = GetFullPath(node);
            return mChanges.Any(change => change.Type == type && (change.Path == path || change.OldPath == path));
        }

        string GetFullPath(ConfigurationTreeNode node)
        {
            return Path.Combine(mWkInfo.ClientPath, node.ServerPath.TrimStart('/'));
        }

        readonly WorkspaceInfo mWkInfo;
        readonly Dictionary<string, LockData> mLocks;
        readonly string mUser;
        readonly List<ChangeInfo> mChanges;
    }
}
