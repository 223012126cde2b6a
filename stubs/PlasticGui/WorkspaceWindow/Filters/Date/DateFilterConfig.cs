// Stand-in for PlasticGui's date filter configuration: a view's current date filter and the saved date filters,
// kept in the workspace UI configuration.
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.BaseCommands.LayoutFilters;
using PlasticGui.WorkspaceWindow.Configuration;

namespace PlasticGui.WorkspaceWindow.Filters.Date
{
    public class DateFilterConfig : IFilterConfig<DateFilter>
    {
        public DateFilterConfig(WorkspaceInfo wkInfo, FilterableViewType viewType)
        {
            mWkInfo = wkInfo;
            mViewType = viewType;
        }

        void IFilterConfig<DateFilter>.SetWorkspaceUIConfiguration(WorkspaceUIConfiguration config)
        {
            mConfig = config;
        }

        DateFilter IFilterConfig<DateFilter>.GetCurrentFilter()
        {
            return GetViewFilters()?.DateFilter;
        }

        void IFilterConfig<DateFilter>.SetCurrentFilter(DateFilter filter)
        {
            ViewFilters viewFilters = GetViewFilters();

            if (viewFilters == null)
                return;

            viewFilters.DateFilter = filter;
            mConfig.Save(mWkInfo);
        }

        void IFilterConfig<DateFilter>.RenameCurrentFilter(string newName)
        {
            DateFilter current = GetViewFilters()?.DateFilter;

            if (current == null)
                return;

            current.FilterName = newName;
            mConfig.Save(mWkInfo);
        }

        void IFilterConfig<DateFilter>.SaveFilter(DateFilter filter)
        {
            mConfig.DateFilters.Add(filter);
            mConfig.Save(mWkInfo);
        }

        void IFilterConfig<DateFilter>.RemoveSavedFilter(DateFilter filter)
        {
            mConfig.DateFilters.Remove(filter);
            mConfig.Save(mWkInfo);
        }

        void IFilterConfig<DateFilter>.RenameSavedFilter(DateFilter filter, string newName)
        {
            filter.FilterName = newName;
            mConfig.Save(mWkInfo);
        }

        List<DateFilter> IFilterConfig<DateFilter>.GetSavedFilters()
        {
            return mConfig?.DateFilters;
        }

        ViewFilters GetViewFilters()
        {
            if (mConfig == null)
                return null;

            switch (mViewType)
            {
                case FilterableViewType.DisplayOptions:
                    return mConfig.DisplayOptions;
                case FilterableViewType.BranchesView:
                    return mConfig.BranchesViewFilters;
                case FilterableViewType.ChangesetsView:
                    return mConfig.ChangesetsViewFilters;
                case FilterableViewType.LabelsView:
                    return mConfig.LabelsViewFilters;
                case FilterableViewType.ShelvesView:
                    return mConfig.ShelvesViewFilters;
                case FilterableViewType.Attributes:
                    return mConfig.AttributesViewFilters;
                case FilterableViewType.ReviewsForMe:
                case FilterableViewType.ReviewsForOthers:
                    return mConfig.CodeReviewsViewFilters;
                default:
                    return mConfig.OtherViewFilters;
            }
        }

        WorkspaceUIConfiguration mConfig;

        readonly WorkspaceInfo mWkInfo;
        readonly FilterableViewType mViewType;
    }
}
