/*
 * Implements IFilterConfig<UserFilter> for the code reviews reviewer filter. The current filter is
 * kept in CodeReviewsViewFilters.ReviewerFilter, and saved filters go in the configuration's
 * UserFilters list. Every change returns without doing anything while the configuration or
 * workspace is null; otherwise it updates the configuration and saves it for the workspace.
 */
using Codice.Client.BaseCommands.LayoutFilters;
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.Configuration;
using PlasticGui.WorkspaceWindow.Filters;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.User
{
    public class ReviewerFilterConfig : IFilterConfig<UserFilter>
    {
        private readonly WorkspaceInfo mWkInfo;
        private WorkspaceUIConfiguration mConfig;

        public ReviewerFilterConfig(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;
        }

        void IFilterConfig<UserFilter>.SetWorkspaceUIConfiguration(
            WorkspaceUIConfiguration config)
        {
            mConfig = config;
        }

        UserFilter IFilterConfig<UserFilter>.GetCurrentFilter()
        {
            // Returns null while no configuration has been set.
            return mConfig?.CodeReviewsViewFilters.ReviewerFilter;
        }

        void IFilterConfig<UserFilter>.SetCurrentFilter(UserFilter newFilter)
        {
            if (mConfig == null || mWkInfo == null)
                return;

            mConfig.CodeReviewsViewFilters.ReviewerFilter = newFilter;

            mConfig.Save(mWkInfo);
        }

        void IFilterConfig<UserFilter>.RenameCurrentFilter(string newName)
        {
            if (mConfig == null || mWkInfo == null)
                return;

            // Renames the current reviewer filter object in place rather than replacing it.
            mConfig.CodeReviewsViewFilters.ReviewerFilter.FilterName = newName;

            mConfig.Save(mWkInfo);
        }

        void IFilterConfig<UserFilter>.SaveFilter(UserFilter filter)
        {
            if (mConfig == null || mWkInfo == null)
                return;

            // Saved filters go into the same UserFilters list that UserFilterConfig uses, so they
            // show up for both.
            mConfig.UserFilters.Add(filter);

            mConfig.Save(mWkInfo);
        }

        void IFilterConfig<UserFilter>.RemoveSavedFilter(UserFilter filter)
        {
            if (mConfig == null || mWkInfo == null)
                return;

            mConfig.UserFilters.Remove(filter);

            mConfig.Save(mWkInfo);
        }

        void IFilterConfig<UserFilter>.RenameSavedFilter(UserFilter filter, string newName)
        {
            if (mConfig == null || mConfig.UserFilters == null || mWkInfo == null)
                return;

            // Only the first saved filter equal to the given one is renamed. The configuration is
            // saved even when no filter matches.
            foreach (UserFilter user in mConfig.UserFilters)
            {
                if (!user.Equals(filter))
                    continue;

                user.FilterName = newName;
                break;
            }

            mConfig.Save(mWkInfo);
        }

        System.Collections.Generic.List<UserFilter> IFilterConfig<UserFilter>.GetSavedFilters()
        {
            // Returns null while no configuration has been set.
            return mConfig?.UserFilters;
        }
    }
}
