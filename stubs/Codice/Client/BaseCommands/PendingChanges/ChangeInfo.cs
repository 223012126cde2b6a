// Stand-in for the client library's pending change: a file or directory of a workspace that is private, changed,
// deleted, moved, added or checked out against the workspace's changeset, and the changes another change depends on.
using System.Collections.Generic;

namespace Codice.Client.BaseCommands
{
    public enum ChangeType
    {
        Private,
        Changed,
        Deleted,
        Moved,
        Added,
        CheckedOut
    }

    public class ChangeInfo
    {
        public string Path { get; }
        public string OldPath { get; }
        public bool IsDirectory { get; }
        public ChangeType Type { get; }
        public Codice.CM.Common.RepositorySpec RepositorySpec { get; set; }

        public ChangeInfo(string path, string oldPath, bool isDirectory, ChangeType type)
        {
            Path = path;
            OldPath = oldPath;
            IsDirectory = isDirectory;
            Type = type;
        }

        public string GetFullPath()
        {
            return Path;
        }
    }

    public static class ChangeInfoType
    {
        public static bool IsControlled(ChangeInfo changeInfo)
        {
            return changeInfo.Type != ChangeType.Private;
        }
    }

    public class ChangeDependencies
    {
        public ChangeInfo Change { get; }
        public List<ChangeInfo> Dependencies { get; }

        public ChangeDependencies(ChangeInfo change, List<ChangeInfo> dependencies)
        {
            Change = change;
            Dependencies = dependencies;
        }
    }
}
