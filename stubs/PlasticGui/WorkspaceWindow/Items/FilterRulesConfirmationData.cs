// Stand-in for PlasticGui's filter rules confirmation: the rules the user confirmed and whether they apply to all
// workspaces.
namespace PlasticGui.WorkspaceWindow.Items
{
    public class FilterRulesConfirmationData
    {
        public bool Result { get; set; }
        public bool ApplyToAllWorkspaces { get; }
        public string[] Rules { get; }

        public FilterRulesConfirmationData(bool bApplyToAllWorkspaces, string[] rules)
        {
            ApplyToAllWorkspaces = bApplyToAllWorkspaces;
            Rules = rules;
        }
    }
}
