// Stand-in for PlasticGui's recent comments: the last comments of a view of a workspace, newest first, kept in the
// RecentComments section of guiclient.conf.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace PlasticGui.WorkspaceWindow
{
    public static class RecentCommentsSettings
    {
        public static int GetRecentCommentsCount(string configFile, string viewName, Guid wkId)
        {
            return Read(configFile, viewName, wkId).Count;
        }

        public static IList GetRecentComments(string configFile, string viewName, Guid wkId, int historySize)
        {
            return Read(configFile, viewName, wkId).Take(historySize).ToList();
        }

        public static void AddRecentComment(
            string configFile, string viewName, Guid wkId, string comment, int historySize)
        {
            List<string> comments = Read(configFile, viewName, wkId);
            comments.Remove(comment);
            comments.Insert(0, comment);

            JsonObject file = ReadFile(configFile);
            JsonObject section = file[SECTION] as JsonObject ?? new JsonObject();
            section[Key(viewName, wkId)] = new JsonArray(
                comments.Take(historySize).Select(c => (JsonNode)JsonValue.Create(c)).ToArray());
            file[SECTION] = section;

            File.WriteAllText(configFile, file.ToJsonString());
        }

        static List<string> Read(string configFile, string viewName, Guid wkId)
        {
            JsonArray comments = ReadFile(configFile)[SECTION]?[Key(viewName, wkId)] as JsonArray;

            if (comments == null)
                return new List<string>();

            return comments.Select(comment => comment.GetValue<string>()).ToList();
        }

        static JsonObject ReadFile(string configFile)
        {
            string text = File.Exists(configFile) ? File.ReadAllText(configFile) : string.Empty;
            if (string.IsNullOrWhiteSpace(text))
                return new JsonObject();

            return JsonNode.Parse(text) as JsonObject ?? new JsonObject();
        }

        static string Key(string viewName, Guid wkId)
        {
            return viewName + "/" + wkId;
        }

        const string SECTION = "RecentComments";
    }
}
