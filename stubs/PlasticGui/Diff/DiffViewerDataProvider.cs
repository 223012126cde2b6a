// Stand-in for PlasticGui's diff viewer data provider: the two sides of a diff (a pending change against the
// revision the workspace loaded, two revisions of an item's history, a changeset difference, a diff entry) as files,
// the store's revisions written to temporary files; one side only for an added or deleted file, a message for
// directories and binary files; a changeset by its number, which the diff window asks for.
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Differences;
using Codice.Client.Commands;
using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Client.Gui;
using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Mount;
using Codice.LocalStore;

using PlasticGui.Diff;

namespace PlasticGui
{
    public partial interface IPlasticAPI
    {
        IDiffViewerDataProvider GetDiffViewerDataProvider(
            WorkspaceInfo wkInfo, DiffViewManager diffViewManager, BranchResolver brResolver, object previewGenerator);
        ChangesetInfo GetChangesetInfoFromId(RepositorySpec repSpec, long changesetId);
    }

    public partial class PlasticAPI
    {
        IDiffViewerDataProvider IPlasticAPI.GetDiffViewerDataProvider(
            WorkspaceInfo wkInfo, DiffViewManager diffViewManager, BranchResolver brResolver, object previewGenerator)
        {
            return new DiffViewerDataProvider(wkInfo);
        }

        ChangesetInfo IPlasticAPI.GetChangesetInfoFromId(RepositorySpec repSpec, long changesetId)
        {
            return Store.Open().GetChangeset(repSpec, changesetId);
        }
    }
}

namespace PlasticGui.Diff
{
    public interface IDiffViewerDataProvider
    {
        DiffViewerData GetDiffViewerInfo(
            HistoryRevision left, HistoryRevision right, RepositorySpec repSpec, string cmPath, long itemId);
        DiffViewerData GetDiffViewerInfo(ChangeInfo changeInfo, ChangeInfo changedForMoved);
        DiffViewerData GetDiffViewerInfo(MountPoint mount, Difference diff);
        DiffViewerData GetDiffViewerInfo(DiffViewEntry entry, bool bIgnoreCache);
        DiffViewEntry GetCachedDiffViewEntry(MountPoint mount, Difference diff);
        void SetClientDiffs(List<ClientDiff> diffs);
        void Clear();
    }

    internal class DiffViewerDataProvider : IDiffViewerDataProvider
    {
        internal DiffViewerDataProvider(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
        }

        DiffViewerData IDiffViewerDataProvider.GetDiffViewerInfo(
            HistoryRevision left, HistoryRevision right, RepositorySpec repSpec, string cmPath, long itemId)
        {
            return Build(
                left == null ? null : FromStore(repSpec, left.ChangeSet, cmPath),
                right == null ? null : FromStore(repSpec, right.ChangeSet, cmPath),
                null);
        }

        DiffViewerData IDiffViewerDataProvider.GetDiffViewerInfo(ChangeInfo changeInfo, ChangeInfo changedForMoved)
        {
            if (changeInfo.IsDirectory)
                return Message(changeInfo.Path);

            Store store = Store.Open();
            string oldPath = ServerPath(changeInfo.Type == ChangeType.Moved ? changeInfo.OldPath : changeInfo.Path);
            RevisionInfo loaded;
            EntryData left = changeInfo.Type != ChangeType.Private &&
                store.GetWorkspaceRevisions(mWkInfo).TryGetValue(oldPath, out loaded) ? ToTempFile(
                    store.GetRevisionContent(store.GetRepositorySpec(mWkInfo), loaded.Id),
                    oldPath, loaded.Changeset) : null;
            EntryData right = changeInfo.Type == ChangeType.Deleted ? null : FromWorkspace(changeInfo.Path);

            return Build(left, right, right == null ? null : changeInfo.Path);
        }

        DiffViewerData IDiffViewerDataProvider.GetDiffViewerInfo(MountPoint mount, Difference diff)
        {
            return ((IDiffViewerDataProvider)this).GetDiffViewerInfo(
                ((IDiffViewerDataProvider)this).GetCachedDiffViewEntry(mount, diff), false);
        }

