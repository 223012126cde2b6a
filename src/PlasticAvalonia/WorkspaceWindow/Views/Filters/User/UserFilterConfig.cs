/*
 * Implements IFilterConfig<UserFilter> for several views, using the view type given at
 * construction to choose which configuration slot holds the current user filter. Changesets maps
 * to DisplayOptions and Commits maps to ChangesetsViewFilters. Branches, Labels, Attributes and
 * Shelves each have their own view filters. Both code review views share CodeReviewsViewFilters.
 * Saved filters live in one UserFilters list that is shared across views. Every change returns
 * without doing anything while the configuration or workspace is null; otherwise it updates the
 * configuration and saves it for the workspace.
 */
using Codice.Client.BaseCommands.LayoutFilters;
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.Configuration;
using PlasticGui.WorkspaceWindow.Filters;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.User
{
    public class UserFilterConfig : IFilterConfig<UserFilter>
    {
        private readonly WorkspaceInfo mWkInfo;
        /// <summary>
        /// Fixed at construction; it decides which slot every current-filter method reads or
        /// writes.
        /// </summary>
        private readonly FilterableViewType mViewType;
        private WorkspaceUIConfiguration mConfig;

        public UserFilterConfig(WorkspaceInfo wkInfo, FilterableViewType viewType)
        {
            mWkInfo = wkInfo;
            mViewType = viewType;
        }

        void IFilterConfig<UserFilter>.SetWorkspaceUIConfiguration(
            WorkspaceUIConfiguration config)
        {
            mConfig = config;
        }

        UserFilter IFilterConfig<UserFilter>.GetCurrentFilter()
        {
            // Changesets reads DisplayOptions, not ChangesetsViewFilters; that slot belongs to
            // Commits further down.
            if (mViewType == FilterableViewType.Changesets)
                return mConfig?.DisplayOptions.UserFilter;

            if (mViewType == FilterableViewType.Branches)
                return mConfig?.BranchesViewFilters.UserFilter;

            if (mViewType == FilterableViewType.Commits)
                return mConfig?.ChangesetsViewFilters.UserFilter;

            if (mViewType == FilterableViewType.Labels)
                return mConfig?.LabelsViewFilters.UserFilter;

            if (mViewType == FilterableViewType.Attributes)
                return mConfig?.AttributesViewFilters.UserFilter;

            // Both code review views share one slot, so a filter set from one view is also the
            // current filter of the other.
            if (mViewType == FilterableViewType.CodeReviewsToMe ||
                mViewType == FilterableViewType.CodeReviewsByMe)
                return mConfig?.CodeReviewsViewFilters.UserFilter;

            if (mViewType == FilterableViewType.Shelves)
                return mConfig?.ShelvesViewFilters.UserFilter;

            // Any view type not listed above has no slot and gets null.
            return null;
        }

        void IFilterConfig<UserFilter>.SetCurrentFilter(UserFilter newFilter)
        {
            if (mConfig == null || mWkInfo == null)
                return;

            // For a view type with no slot, none of the branches below match, but the
            // configuration is still saved.
            if (mViewType == FilterableViewType.Changesets)
                mConfig.DisplayOptions.UserFilter = newFilter;

            if (mViewType == FilterableViewType.Branches)
                mConfig.BranchesViewFilters.UserFilter = newFilter;

            if (mViewType == FilterableViewType.Commits)
                mConfig.ChangesetsViewFilters.UserFilter = newFilter;

            if (mViewType == FilterableViewType.Labels)
                mConfig.LabelsViewFilters.UserFilter = newFilter;

            if (mViewType == FilterableViewType.Attributes)
                mConfig.AttributesViewFilters.UserFilter = newFilter;

            if (mViewType == FilterableViewType.CodeReviewsToMe ||
                mViewType == FilterableViewType.CodeReviewsByMe)
                mConfig.CodeReviewsViewFilters.UserFilter = newFilter;

            if (mViewType == FilterableViewType.Shelves)
                mConfig.ShelvesViewFilters.UserFilter = newFilter;

            mConfig.Save(mWkInfo);
        }

        void IFilterConfig<UserFilter>.RenameCurrentFilter(string newName)
        {
            if (mConfig == null || mWkInfo == null)
                return;

            // Renames the filter object held in the view's slot in place, using the same
            // view-to-slot mapping as GetCurrentFilter.
            if (mViewType == FilterableViewType.Changesets)
                mConfig.DisplayOptions.UserFilter.FilterName = newName;

            if (mViewType == FilterableViewType.Branches)
                mConfig.BranchesViewFilters.UserFilter.FilterName = newName;

            if (mViewType == FilterableViewType.Commits)
                mConfig.ChangesetsViewFilters.UserFilter.FilterName = newName;

            if (mViewType == FilterableViewType.Labels)
                mConfig.LabelsViewFilters.UserFilter.FilterName = newName;

            if (mViewType == FilterableViewType.Attributes)
                mConfig.AttributesViewFilters.UserFilter.FilterName = newName;

            if (mViewType == FilterableViewType.CodeReviewsToMe ||
                mViewType == FilterableViewType.CodeReviewsByMe)
                mConfig.CodeReviewsViewFilters.UserFilter.FilterName = newName;

            if (mViewType == FilterableViewType.Shelves)
                mConfig.ShelvesViewFilters.UserFilter.FilterName = newName;

            mConfig.Save(mWkInfo);
        }

        void IFilterConfig<UserFilter>.SaveFilter(UserFilter filter)
        {
            if (mConfig == null || mWkInfo == null)
                return;

            // Every view type adds to the same saved list, so a filter saved in one view is listed
            // in all of them.
            mConfig.UserFilters.Add(filter);

            mConfig.Save(mWkInfo);
        }

        void IFilterConfig<UserFilter>.RemoveSavedFilter(UserFilter filter)
        {
            if (mConfig == null || mWkInfo == null)
                return;

            // Removes the given filter from the shared saved list and saves the configuration.
            mConfig.UserFilters.Remove(filter);

            mConfig.Save(mWkInfo);
        }

        void IFilterConfig<UserFilter>.RenameSavedFilter(
            UserFilter filter,
            string newName)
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
            // Returns null while no configuration has been set. The list is the same one for every
            // view type.
            return mConfig?.UserFilters;
        }
    }
}
