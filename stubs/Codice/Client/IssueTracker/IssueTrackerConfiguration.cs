// Stand-in for the Codice issue tracker library: an issue tracker's configuration (working mode and parameters) and the extension that tests it, lists its tasks and marks one as open.
using System.Collections.Generic;

using Codice.Client.BaseCommands;

namespace Codice.Client.IssueTracker
{
    public enum ExtensionWorkingMode
    {
        OnlyShowInGui,
        BindToChangesets
    }

    public enum IssueTrackerConfigurationParameterType
    {
        Text,
        Host,
        User,
        Password,
        BranchWorkItemPrefix,
        Bool,
        Label
    }

    public class IssueTrackerConfigurationParameter
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public IssueTrackerConfigurationParameterType Type { get; set; }
        public bool IsGlobal { get; set; }
    }

    public class IssueTrackerConfiguration
    {
        public ExtensionWorkingMode WorkingMode { get; set; }
        public List<IssueTrackerConfigurationParameter> Parameters { get; set; }

        public IssueTrackerConfiguration()
            : this(ExtensionWorkingMode.OnlyShowInGui, new List<IssueTrackerConfigurationParameter>())
        {
        }

        public IssueTrackerConfiguration(
            ExtensionWorkingMode workingMode, List<IssueTrackerConfigurationParameter> parameters)
        {
            WorkingMode = workingMode;
            Parameters = parameters;
        }

        public IssueTrackerConfigurationParameter[] GetAllParameters()
        {
            return Parameters.ToArray();
        }
    }

    public interface IPlasticIssueTrackerExtension
    {
        bool TestConnection(IssueTrackerConfiguration configuration);
        List<PlasticTask> GetPendingTasks();
        List<PlasticTask> GetPendingTasks(string assignee);
        void MarkTaskAsOpen(string taskId, string assignee);
    }

    public class IssueTrackerExtension : IIssueTrackerExtension
    {
        IPlasticIssueTrackerExtension IIssueTrackerExtension.Extension { get { return mExtension; } }
        internal IssueTrackerConfiguration Configuration { get; set; }

        public IssueTrackerExtension(IPlasticIssueTrackerExtension extension)
        {
            mExtension = extension;
        }

        public void Reset()
        {
            mExtension = null;
        }

        IPlasticIssueTrackerExtension mExtension;
    }
}
