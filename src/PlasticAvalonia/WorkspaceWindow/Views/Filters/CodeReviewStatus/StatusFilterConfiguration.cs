/*
 * Two adapters each expose one flag field of WorkspaceUIConfiguration.CodeReviewsViewFilters
 * through IStatusFilterConfiguration. StatusFilterConfiguration maps to StatusFilter, and
 * ReviewersStatusFilterConfiguration maps to ReviewersStatusFilter.
 */
using PlasticGui.WorkspaceWindow.Configuration;

using Codice.CM.Common;
using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.CodeReviewStatus
{
    using CodeReviewStatus = PlasticGui.WorkspaceWindow.Configuration.CodeReviewStatus;

    public class StatusFilterConfiguration : IStatusFilterConfiguration
    {
        public StatusFilterConfiguration(WorkspaceUIConfiguration config)
        {
            mConfig = config;
        }

        public CodeReviewStatus Value
        {
            get => mConfig.CodeReviewsViewFilters.StatusFilter;
            // Setting the value only changes the in-memory configuration object; nothing is
            // persisted until Save is called.
            set => mConfig.CodeReviewsViewFilters.StatusFilter = value;
        }

        public void Save(WorkspaceInfo wkInfo)
        {
            // Persists through the wrapped WorkspaceUIConfiguration for the given workspace.
            mConfig.Save(wkInfo);
        }

        readonly WorkspaceUIConfiguration mConfig;
    }

    public class ReviewersStatusFilterConfiguration : IStatusFilterConfiguration
    {
        public ReviewersStatusFilterConfiguration(WorkspaceUIConfiguration config)
        {
            mConfig = config;
        }

        public CodeReviewStatus Value
        {
            get => mConfig.CodeReviewsViewFilters.ReviewersStatusFilter;
            // Like the status filter, a change here stays in memory until Save.
            set => mConfig.CodeReviewsViewFilters.ReviewersStatusFilter = value;
        }

        public void Save(WorkspaceInfo wkInfo)
        {
            mConfig.Save(wkInfo);
        }

        readonly WorkspaceUIConfiguration mConfig;
    }
}
