/*
 * Exposes the code reviews view's merge request status filter, held in a shared workspace UI
 * configuration, through IMergeRequestStatusFilterConfiguration. Setting Value writes straight
 * into that configuration object, and Save persists it for a given workspace.
 */
using PlasticGui.WorkspaceWindow.Configuration;

using Codice.CM.Common;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.Status
{
    public class MergeRequestStatusFilterConfiguration : IMergeRequestStatusFilterConfiguration
    {
        public MergeRequestStatusFilter Value
        {
            get { return mConfig.CodeReviewsViewFilters.MergeRequestStatusFilter; }
            set { mConfig.CodeReviewsViewFilters.MergeRequestStatusFilter = value; }
        }

        public MergeRequestStatusFilterConfiguration(
            WorkspaceUIConfiguration config)
        {
            mConfig = config;
        }

        /// <summary>
        /// Saves the whole wrapped configuration, not only the status filter value.
        /// </summary>
        public void Save(WorkspaceInfo wkInfo)
        {
            mConfig.Save(wkInfo);
        }

        readonly WorkspaceUIConfiguration mConfig;
    }
}
