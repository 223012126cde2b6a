// Stand-in for the client library's changelists: a named group of a workspace's pending changes, kept in the
// workspace's config folder (.plastic/changelists.conf), replaced whole so that a refresh never reads it half written;
// changes checked in or undone leave their changelists, and those left empty go unless persistent.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

using Codice.CM.Common;

namespace Codice.Client.Commands
{
    public enum ChangeListType
    {
        Default,
        Normal
    }

    public class ChangeListInfo
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsPersistent { get; set; }
        public ChangeListType Type { get; set; }
        public List<string> Paths { get; set; } = new List<string>();

        public override bool Equals(object obj)
        {
            return obj is ChangeListInfo other && other.Name == Name;
        }

        public override int GetHashCode()
        {
            return Name?.GetHashCode() ?? 0;
        }
    }

    public static class ChangeLists
    {
        public static List<ChangeListInfo> Load(WorkspaceInfo wkInfo)
        {
            string file = GetFile(wkInfo);

            if (!File.Exists(file))
                return new List<ChangeListInfo>();

            return JsonSerializer.Deserialize<List<ChangeListInfo>>(File.ReadAllText(file));
        }

        public static void Save(WorkspaceInfo wkInfo, List<ChangeListInfo> changelists)
        {
            string file = GetFile(wkInfo);
            string tempFile = file + ".tmp";
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(tempFile, JsonSerializer.Serialize(changelists));
            File.Move(tempFile, file, true);
        }

        public static void RemovePaths(WorkspaceInfo wkInfo, List<string> paths)
        {
            List<ChangeListInfo> changelists = Load(wkInfo);
            List<ChangeListInfo> involved = changelists
                .Where(changelist => changelist.Paths.Any(paths.Contains))
                .ToList();

            if (involved.Count == 0)
                return;

            foreach (ChangeListInfo changelist in involved)
                changelist.Paths.RemoveAll(paths.Contains);

            changelists.RemoveAll(changelist =>
                involved.Contains(changelist) && changelist.Paths.Count == 0 && !changelist.IsPersistent);
            Save(wkInfo, changelists);
        }

        static string GetFile(WorkspaceInfo wkInfo)
        {
            return Path.Combine(wkInfo.ClientPath, ".plastic", "changelists.conf");
        }
    }
}
