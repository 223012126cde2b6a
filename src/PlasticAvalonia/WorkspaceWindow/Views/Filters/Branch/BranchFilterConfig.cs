/*
 * Adapts the workspace UI configuration to the branch filter popup for one view type. Each call
 * picks the BranchFilter slot of WorkspaceUIConfiguration that the view uses, then reads or writes
 * it. DisplayOptions and Changesets share the DisplayOptions slot, while the branches, changesets,
 * labels and shelves views each have their own. SetWorkspaceUIConfiguration has to come first:
 * until it does, reads return null and writes do nothing. Every write saves the whole
 * configuration to the workspace immediately.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands.LayoutFilters;
using Codice.CM.Common;

using PlasticGui.WorkspaceWindow.Configuration;
using PlasticGui.WorkspaceWindow.Filters;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.Branch
{
    public class BranchFilterConfig : IFilterConfig<BranchFilter>
    {
        public BranchFilterConfig(
            WorkspaceInfo wkInfo, FilterableViewType viewType)
        {
            mWkInfo = wkInfo;
            mViewType = viewType;
        }

        void IFilterConfig<BranchFilter>.SetWorkspaceUIConfiguration(WorkspaceUIConfiguration config)
        {
            mConfig = config;
        }

        BranchFilter IFilterConfig<BranchFilter>.GetCurrentFilter()
        {
            if (mViewType == FilterableViewType.DisplayOptions || mViewType == FilterableViewType.Changesets)
                return mConfig?.DisplayOptions.BranchFilter;

            if (mViewType == FilterableViewType.BranchesView)
                return mConfig?.BranchesViewFilters.BranchFilter;

            if (mViewType == FilterableViewType.ChangesetsView)
                return mConfig?.ChangesetsViewFilters.BranchFilter;

            if (mViewType == FilterableViewType.LabelsView)
                return mConfig?.LabelsViewFilters.BranchFilter;

            if (mViewType == FilterableViewType.ShelvesView)
                return mConfig?.ShelvesViewFilters.BranchFilter;

            // An unlisted view type has no slot.
            return null;
        }

        void IFilterConfig<BranchFilter>.SetCurrentFilter(BranchFilter newFilter)
        {
            // Writes also need the workspace, because Save is called with it.
            if (mConfig == null || mWkInfo == null)
                return;

            if (mViewType == FilterableViewType.DisplayOptions || mViewType == FilterableViewType.Changesets)
                mConfig.DisplayOptions.BranchFilter = newFilter;

            if (mViewType == FilterableViewType.BranchesView)
                mConfig.BranchesViewFilters.BranchFilter = newFilter;

            if (mViewType == FilterableViewType.ChangesetsView)
                mConfig.ChangesetsViewFilters.BranchFilter = newFilter;

            if (mViewType == FilterableViewType.LabelsView)
                mConfig.LabelsViewFilters.BranchFilter = newFilter;

            if (mViewType == FilterableViewType.ShelvesView)
                mConfig.ShelvesViewFilters.BranchFilter = newFilter;

            // Saved even when the view type matched no slot and nothing changed.
            mConfig.Save(mWkInfo);
        }

        void IFilterConfig<BranchFilter>.RenameCurrentFilter(string newName)
        {
            if (mConfig == null || mWkInfo == null)
                return;

            // Renames the current filter object in place rather than replacing it.
            if (mViewType == FilterableViewType.DisplayOptions || mViewType == FilterableViewType.Changesets)
                mConfig.DisplayOptions.BranchFilter.FilterName = newName;

            if (mViewType == FilterableViewType.BranchesView)
                mConfig.BranchesViewFilters.BranchFilter.FilterName = newName;

            if (mViewType == FilterableViewType.ChangesetsView)
                mConfig.ChangesetsViewFilters.BranchFilter.FilterName = newName;

            if (mViewType == FilterableViewType.LabelsView)
                mConfig.LabelsViewFilters.BranchFilter.FilterName = newName;

            if (mViewType == FilterableViewType.ShelvesView)
                mConfig.ShelvesViewFilters.BranchFilter.FilterName = newName;

            mConfig.Save(mWkInfo);
        }

        void IFilterConfig<BranchFilter>.SaveFilter(BranchFilter filter)
        {
            if (mConfig == null || mWkInfo == null)
                return;

            // Appends without checking whether an equal filter is already in the list.
            mConfig.BranchFilters.Add(filter);
            mConfig.Save(mWkInfo);
        }

        void IFilterConfig<BranchFilter>.RemoveSavedFilter(BranchFilter filter)
        {
            if (mConfig == null || mWkInfo == null)
                return;

            // List removal takes out the first filter equal to the one given, if there is one.
            mConfig.BranchFilters.Remove(filter);
            mConfig.Save(mWkInfo);
        }

        void IFilterConfig<BranchFilter>.RenameSavedFilter(BranchFilter filter, string newName)
        {
            if (!(mConfig != null && mConfig.BranchFilters != null && mWkInfo != null))
                return;

            // Matches by Equals and renames only the first match. The configuration is saved even
            // when nothing matches.
            foreach (BranchFilter savedFilter in mConfig.BranchFilters)
            {
                if (!savedFilter.Equals(filter))
                    continue;

                savedFilter.FilterName = newName;
                break;
            }

            mConfig.Save(mWkInfo);
        }

        List<BranchFilter> IFilterConfig<BranchFilter>.GetSavedFilters()
        {
            // Null until a configuration is set.
            return mConfig?.BranchFilters;
        }

        WorkspaceUIConfiguration mConfig;
        readonly WorkspaceInfo mWkInfo;
        readonly FilterableViewType mViewType;
    }
}
