// Stand-in for PlasticGui's issue tracker tasks: a task's columns, the branch name made from a task id with the
// configured branch prefix (and back), the configured user, and the task to mark as open once its branch exists.
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.Client.IssueTracker;

namespace PlasticGui.WorkspaceWindow.IssueTrackers
{
    public interface ITaskSelectionChangesListener
    {
        void TasksSelectionDidChange();
    }

    public class TaskToMarkAsOpenData
    {
        public TaskToMarkAsOpenData(IPlasticIssueTrackerExtension extension, string taskId, string user)
        {
            Extension = extension;
            TaskId = taskId;
            User = user;
        }

        public IPlasticIssueTrackerExtension Extension { get; }
        public string TaskId { get; }
        public string User { get; }
    }

    public static class IssueTrackerExtensionTaskIdParser
    {
        public static string GetPrintableBranchName(IIssueTrackerExtension extension, string taskId)
        {
            return GetParameter(extension, IssueTrackerConfigurationParameterType.BranchWorkItemPrefix) + taskId;
        }

        public static string GetTaskIdToMarkAsOpen(IIssueTrackerExtension extension, string branchName)
        {
            string prefix = GetParameter(extension, IssueTrackerConfigurationParameterType.BranchWorkItemPrefix);

            return branchName.StartsWith(prefix) ? branchName.Substring(prefix.Length) : branchName;
        }

        public static string GetIssueTrackerUser(IIssueTrackerExtension extension)
        {
            return GetParameter(extension, IssueTrackerConfigurationParameterType.User);
        }

        static string GetParameter(IIssueTrackerExtension extension, IssueTrackerConfigurationParameterType type)
        {
            IssueTrackerConfiguration configuration = ((IssueTrackerExtension)extension).Configuration;

            if (configuration == null)
                return string.Empty;

            return configuration.Parameters.FirstOrDefault(parameter => parameter.Type == type)?.Value
                ?? string.Empty;
        }
    }

    public static class PlasticTaskView
    {
        public static string GetColumnText(PlasticTask task, string columnName)
        {
            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.IssueTrackerTaskIdColumn))
                return task.Id;

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.IssueTrackerTaskTitleColumn))
                return task.Title;

            return task.Owner;
        }
    }
}
