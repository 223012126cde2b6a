// Stand-in for the client library's workspace status: the files and directories on disk compared with the
// workspace's changeset in the local store (private, changed, deleted, moved), as the status options ask (by default
// the saved check-in options), the private items added to version control and the files the user checked out (locked)
// in this workspace with no other change; private items matching a rule of the workspace's ignore.conf (a path, a name
// or *.ext) are ignored, and changed files matching a rule of its hidden_changes.conf are hidden.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;
using Codice.LocalStore;

using PlasticGui.WorkspaceWindow.PendingChanges;

namespace Codice.Client.BaseCommands
{
    public class WorkspaceStatusResult
    {
        public List<ChangeInfo> Changes { get; } = new List<ChangeInfo>();
    }

    public static class GetStatus
    {
        public const string WORKSPACE_CONFIG_FOLDER = ".plastic";
        public const string IGNORE_FILE = "ignore.conf";
        public const string HIDDEN_CHANGES_FILE = "hidden_changes.conf";

        public static WorkspaceStatusOptions DefaultOptions()
        {
            PendingChangesOptions options = new PendingChangesOptions();
            options.LoadPendingChangesOptions();
            return options.WorkspaceStatusOptions;
        }

        public static WorkspaceStatusResult ForWorkspace(
            WorkspaceInfo wkInfo, WorkspaceStatusOptions options, MovedMatchingOptions movedOptions)
        {
            Store store = Store.Open();
            RepositorySpec repSpec = store.GetRepositorySpec(wkInfo);
            Dictionary<string, RevisionInfo> revisions = store.GetWorkspaceRevisions(wkInfo);

            List<ChangeInfo> privates = GetPrivates(wkInfo.ClientPath, revisions);

            if (!Has(options, WorkspaceStatusOptions.IgnoredFiles))
                privates.RemoveAll(change => IsIgnored(wkInfo.ClientPath, change.Path));
            HashSet<string> addedPaths = new HashSet<string>(store.GetAddedPaths(wkInfo));
            List<ChangeInfo> added = privates
                .Where(change => addedPaths.Contains(ServerPath(wkInfo.ClientPath, change.Path)))
                .Select(change => new ChangeInfo(change.Path, null, change.IsDirectory, ChangeType.Added))
                .ToList();
            privates.RemoveAll(change => addedPaths.Contains(ServerPath(wkInfo.ClientPath, change.Path)));
            HashSet<string> loadedPaths = new HashSet<string>(store.GetLoadedPaths(wkInfo));
            List<ChangeInfo> deleted = revisions.Keys
                .Where(serverPath => loadedPaths.Contains(serverPath) &&
                    !File.Exists(FullPath(wkInfo.ClientPath, serverPath)))
                .Select(serverPath => new ChangeInfo(
                    FullPath(wkInfo.ClientPath, serverPath), null, false, ChangeType.Deleted))
                .ToList();

            WorkspaceStatusResult result = new WorkspaceStatusResult();
            result.Changes.AddRange(added);

            if (Has(options, WorkspaceStatusOptions.Changed))
                result.Changes.AddRange(GetChanged(wkInfo.ClientPath, revisions).Where(change =>
                    !MatchesRule(HIDDEN_CHANGES_FILE, wkInfo.ClientPath, change.Path)));

            if (Has(options, WorkspaceStatusOptions.Moved))
                result.Changes.AddRange(MatchMoved(
                    deleted, privates, path => store.GetRevisionContent(repSpec,
                        revisions[ServerPath(wkInfo.ClientPath, path)].Id), movedOptions));

            if (Has(options, WorkspaceStatusOptions.Deleted))
                result.Changes.AddRange(deleted);

            if (Has(options, WorkspaceStatusOptions.PrivateFiles))
                result.Changes.AddRange(privates);

            if (Has(options, WorkspaceStatusOptions.Checkouts))
                result.Changes.AddRange(GetCheckouts(wkInfo.ClientPath, store.GetLocks(repSpec)
                    .Where(data => data.Owner == UserInfo.Get().GetCurrentUserName(repSpec.Server) &&
                        data.Workspace == wkInfo.Name)
                    .Select(data => data.Path).Where(revisions.ContainsKey), result.Changes));

            return result;
        }

        static List<ChangeInfo> GetPrivates(string clientPath, Dictionary<string, RevisionInfo> revisions)
        {
            HashSet<string> controlledDirs = new HashSet<string>(
                revisions.Keys.SelectMany(ParentDirectories));

            return Directory.EnumerateFileSystemEntries(clientPath, "*", SearchOption.AllDirectories)
                .Where(path => !IsWorkspaceConfig(clientPath, path))
                .Where(path => Directory.Exists(path) ?
                    !controlledDirs.Contains(ServerPath(clientPath, path)) :
                    !revisions.ContainsKey(ServerPath(clientPath, path)))
                .OrderBy(path => path, StringComparer.Ordinal)
                .Select(path => new ChangeInfo(path, null, Directory.Exists(path), ChangeType.Private))
                .ToList();
        }

        public static bool IsIgnored(string clientPath, string path)
        {
            return MatchesRule(IGNORE_FILE, clientPath, path);
        }

