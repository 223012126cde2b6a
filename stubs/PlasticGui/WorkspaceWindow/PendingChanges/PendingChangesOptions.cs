// Stand-in for PlasticGui's pending changes options: what to find and show and the move detection, kept in the
// PendingChangesOptions section of guiclient.conf; the grouping and auto refresh in its Commit* settings.
using System.Text.Json;
using System.Text.Json.Nodes;

using Codice.Client.Commands;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public class PendingChangesOptions
    {
        public WorkspaceStatusOptions WorkspaceStatusOptions { get; set; } = DEFAULT_STATUS_OPTIONS;
        public MovedMatchingOptions MovedMatchingOptions { get; set; } = new MovedMatchingOptions();
        public bool UseChangeLists { get; set; }
        public bool GroupInCategories { get; set; } = true;
        public bool ViewAsATree { get; set; }
        public bool AutoRefresh { get; set; } = true;
        public bool AlwaysSelectPrivateFiles { get; set; }
        public bool CheckFileContentForChanged { get; set; }

        public PendingChangesOptions()
        {
        }

        public static MovedMatchingOptions GetMovedMatchingOptions()
        {
            PendingChangesOptions options = new PendingChangesOptions();
            options.LoadPendingChangesOptions();
            return options.MovedMatchingOptions;
        }

        public PendingChangesOptions(
            WorkspaceStatusOptions workspaceStatusOptions,
            MovedMatchingOptions movedMatchingOptions,
            bool useChangeLists,
            bool groupInCategories,
            bool viewAsATree,
            bool autoRefresh,
            bool alwaysSelectPrivateFiles,
            bool checkFileContentForChanged)
        {
            WorkspaceStatusOptions = workspaceStatusOptions;
            MovedMatchingOptions = movedMatchingOptions;
            UseChangeLists = useChangeLists;
            GroupInCategories = groupInCategories;
            ViewAsATree = viewAsATree;
            AutoRefresh = autoRefresh;
            AlwaysSelectPrivateFiles = alwaysSelectPrivateFiles;
            CheckFileContentForChanged = checkFileContentForChanged;
        }

        public void LoadPendingChangesOptions()
        {
            PlasticGuiConfig.GuiConfiguration config = PlasticGuiConfig.Get().Configuration;
            UseChangeLists = config.CommitUseChangeLists;
            GroupInCategories = config.CommitGroupInCategories;
            ViewAsATree = config.CommitViewAsATree;
            AutoRefresh = config.CommitAutoRefresh;

            JsonNode section = PlasticGuiConfig.ReadSection(SECTION);

            if (section == null)
                return;

            PendingChangesOptions saved = section.Deserialize<PendingChangesOptions>(mJsonOptions);
            WorkspaceStatusOptions = saved.WorkspaceStatusOptions;
            MovedMatchingOptions = saved.MovedMatchingOptions;
            AlwaysSelectPrivateFiles = saved.AlwaysSelectPrivateFiles;
            CheckFileContentForChanged = saved.CheckFileContentForChanged;
        }

        public void SavePreferences()
        {
            PlasticGuiConfig.GuiConfiguration config = PlasticGuiConfig.Get().Configuration;
            config.CommitUseChangeLists = UseChangeLists;
            config.CommitGroupInCategories = GroupInCategories;
            config.CommitViewAsATree = ViewAsATree;
            config.CommitAutoRefresh = AutoRefresh;
            PlasticGuiConfig.Get().Save();

            PlasticGuiConfig.WriteSection(SECTION, JsonSerializer.SerializeToNode(this, mJsonOptions));
        }

        public bool AreSameOptions(PendingChangesOptions other)
        {
            return JsonSerializer.Serialize(this, mJsonOptions) == JsonSerializer.Serialize(other, mJsonOptions);
        }

        static readonly JsonSerializerOptions mJsonOptions = new JsonSerializerOptions { IncludeFields = true };

        const WorkspaceStatusOptions DEFAULT_STATUS_OPTIONS =
            WorkspaceStatusOptions.Checkouts | WorkspaceStatusOptions.Changed |
            WorkspaceStatusOptions.PrivateFiles | WorkspaceStatusOptions.Deleted |
            WorkspaceStatusOptions.Moved | WorkspaceStatusOptions.OtherViews |
            WorkspaceStatusOptions.OtherSwitches;
        const string SECTION = "PendingChangesOptions";
    }
}
