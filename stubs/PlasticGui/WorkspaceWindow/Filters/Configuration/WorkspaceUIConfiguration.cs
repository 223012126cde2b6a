// Stand-in for PlasticGui's workspace UI configuration: the filters of each view of a workspace and its saved filters,
// kept per workspace in the WorkspaceUIConfiguration section of guiclient.conf.
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;

using Codice.CM.Common;
using Codice.Client.BaseCommands.LayoutFilters;

namespace PlasticGui.WorkspaceWindow.Configuration
{
    public class ViewFilters
    {
        public DateFilter DateFilter { get; set; }
        public BranchFilter BranchFilter { get; set; }
        public UserFilter UserFilter { get; set; }
    }

    public class DisplayOptions : ViewFilters
    {
        public bool DisplayOnlyRelevantChangesets { get; set; }
        public bool DisplayOnlyPendingToMergeBranches { get; set; }
        public bool ShowRelatedBranches { get; set; }
        public bool ShowHiddenBranches { get; set; }
    }

    public class CodeReviewsViewFilters : ViewFilters
    {
        public UserFilter ReviewerFilter { get; set; }
        public CodeReviewStatus StatusFilter { get; set; } = CodeReviewStatus.Default;
        public CodeReviewStatus ReviewersStatusFilter { get; set; } = CodeReviewStatus.Default;
        public MergeRequestStatusFilter MergeRequestStatusFilter { get; set; } = MergeRequestStatusFilter.FilterAll;
    }

    public class WorkspaceUIConfiguration
    {
        public DisplayOptions DisplayOptions { get; set; } = new DisplayOptions();
        public ViewFilters BranchesViewFilters { get; set; } = new ViewFilters();
        public ViewFilters ChangesetsViewFilters { get; set; } = new ViewFilters();
        public ViewFilters LabelsViewFilters { get; set; } = new ViewFilters();
        public ViewFilters ShelvesViewFilters { get; set; } = new ViewFilters();
        public ViewFilters AttributesViewFilters { get; set; } = new ViewFilters();
        public ViewFilters OtherViewFilters { get; set; } = new ViewFilters();
        public CodeReviewsViewFilters CodeReviewsViewFilters { get; set; } = new CodeReviewsViewFilters();
        public List<DateFilter> DateFilters { get; set; } = new List<DateFilter>();
        public List<BranchFilter> BranchFilters { get; set; } = new List<BranchFilter>();
        public List<UserFilter> UserFilters { get; set; } = new List<UserFilter>();

        public static WorkspaceUIConfiguration Get(WorkspaceInfo wkInfo)
        {
            JsonNode saved = PlasticGuiConfig.ReadSection(SECTION)?[wkInfo.Id];

            return saved?.Deserialize<WorkspaceUIConfiguration>(mJsonOptions) ?? new WorkspaceUIConfiguration();
        }

        public void Save(WorkspaceInfo wkInfo)
        {
            JsonObject section = PlasticGuiConfig.ReadSection(SECTION) as JsonObject ?? new JsonObject();
            section[wkInfo.Id] = JsonSerializer.SerializeToNode(this, mJsonOptions);

            PlasticGuiConfig.WriteSection(SECTION, section);
        }

        static readonly JsonSerializerOptions mJsonOptions = new JsonSerializerOptions { IncludeFields = true };

        const string SECTION = "WorkspaceUIConfiguration";
    }
}