        static bool MatchesRule(string rulesFileName, string clientPath, string path)
        {
            string rulesFile = Path.Combine(clientPath, rulesFileName);

            if (!File.Exists(rulesFile))
                return false;

            string serverPath = ServerPath(clientPath, path);

            return File.ReadAllLines(rulesFile)
                .Select(rule => rule.Trim())
                .Where(rule => rule.Length > 0)
                .Any(rule => ParentDirectories(serverPath).Append(serverPath).Any(p =>
                    p == rule || Path.GetFileName(p) == rule ||
                    (rule.StartsWith("*") && p.EndsWith(rule.Substring(1), StringComparison.Ordinal))));
        }

        static IEnumerable<ChangeInfo> GetChanged(string clientPath, Dictionary<string, RevisionInfo> revisions)
        {
            foreach (KeyValuePair<string, RevisionInfo> entry in revisions)
            {
                string path = FullPath(clientPath, entry.Key);

                if (File.Exists(path) && Hash(File.ReadAllBytes(path)) != entry.Value.Hash)
                    yield return new ChangeInfo(path, null, false, ChangeType.Changed);
            }
        }

        static List<ChangeInfo> GetCheckouts(
            string clientPath, IEnumerable<string> checkedOutPaths, List<ChangeInfo> changes)
        {
            HashSet<string> changedPaths = new HashSet<string>(
                changes.SelectMany(change => new[] { change.Path, change.OldPath }).Where(path => path != null));

            return checkedOutPaths
                .Select(serverPath => FullPath(clientPath, serverPath))
                .Where(path => File.Exists(path) && !changedPaths.Contains(path))
                .Select(path => new ChangeInfo(path, null, false, ChangeType.CheckedOut))
                .ToList();
        }

        static List<ChangeInfo> MatchMoved(
            List<ChangeInfo> deleted,
            List<ChangeInfo> privates,
            Func<string, byte[]> getOldContent,
            MovedMatchingOptions movedOptions)
        {
            List<ChangeInfo> result = new List<ChangeInfo>();

            foreach (ChangeInfo deletedFile in deleted.ToList())
            {
                byte[] oldContent = getOldContent(deletedFile.Path);
                ChangeInfo match = privates
                    .Where(candidate => !candidate.IsDirectory)
                    .Where(candidate => IsMatch(deletedFile.Path, oldContent, candidate.Path, movedOptions))
                    .OrderByDescending(candidate => movedOptions.bPreferSameNameMatch &&
                        Path.GetFileName(candidate.Path) == Path.GetFileName(deletedFile.Path))
                    .FirstOrDefault();

                if (match == null)
                    continue;

                deleted.Remove(deletedFile);
                privates.Remove(match);
                result.Add(new ChangeInfo(match.Path, deletedFile.Path, false, ChangeType.Moved));
            }

            return result;
        }

        static bool IsMatch(string oldPath, byte[] oldContent, string newPath, MovedMatchingOptions movedOptions)
        {
            byte[] newContent = File.ReadAllBytes(newPath);
            bool bIsText = Array.IndexOf(newContent, (byte)0) < 0;
            bool bOnlySameExtension = bIsText ?
                movedOptions.bTxtMatchingOnlySameExtension : movedOptions.bBinMatchingOnlySameExtension;

            if (bOnlySameExtension && Path.GetExtension(oldPath) != Path.GetExtension(newPath))
                return false;

            if (Hash(newContent) == Hash(oldContent))
                return true;

            return bIsText && Similarity(oldContent, newContent) >= 1 - movedOptions.AllowedChangesPerUnit;
        }

        static double Similarity(byte[] oldContent, byte[] newContent)
        {
            List<string> oldLines = Encoding.UTF8.GetString(oldContent).TrimEnd('\n').Split('\n').ToList();
            string[] newLines = Encoding.UTF8.GetString(newContent).TrimEnd('\n').Split('\n');
            int common = newLines.Count(line => oldLines.Remove(line));

            return (double)common / Math.Max(oldLines.Count + common, newLines.Length);
        }

        static IEnumerable<string> ParentDirectories(string serverPath)
        {
            for (int i = serverPath.LastIndexOf('/'); i > 0; i = serverPath.LastIndexOf('/', i - 1))
                yield return serverPath.Substring(0, i);
        }

        static bool IsWorkspaceConfig(string clientPath, string path)
        {
            return ServerPath(clientPath, path).StartsWith("/" + WORKSPACE_CONFIG_FOLDER, StringComparison.Ordinal);
        }

        static bool Has(WorkspaceStatusOptions options, WorkspaceStatusOptions option)
        {
            return (options & option) == option;
        }

        static string ServerPath(string clientPath, string path)
        {
            return "/" + Path.GetRelativePath(clientPath, path).Replace('\\', '/');
        }

        static string FullPath(string clientPath, string serverPath)
        {
            return Path.Combine(clientPath, serverPath.TrimStart('/'));
        }

        static string Hash(byte[] content)
        {
            return Convert.ToHexString(SHA256.HashData(content));
        }
    }
}
