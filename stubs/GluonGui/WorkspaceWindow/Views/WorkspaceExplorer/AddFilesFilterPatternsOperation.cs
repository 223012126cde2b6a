// Stand-in for GluonGui's add filter patterns operation: the dialog that confirms the rules to add.
namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Operations
{
    public static class AddFilesFilterPatternsOperation
    {
        public interface IConfirmFilterDialog
        {
            bool Confirm(string[] rules);
            string[] GetRules();
        }
    }
}
