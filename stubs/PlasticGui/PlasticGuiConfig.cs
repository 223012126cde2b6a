// Stand-in for PlasticGui's configuration: the GUI settings, kept in the Configuration section of guiclient.conf in
// the client config folder (the windows keep their sections in the same file, each change read and written whole under
// one lock, so that threads saving at once lose none).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

using Codice.Client.Common;

using PlasticGui.WorkspaceWindow.PendingChanges;

namespace PlasticGui
{
    public class PlasticGuiConfigData
    {
        public string ComparisonMethod { get; set; } = string.Empty;
        public string TextEditorFontFamily { get; set; } = string.Empty;
        public bool EditorOptionsShowWhiteSpaces { get; set; }
        public bool EditorOptionsConvertTabsToSpaces { get; set; }
        public bool EditorOptionsShowEOL { get; set; }
        public int EditorOptionsTabSize { get; set; } = 4;
        public IEnumerable<int> EditorOptionsColumnGuides { get; set; } = new List<int>();
        public string Encoding { get; set; }
        public string ResultEncoding { get; set; }
        public string MergeResolutionType { get; set; }
        public bool CloseMergeAndOpenPendingChanges { get; set; } = true;
        public string DefaultWorkspaceRoot { get; set; } = string.Empty;
        public bool HandleMetaFiles { get; set; }
        public UndoShelveBehavior ShelvingUndoBehavior { get; set; }
        public bool ShowEmptyCommentWarning { get; set; } = true;
        public bool ShowEmptyShelveCommentWarning { get; set; } = true;
        public string HeaderCommentMode { get; set; }
        public string HeaderCommentStr { get; set; } = string.Empty;
        public bool ShowEmbeddedShelveDiffs { get; set; }
        public int CommentsHistorySize { get; set; } = 20;
        public bool BranchesViewAsATree { get; set; }
        public int RecentWorkspacesCount { get; set; } = 5;
        public bool CommitUseChangeLists { get; set; }
        public bool CommitGroupInCategories { get; set; }
        public bool CommitViewAsATree { get; set; }
        public bool CommitAutoRefresh { get; set; } = true;
        public bool ShowShelvesView { get; set; }
        public bool ShowDeletedRepositories { get; set; }
        public string LastUsedCloudServer { get; set; }
        public string LastUsedRepServer { get; set; }
        public string LastUsedRepository { get; set; }
        public string DefaultCloudServer { get; set; }
    }

    public class PlasticGuiConfig
    {
        public class GuiConfiguration : PlasticGuiConfigData
        {
        }

        public GuiConfiguration Configuration { get { return mConfiguration; } }

        public static string GetConfigFile()
        {
            return Path.Combine(ClientConfigFolder.Get(), CONFIG_FILE);
        }

        public static PlasticGuiConfig Get()
        {
            string configFile = GetConfigFile();

            if (mInstance == null || mInstance.mConfigFile != configFile)
                mInstance = new PlasticGuiConfig(configFile);

            return mInstance;
        }

        public void Save()
        {
            WriteSection(mConfigFile, SECTION, JsonSerializer.SerializeToNode(mConfiguration));
        }

        public static JsonNode ReadSection(string section)
        {
            lock (mFileLock)
                return ReadFile(GetConfigFile())[section]?.DeepClone();
        }

        public static void WriteSection(string section, JsonNode value)
        {
            WriteSection(GetConfigFile(), section, value);
        }

        public static void WriteSection(string configFile, string section, JsonNode value)
        {
            lock (mFileLock)
            {
                JsonObject file = ReadFile(configFile);
                file[section] = value;

                string tempFile = configFile + ".tmp";
                Directory.CreateDirectory(Path.GetDirectoryName(configFile));
                File.WriteAllText(tempFile, file.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
                File.Move(tempFile, configFile, true);
            }
        }

        PlasticGuiConfig(string configFile)
        {
            mConfigFile = configFile;
            lock (mFileLock)
                mConfiguration = ReadFile(configFile)[SECTION]?.Deserialize<GuiConfiguration>() ?? new GuiConfiguration();
        }

        static JsonObject ReadFile(string configFile)
        {
            string text = File.Exists(configFile) ? File.ReadAllText(configFile) : string.Empty;
            if (string.IsNullOrWhiteSpace(text))
                return new JsonObject();

            return JsonNode.Parse(text) as JsonObject ?? new JsonObject();
        }

        readonly string mConfigFile;
        readonly GuiConfiguration mConfiguration;

        static PlasticGuiConfig mInstance;
        static readonly object mFileLock = new object();

        const string CONFIG_FILE = "guiclient.conf";
        const string SECTION = "Configuration";
    }
}
