// Stand-in for the version-control server and client library: repositories, changesets, contents, item histories with their moves, and workspaces kept as files with the paths they load
// and the private paths added to version control until their check-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;

using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.LocalStore
{
    public partial class Store
    {
        public static Store Open()
        {
            string root = Path.Combine(ClientConfigFolder.Get(), "store");
            string dataFile = Path.Combine(root, DATA_FILE);

            StoreData data = File.Exists(dataFile) ?
                JsonSerializer.Deserialize<StoreData>(File.ReadAllText(dataFile)) :
                new StoreData();

            return new Store(root, data);
        }

        Store(string root, StoreData data)
        {
            mRoot = root;
            mData = data;
        }

        public RepositoryInfo CreateRepository(string server, string name)
        {
            // Repositories are matched by name alone, here and in GetRepository, so the server
            // given is stored but never consulted and one name cannot exist on two servers,
            // whereas separate real servers each keep their own repositories.
            if (FindRepository(name) != null)
                throw new InvalidOperationException(
                    string.Format("The repository '{0}' already exists.", name));

            RepositoryData rep = new RepositoryData();
            rep.Info = new RepositoryInfo(
                new RepId(++mData.LastRepId), name, server, Guid.NewGuid(), RepositoryType.Plastic);

            BranchInfo main = NewObject(rep, new BranchInfo());
            main.Name = BranchInfo.MAIN_BRANCH_NAME;
            rep.Branches.Add(main);

            AddChangeset(rep, main, -1, string.Empty, new Dictionary<string, long>());

            mData.Repositories.Add(rep);
            Save();
            return rep.Info;
        }

        public List<RepositoryInfo> GetRepositories()
        {
            return mData.Repositories.Select(rep => rep.Info).ToList();
        }

        public WorkspaceInfo CreateWorkspace(string name, string path, RepositorySpec repSpec)
        {
            string clientPath = FullPath(path);

            if (mData.Workspaces.Any(wk => wk.Info.Name == name || wk.Info.ClientPath == clientPath))
                throw new InvalidOperationException(
                    string.Format("A workspace named '{0}' or at '{1}' already exists.", name, clientPath));

            RepositoryData rep = GetRepository(repSpec);
            BranchInfo main = rep.Branches.First(branch => branch.IsMainBranch());

            WorkspaceData data = new WorkspaceData();
            data.Info = new WorkspaceInfo(Guid.NewGuid().ToString(), name, clientPath);
            data.RepositoryId = rep.Info.Id.Id;
            data.BranchId = main.Id;
            data.ChangesetId = main.Changeset;

            Download(rep, rep.Trees[data.ChangesetId], clientPath);

            mData.Workspaces.Add(data);
            Save();
            return data.Info;
        }

        public List<WorkspaceInfo> GetWorkspaces()
        {
            return mData.Workspaces.Select(wk => wk.Info).ToList();
        }

        public WorkspaceInfo GetWorkspaceFromPath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;

            string fullPath = FullPath(path);

            return mData.Workspaces
                .Select(wk => wk.Info)
                .FirstOrDefault(wkInfo => IsInside(fullPath, wkInfo.ClientPath) &&
                    Directory.Exists(wkInfo.ClientPath));
        }

        public RepositorySpec GetRepositorySpec(WorkspaceInfo wkInfo)
        {
            WorkspaceData wk = mData.Workspaces.FirstOrDefault(data => data.Info.Equals(wkInfo));

            if (wk == null)
                return null;

            RepositoryData rep = mData.Repositories.FirstOrDefault(
                data => data.Info.Id.Id == wk.RepositoryId);

            return rep?.Info.GetRepSpec();
        }

        public ChangesetInfo Checkin(WorkspaceInfo wkInfo, IEnumerable<string> paths, string comment)
        {
            WorkspaceData wk = GetWorkspace(wkInfo);
            RepositoryData rep = mData.Repositories.First(data => data.Info.Id.Id == wk.RepositoryId);
            BranchInfo branch = rep.Branches.First(data => data.Id == wk.BranchId);

            Dictionary<string, long> workspaceTree = WorkspaceTree(wk);
            Dictionary<string, long> tree = new Dictionary<string, long>(rep.Trees[branch.Changeset]);
            long changesetId = rep.Changesets.Count;

            List<string> serverPaths = paths.Select(path => ServerPath(wkInfo.ClientPath, path)).ToList();

            if (serverPaths.Any(path => workspaceTree.GetValueOrDefault(path) != tree.GetValueOrDefault(path)))
                throw new InvalidOperationException(
                    "An item to check in changed on the head of its branch. Update it before checking in.");

            KeepMovedItems(rep, wkInfo.ClientPath, serverPaths, tree);

            foreach (string serverPath in serverPaths)
                CheckinPath(rep, branch, changesetId, wkInfo.ClientPath, serverPath, tree);

            ChangesetInfo result = AddChangeset(rep, branch, branch.Changeset, comment, tree);
            wk.LoadedPaths?.AddRange(serverPaths.Where(path => tree.ContainsKey(path) && !wk.LoadedPaths.Contains(path)));
            wk.AddedPaths.RemoveAll(serverPaths.Contains);
            UpdateItemsBase(wkInfo, branch.Name, serverPaths);
            return result;
        }

        public ChangesetInfo GetBranchHead(WorkspaceInfo wkInfo)
        {
            RepositoryData rep = GetWorkspaceRepository(wkInfo);
            long branchId = GetWorkspace(wkInfo).BranchId;
            return GetChangeset(rep.Info.GetRepSpec(), rep.Branches.First(data => data.Id == branchId).Changeset);
        }

        public BranchInfo GetBranch(RepositorySpec repSpec, string branchName)
        {
            return GetRepository(repSpec).Branches.First(branch => branch.Name == branchName);
        }

        public Dictionary<string, RevisionInfo> GetWorkspaceRevisions(WorkspaceInfo wkInfo)
        {
            RepositoryData rep = GetWorkspaceRepository(wkInfo);
            return WorkspaceTree(GetWorkspace(wkInfo)).ToDictionary(
                entry => entry.Key, entry => rep.Revisions.First(rev => rev.Id == entry.Value));
        }

        public List<string> GetLoadedPaths(WorkspaceInfo wkInfo)
        {
            WorkspaceData wk = GetWorkspace(wkInfo);
            return wk.LoadedPaths ?? WorkspaceTree(wk).Keys.ToList();
        }

        public List<string> GetAddedPaths(WorkspaceInfo wkInfo)
        {
            return GetWorkspace(wkInfo).AddedPaths;
        }

        public void SetAddedPaths(WorkspaceInfo wkInfo, List<string> addedPaths)
        {
            GetWorkspace(wkInfo).AddedPaths = addedPaths;
            Save();
        }

        public void SetLoadedPaths(WorkspaceInfo wkInfo, List<string> loadedPaths)
        {
            WorkspaceData wk = GetWorkspace(wkInfo);
            RepositoryData repository = GetWorkspaceRepository(wk);
            Dictionary<string, long> tree = WorkspaceTree(wk);

            foreach (string serverPath in GetLoadedPaths(wkInfo).Except(loadedPaths))
                DeleteFile(wkInfo.ClientPath, serverPath);

            Download(repository, tree.Where(entry => loadedPaths.Contains(entry.Key) &&
                !File.Exists(FullPath(wkInfo.ClientPath, entry.Key))).ToDictionary(), wkInfo.ClientPath);

            wk.LoadedPaths = loadedPaths.Where(tree.ContainsKey).ToList();
            Save();
        }

        static void DeleteFile(string clientPath, string serverPath)
        {
            string fullPath = FullPath(clientPath, serverPath);

            if (File.Exists(fullPath))
                File.Delete(fullPath);

            for (string dir = Path.GetDirectoryName(fullPath);
                dir != clientPath && Directory.Exists(dir) && !Directory.EnumerateFileSystemEntries(dir).Any();
                dir = Path.GetDirectoryName(dir))
            {
                Directory.Delete(dir);
            }
        }

        RepositoryData GetWorkspaceRepository(WorkspaceData wk)
        {
            return mData.Repositories.First(data => data.Info.Id.Id == wk.RepositoryId);
        }

        public ChangesetInfo GetChangeset(RepositorySpec repSpec, long changesetId)
        {
            return GetRepository(repSpec).Changesets.FirstOrDefault(
                cset => cset.ChangesetId == changesetId);
        }

        public byte[] GetContent(RepositorySpec repSpec, long changesetId, string serverPath)
        {
            RepositoryData rep = GetRepository(repSpec);
            long revisionId;

            if (TryGetShelve(repSpec, changesetId, out ShelveData shelve))
            {
                RevisionInfo shelved;
                return GetShelveRevisions(repSpec, shelve).TryGetValue(serverPath, out shelved) ?
                    ReadBlob(shelved) : null;
            }

            if (!rep.Trees[changesetId].TryGetValue(serverPath, out revisionId))
                return null;

            return ReadBlob(rep.Revisions.First(rev => rev.Id == revisionId));
        }

        public Dictionary<string, RevisionInfo> GetRevisions(RepositorySpec repSpec, long changesetId)
        {
            RepositoryData rep = GetRepository(repSpec);

            if (TryGetShelve(repSpec, changesetId, out ShelveData shelve))
                return GetShelveRevisions(repSpec, shelve);

            return rep.Trees[changesetId].ToDictionary(
                entry => entry.Key, entry => rep.Revisions.First(rev => rev.Id == entry.Value));
        }

        public List<RepObjectInfo> GetItemHistory(RepositorySpec repSpec, long itemId)
        {
            RepositoryData rep = GetRepository(repSpec);
            Dictionary<long, RevisionInfo> revisions = rep.Revisions.ToDictionary(rev => rev.Id);
            List<RepObjectInfo> result = new List<RepObjectInfo>();

            foreach (ChangesetInfo cset in rep.Changesets)
            {
                KeyValuePair<string, long> current = FindItem(rep, revisions, cset.ChangesetId, itemId);
                KeyValuePair<string, long> previous = FindItem(rep, revisions, cset.ParentId, itemId);

                if (current.Key != null && current.Value != previous.Value)
                    result.Add(ToHistoryRevision(revisions[current.Value], cset));

                if (current.Key != null && previous.Key != null && current.Key != previous.Key)
                    result.Add(ToMoveRealization(cset, previous.Key, current.Key));

                if (current.Key == null && previous.Key != null)
                    result.Add(ToRemovedRealization(cset));
            }

            return result;
        }

        public List<RepObjectInfo> GetObjects(RepositorySpec repSpec, long[] ids)
        {
            RepositoryData rep = GetRepository(repSpec);

            return rep.Branches.Cast<RepObjectInfo>()
                .Concat(rep.Changesets)
                .Concat(rep.Revisions)
                .Where(obj => ids.Contains(obj.Id))
                .ToList();
        }

        public void UpdateComment(RepositorySpec repSpec, long objectId, string comment)
        {
            RepositoryData rep = GetRepository(repSpec);

            rep.Branches.Cast<RepObjectInfo>()
                .Concat(rep.Changesets)
                .Concat(rep.Revisions)
                .Concat(rep.Attributes)
                .First(obj => obj.Id == objectId).Comment = comment;

            Save();
        }

        public List<AttributeInfo> GetAttributes(RepositorySpec repSpec)
        {
            return GetRepository(repSpec).Attributes.ToList();
        }

        public AttributeInfo CreateAttribute(RepositorySpec repSpec, string name, string comment)
        {
            RepositoryData rep = GetRepository(repSpec);

            if (FindAttribute(rep, name) != null)
                throw new InvalidOperationException(
                    string.Format("The attribute '{0}' already exists.", name));

            AttributeInfo result = NewObject(rep, new AttributeInfo());
            result.Name = name;
            result.Comment = comment;

            rep.Attributes.Add(result);
            Save();
            return result;
        }

        public List<string> GetAttributeValues(RepositorySpec repSpec, string attributeName)
        {
            return GetRepository(repSpec).AttributeRealizations
                .Where(realization => realization.AttributeName == attributeName)
                .Select(realization => realization.Value)
                .Distinct()
                .ToList();
        }

        public List<AttributeRealizationInfo> GetAttributeRealizations(RepositorySpec repSpec, long objectId)
        {
            return GetRepository(repSpec).AttributeRealizations
                .Where(realization => realization.ObjectId == objectId)
                .ToList();
        }

        public AttributeRealizationInfo ApplyAttribute(
            RepositorySpec repSpec, long objectId, string attributeName, string value)
        {
            RepositoryData rep = GetRepository(repSpec);

            if (FindAttribute(rep, attributeName) == null)
                throw new InvalidOperationException(
                    string.Format("The attribute '{0}' does not exist.", attributeName));

            AttributeRealizationInfo result = rep.AttributeRealizations.FirstOrDefault(
                realization => realization.ObjectId == objectId && realization.AttributeName == attributeName);

            if (result == null)
            {
                result = new AttributeRealizationInfo();
                result.Id = ++rep.LastObjectId;
                result.ObjectId = objectId;
                result.AttributeName = attributeName;
                rep.AttributeRealizations.Add(result);
            }

            result.Value = value;
            Save();
            return result;
        }

        public void DeleteAttributeRealization(RepositorySpec repSpec, long realizationId)
        {
            GetRepository(repSpec).AttributeRealizations.RemoveAll(
                realization => realization.Id == realizationId);
            Save();
        }

        static AttributeInfo FindAttribute(RepositoryData rep, string name)
        {
            return rep.Attributes.FirstOrDefault(attribute => attribute.Name == name);
        }

        static KeyValuePair<string, long> FindItem(
            RepositoryData rep, Dictionary<long, RevisionInfo> revisions, long changesetId, long itemId)
        {
            if (changesetId < 0)
                return new KeyValuePair<string, long>(null, -1);

            return rep.Trees[changesetId].FirstOrDefault(entry => revisions[entry.Value].ItemId == itemId);
        }

        HistoryRevision ToHistoryRevision(RevisionInfo rev, ChangesetInfo cset)
        {
            HistoryRevision result = NewRealization(new HistoryRevision(), rev);
            result.Comment = cset.Comment;
            result.ChangeSet = rev.Changeset;
            result.BranchId = rev.BranchId;
            result.ParentRevisionId = rev.ParentId;
            result.Size = rev.Size;
            result.Type = Array.IndexOf(ReadBlob(rev), (byte)0) < 0 ?
                EnumRevisionType.enTextFile : EnumRevisionType.enBinaryFile;
            return result;
        }

        static MoveRealizationInfo ToMoveRealization(ChangesetInfo cset, string srcPath, string dstPath)
        {
            MoveRealizationInfo result = NewRealization(new MoveRealizationInfo(), cset);
            result.SrcCmPath = srcPath;
            result.DstCmPath = dstPath;
            result.SrcDirRev = DirRevision(cset.ParentId, cset.BranchId);
            result.DstDirRev = DirRevision(cset.ChangesetId, cset.BranchId);
            return result;
        }

        static RemovedRealizationInfo ToRemovedRealization(ChangesetInfo cset)
        {
            RemovedRealizationInfo result = NewRealization(new RemovedRealizationInfo(), cset);
            result.DirRev = DirRevision(cset.ChangesetId, cset.BranchId);
            result.DirRev.UtcTimeStamp = cset.UtcTimeStamp;
            return result;
        }

        static T NewRealization<T>(T realization, RepObjectInfo source) where T : RepObjectInfo
        {
            realization.Id = source.Id;
            realization.GUID = source.GUID;
            realization.Owner = source.Owner;
            realization.Comment = source.Comment;
            realization.UtcTimeStamp = source.UtcTimeStamp;
            return realization;
        }

        static RevisionInfo DirRevision(long changesetId, long branchId)
        {
            RevisionInfo result = new RevisionInfo();
            result.Changeset = changesetId;
            result.BranchId = branchId;
            return result;
        }

        void KeepMovedItems(
            RepositoryData rep, string clientPath, List<string> serverPaths, Dictionary<string, long> tree)
        {
            List<string> added = serverPaths
                .Where(path => !tree.ContainsKey(path) && File.Exists(FullPath(clientPath, path)))
                .ToList();
            List<string> deleted = serverPaths
                .Where(path => tree.ContainsKey(path) && !File.Exists(FullPath(clientPath, path)))
                .ToList();

            foreach (string src in deleted)
            {
                RevisionInfo rev = rep.Revisions.First(r => r.Id == tree[src]);
                string dst = added.FirstOrDefault(
                    path => Hash(File.ReadAllBytes(FullPath(clientPath, path))) == rev.Hash);

                if (dst == null)
                    continue;

                tree[dst] = tree[src];
                tree.Remove(src);
                rep.Items[dst] = rev.ItemId;
                rep.Items.Remove(src);
                added.Remove(dst);
            }
        }

        void CheckinPath(
            RepositoryData rep,
            BranchInfo branch,
            long changesetId,
            string clientPath,
            string serverPath,
            Dictionary<string, long> tree)
        {
            string fullPath = FullPath(clientPath, serverPath);

            if (!File.Exists(fullPath))
            {
                tree.Remove(serverPath);
                return;
            }

            byte[] content = File.ReadAllBytes(fullPath);
            long parentId;

            if (tree.TryGetValue(serverPath, out parentId) &&
                rep.Revisions.First(r => r.Id == parentId).Hash == Hash(content))
                return;

            RevisionInfo rev = NewObject(rep, new RevisionInfo());
            rev.ItemId = GetItemId(rep, serverPath);
            rev.ParentId = tree.TryGetValue(serverPath, out parentId) ? parentId : -1;
            rev.Changeset = changesetId;
            rev.BranchId = branch.Id;
            rev.Size = content.Length;
            rev.Hash = WriteBlob(content);

            rep.Revisions.Add(rev);
            tree[serverPath] = rev.Id;
        }

        ChangesetInfo AddChangeset(
            RepositoryData rep,
            BranchInfo branch,
            long parentId,
            string comment,
            Dictionary<string, long> tree)
        {
            ChangesetInfo cset = NewObject(rep, new ChangesetInfo());
            cset.ChangesetId = rep.Changesets.Count;
            cset.BranchId = branch.Id;
            cset.ParentId = parentId;
            cset.Comment = comment;

            rep.Changesets.Add(cset);
            rep.Trees[cset.ChangesetId] = tree;
            branch.Changeset = cset.ChangesetId;
            return cset;
        }

        void Download(RepositoryData rep, Dictionary<string, long> tree, string clientPath)
        {
            Directory.CreateDirectory(clientPath);

            foreach (KeyValuePair<string, long> entry in tree)
            {
                string filePath = Path.Combine(clientPath, entry.Key.TrimStart('/'));
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                File.WriteAllBytes(filePath, ReadBlob(rep.Revisions.First(rev => rev.Id == entry.Value)));
            }
        }

        static long GetItemId(RepositoryData rep, string serverPath)
        {
            long itemId;

            if (!rep.Items.TryGetValue(serverPath, out itemId))
            {
                itemId = ++rep.LastObjectId;
                rep.Items[serverPath] = itemId;
            }

            return itemId;
        }

        static T NewObject<T>(RepositoryData rep, T obj) where T : RepObjectInfo
        {
            obj.Id = ++rep.LastObjectId;
            obj.GUID = Guid.NewGuid();
            obj.Owner = UserInfo.Get().GetCurrentUserName(rep.Info.Server);
            obj.UtcTimeStamp = DateTime.UtcNow;
            return obj;
        }

        static string ServerPath(string clientPath, string path)
        {
            string fullPath = Path.GetFullPath(Path.Combine(clientPath, path));
            return "/" + Path.GetRelativePath(clientPath, fullPath).Replace('\\', '/');
        }

        static string FullPath(string clientPath, string serverPath)
        {
            return Path.Combine(clientPath, serverPath.TrimStart('/'));
        }

        static string Hash(byte[] content)
        {
            return Convert.ToHexString(SHA256.HashData(content));
        }

        string WriteBlob(byte[] content)
        {
            string hash = Hash(content);
            string blobPath = Path.Combine(mRoot, BLOBS_FOLDER, hash);

            Directory.CreateDirectory(Path.GetDirectoryName(blobPath));

            if (!File.Exists(blobPath))
                File.WriteAllBytes(blobPath, content);

            return hash;
        }

        byte[] ReadBlob(RevisionInfo rev)
        {
            return File.ReadAllBytes(Path.Combine(mRoot, BLOBS_FOLDER, rev.Hash));
        }

        RepositoryData FindRepository(string name)
        {
            return mData.Repositories.FirstOrDefault(rep => rep.Info.Name == name);
        }

        RepositoryData GetRepository(RepositorySpec repSpec)
        {
            RepositoryData result = FindRepository(repSpec.Name);

            if (result == null)
                throw new InvalidOperationException(
                    string.Format("The repository '{0}' does not exist.", repSpec.Name));

            return result;
        }

        WorkspaceData GetWorkspace(WorkspaceInfo wkInfo)
        {
            WorkspaceData result = mData.Workspaces.FirstOrDefault(wk => wk.Info.Equals(wkInfo));

            if (result == null)
                throw new InvalidOperationException(
                    string.Format("The workspace '{0}' does not exist.", wkInfo.Name));

            return result;
        }

        static string FullPath(string path)
        {
            return Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));
        }

        static bool IsInside(string path, string folder)
        {
            return path == folder ||
                path.StartsWith(folder + Path.DirectorySeparatorChar, StringComparison.Ordinal);
        }

        void Save()
        {
            Directory.CreateDirectory(mRoot);
            File.WriteAllText(Path.Combine(mRoot, DATA_FILE), JsonSerializer.Serialize(mData));
        }

        readonly string mRoot;
        readonly StoreData mData;

        const string DATA_FILE = "store.json";
        const string BLOBS_FOLDER = "blobs";
    }
}