        DiffViewerData IDiffViewerDataProvider.GetDiffViewerInfo(DiffViewEntry entry, bool bIgnoreCache)
        {
            ClientDiff clientDiff = entry as ClientDiff;

            if (clientDiff != null && clientDiff.DiffWithMount.Difference.IsDirectory)
                return Message(entry.Path);

            string srcPath = clientDiff?.DiffWithMount.Difference.SrcPath ?? entry.Path;
            return Build(FromSide(entry.Left, srcPath), FromSide(entry.Right, entry.Path), null);
        }

        DiffViewEntry IDiffViewerDataProvider.GetCachedDiffViewEntry(MountPoint mount, Difference diff)
        {
            ClientDiff result = mClientDiffs.Find(clientDiff =>
                clientDiff.DiffWithMount.Difference == diff &&
                clientDiff.DiffWithMount.Mount.Mount.Equals(mount));

            return result ?? new ClientDiff(new DiffWithMount(new MountPointWithPath(mount), diff));
        }

        void IDiffViewerDataProvider.SetClientDiffs(List<ClientDiff> diffs)
        {
            mClientDiffs = new List<ClientDiff>(diffs);
        }

        void IDiffViewerDataProvider.Clear()
        {
            mClientDiffs.Clear();
        }

        EntryData FromSide(CodeReviewData side, string path)
        {
            if (side == null)
                return null;

            if (side.bLocalData)
                return FromWorkspace(Path.Combine(mWkInfo.ClientPath, path.TrimStart('/')));

            return FromStore(side.Mount, side.Revision.Changeset, path);
        }

        static EntryData FromStore(RepositorySpec repSpec, long changesetId, string serverPath)
        {
            return ToTempFile(Store.Open().GetContent(repSpec, changesetId, serverPath), serverPath, changesetId);
        }

        static EntryData ToTempFile(byte[] content, string serverPath, long changesetId)
        {
            if (content == null)
                return null;

            string file = Path.Combine(
                TEMP_ROOT, Guid.NewGuid().ToString("N"), Path.GetFileName(serverPath));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, content);

            return new EntryData
            {
                File = file,
                SymbolicName = string.Format("{0}#cs:{1}", Path.GetFileName(serverPath), changesetId)
            };
        }

        static EntryData FromWorkspace(string fullPath)
        {
            if (!File.Exists(fullPath))
                return null;

            return new EntryData { File = fullPath, SymbolicName = Path.GetFileName(fullPath) };
        }

        static DiffViewerData Build(EntryData left, EntryData right, string pathForEdition)
        {
            EntryData first = left ?? right;

            if (first == null)
                return new DiffViewerData { Message = "No content to compare" };

            if (IsBinary(first.File) && !ShowDiffViewerData.IsImage(first.File))
                return Message(first.SymbolicName);

            return new DiffViewerData
            {
                Left = first,
                Right = left == null || right == null ? new EntryData() : right,
                PathForEdition = pathForEdition,
                DeleteLeftFile = left != null && left.File.StartsWith(TEMP_ROOT, StringComparison.Ordinal),
                Extension = Path.GetExtension(first.File)
            };
        }

        static DiffViewerData Message(string path)
        {
            return new DiffViewerData
            {
                Message = string.Format("{0} can't be shown as text", Path.GetFileName(path.TrimEnd('/', '\\')))
            };
        }

        static bool IsBinary(string file)
        {
            return Array.IndexOf(File.ReadAllBytes(file), (byte)0) >= 0;
        }

        string ServerPath(string fullPath)
        {
            return "/" + Path.GetRelativePath(mWkInfo.ClientPath, fullPath).Replace('\\', '/');
        }

        List<ClientDiff> mClientDiffs = new List<ClientDiff>();

        readonly WorkspaceInfo mWkInfo;

        static readonly string TEMP_ROOT = Path.Combine(Path.GetTempPath(), "gluon-diff");
    }
}
