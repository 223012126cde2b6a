using AppUiFramework;

using Avalonia.Controls;

using PlasticAvalonia.WorkspaceWindow.Views.Items.Dialogs;

using PlasticGui.WorkspaceWindow.Items;

using GluonGui.Dialog;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer.Operations;

namespace GluonAvalonia.WorkspaceWindow.Views.Checkin.Dialogs
{
    /// <summary>
    /// Adapter that shows the filter-rules confirmation dialog for the add-filter-patterns
    /// operation.
    /// </summary>
    public class LaunchConfirmIgnoredRulesDialog : AddFilesFilterPatternsOperation.IConfirmFilterDialog
    {
        public LaunchConfirmIgnoredRulesDialog(Avalonia.Controls.Window window)
        {
            mWindow = window;
        }

        bool AddFilesFilterPatternsOperation.IConfirmFilterDialog.Confirm(string[] rules)
        {
            FilterRulesConfirmationData data = FilterRulesConfirmationDialog.AskForConfirmation(
                mWindow, rules, true, false);
            mRules = data.Rules;
            return data.Result;
        }

        /// <summary>
        /// Returns null until Confirm has run. After that it returns the rules the dialog handed
        /// back, whether or not the user confirmed.
        /// </summary>
        string[] AddFilesFilterPatternsOperation.IConfirmFilterDialog.GetRules()
        {
            return mRules;
        }

        Avalonia.Controls.Window mWindow;
        string[] mRules;
    }
}
