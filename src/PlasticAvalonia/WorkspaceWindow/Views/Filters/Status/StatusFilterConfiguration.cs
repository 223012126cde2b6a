/*
 * Adapts WorkspaceUIConfiguration to IStatusFilterConfiguration. Value reads and writes the status
 * filter within the code reviews view filters, and Save persists the whole configuration for the
 * given workspace.
 */
using PlasticGui.WorkspaceWindow.Configuration;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.Status
{
    public class StatusFilterConfiguration : IStatusFilterConfiguration
    {
        public CodeReviewStatus Value
        {
            get { return mConfig.CodeReviewsViewFilters.StatusFilter; }
            set
            {
                mConfig.CodeReviewsViewFilters.StatusFilter = value;
            }
        }

        public StatusFilterConfiguration(WorkspaceUIConfiguration config)
        {
            mConfig = config;
        }

        public void Save(Codice.CM.Common.WorkspaceInfo wkInfo)
        {
            mConfig.Save(wkInfo);
        }

        readonly WorkspaceUIConfiguration mConfig;
    }
}
