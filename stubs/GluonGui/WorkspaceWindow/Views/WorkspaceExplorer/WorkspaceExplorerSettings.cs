// Stand-in for GluonGui's workspace explorer settings: per workspace, the expanded and selected paths, the scroll
// position and the private items' options, kept in guiclient.conf.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

using PlasticGui;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer
{
    public static class WorkspaceExplorerSettings
    {
        public static List<string> GetExpandedPaths(string configFile, string wkId)
        {
            return GetPaths(configFile, wkId, EXPANDED_PATHS);
        }

        public static List<string> GetSelectedPaths(string configFile, string wkId)
        {
            return GetPaths(configFile, wkId, SELECTED_PATHS);
        }

        public static double GetScrollXPosition(string configFile, string wkId)
        {
            return GetValue(configFile, wkId, SCROLL_X)?.GetValue<double>() ?? 0;
        }

        public static double GetScrollYPosition(string configFile, string wkId)
        {
            return GetValue(configFile, wkId, SCROLL_Y)?.GetValue<double>() ?? 0;
        }

        public static bool GetArePrivateItemsHidden(string configFile, string wkId)
        {
            return GetValue(configFile, wkId, PRIVATE_HIDDEN)?.GetValue<bool>() ?? false;
        }

        public static bool GetExcludePrivateItemsSize(string configFile, string wkId)
        {
            return GetValue(configFile, wkId, EXCLUDE_PRIVATE_SIZE)?.GetValue<bool>() ?? false;
        }

        public static void SaveExpandedPaths(string configFile, string wkId, IEnumerable<string> paths)
        {
            SaveValue(configFile, wkId, EXPANDED_PATHS, new JsonArray(paths.Select(p => (JsonNode)p).ToArray()));
        }

        public static void SaveSelectedPaths(string configFile, string wkId, IEnumerable<string> paths)
        {
            SaveValue(configFile, wkId, SELECTED_PATHS, new JsonArray(paths.Select(p => (JsonNode)p).ToArray()));
        }

        public static void SaveScrollXPosition(string configFile, string wkId, double value)
        {
            SaveValue(configFile, wkId, SCROLL_X, value);
        }

        public static void SaveScrollYPosition(string configFile, string wkId, double value)
        {
            SaveValue(configFile, wkId, SCROLL_Y, value);
        }

        public static void SaveArePrivateItemsHidden(string configFile, string wkId, bool value)
        {
            SaveValue(configFile, wkId, PRIVATE_HIDDEN, value);
        }

        public static void SaveExcludePrivateItemsSize(string configFile, string wkId, bool value)
        {
            SaveValue(configFile, wkId, EXCLUDE_PRIVATE_SIZE, value);
        }

        static List<string> GetPaths(string configFile, string wkId, string key)
        {
            JsonArray paths = GetValue(configFile, wkId, key) as JsonArray;

            if (paths == null)
                return new List<string>();

            return paths.Select(path => path.GetValue<string>()).ToList();
        }

        static JsonNode GetValue(string configFile, string wkId, string key)
        {
            return ReadFile(configFile)[SECTION]?[wkId ?? string.Empty]?[key];
        }

        static void SaveValue(string configFile, string wkId, string key, JsonNode value)
        {
            JsonObject file = ReadFile(configFile);
            JsonObject section = file[SECTION] as JsonObject ?? new JsonObject();
            JsonObject workspace = section[wkId ?? string.Empty] as JsonObject ?? new JsonObject();

            workspace[key] = value;
            section[wkId ?? string.Empty] = workspace.DeepClone();
            PlasticGuiConfig.WriteSection(configFile, SECTION, section.DeepClone());
        }

        static JsonObject ReadFile(string configFile)
        {
            string text = File.Exists(configFile) ? File.ReadAllText(configFile) : string.Empty;
            if (string.IsNullOrWhiteSpace(text))
                return new JsonObject();

            return JsonNode.Parse(text) as JsonObject ?? new JsonObject();
        }

        const string SECTION = "WorkspaceExplorer";
        const string EXPANDED_PATHS = "ExpandedPaths";
        const string SELECTED_PATHS = "SelectedPaths";
        const string SCROLL_X = "ScrollX";
        const string SCROLL_Y = "ScrollY";
        const string PRIVATE_HIDDEN = "ArePrivateItemsHidden";
        const string EXCLUDE_PRIVATE_SIZE = "ExcludePrivateItemsSize";
    }
}
