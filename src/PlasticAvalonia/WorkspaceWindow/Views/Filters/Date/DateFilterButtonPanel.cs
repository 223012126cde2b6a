/*
 * Hosts a filter button whose flyout shows a date filter popup, and keeps the button's label and
 * tooltip matched to the current date filter held in the config. The popup calls back into this
 * panel through two interfaces: one hides the flyout and refreshes the button text, the other
 * replaces the label with a new name. Clearing from the button sets the config to null and asks
 * the view to reapply the filter, restoring the previous filter if the view refuses. Dispose
 * detaches the clear handler and disposes the popup.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using AppUiFramework.Exceptions;
using AppUiFramework.Controls;

using Codice.CM.Common;

using Codice.Client.BaseCommands.LayoutFilters;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Filters;
using PlasticGui.WorkspaceWindow.Configuration;
using static PlasticAvalonia.WorkspaceWindow.Views.Filters.FiltersPanel;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.Date
{
    internal class DateFilterButtonPanel : Panel,
        DateFilterPopup.IPopupCloser,
        DateFilterPopup.IFilterNameChangeListener
    {
        internal FilterButton FilterButton { get { return mFilterButton; } }
        internal DateFilterPopup FilterPopup { get { return mFilterPopup; } }
        internal Flyout FilterFlyout { get { return mFilterFlyout; } }

        internal DateFilterButtonPanel(
            RepositorySpec repSpec,
            IFilterableView filterableView,
            IFilterConfig<DateFilter> config,
            string buttonName,
            bool allowClearFilter)
        {
            mFilterableView = filterableView;
            mConfig = config;

            // The fields are assigned first because the clear handler wired in BuildComponents
            // reads both mConfig and mFilterableView.
            BuildComponents(repSpec, filterableView, config, buttonName, allowClearFilter);
        }

        internal void UpdateRepositorySpec(RepositorySpec repSpec)
        {
            mFilterPopup.UpdateRepositorySpec(repSpec);
        }

        internal void SetWorkspaceUIConfiguration(WorkspaceUIConfiguration config)
        {
            mConfig.SetWorkspaceUIConfiguration(config);
        }

        internal void LoadFilters()
        {
            mFilterPopup.LoadFilters();
            // The label prefers the filter's name or a localized period word, while the tooltip
            // always shows the concrete dates.
            mFilterButton.FilterText = GetFilterText(mConfig.GetCurrentFilter());
            mFilterButton.FilterTooltipText = GetEffectiveFilterText(mConfig.GetCurrentFilter());
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClearFilterClickEvent(
                mFilterButton, FilterButton_OnClearFilterClick);

            mFilterPopup.Dispose();
        }

        void DateFilterPopup.IPopupCloser.Close()
        {
            // The text is re-read from the config on each close, so the button shows whatever
            // filter is current once the popup has finished.
            mFilterFlyout.Hide();

            mFilterButton.FilterText = GetFilterText(mConfig.GetCurrentFilter());
            mFilterButton.FilterTooltipText = GetEffectiveFilterText(mConfig.GetCurrentFilter());
        }

        void DateFilterPopup.IFilterNameChangeListener.OnFilterNameChanged(string newName)
        {
            // Only the label changes here; the tooltip keeps its old value until the next Close or
            // LoadFilters.
            mFilterButton.FilterText = newName;
        }

        void FilterButton_OnClearFilterClick(object sender, RoutedEventArgs e)
        {
            DateFilter previousDateFilter = mConfig.GetCurrentFilter();

            // The config is cleared before the view is asked to apply, and the view receives both
            // the old filter and null.
            mConfig.SetCurrentFilter(null);

            bool dateFilterApplied = mFilterableView.ApplyDateFilter(previousDateFilter, null);

            // When the view does not apply the change, the old filter is put back so the config
            // matches what the view shows; the button text is not touched on either path.
            if (!dateFilterApplied)
                mConfig.SetCurrentFilter(previousDateFilter);
        }

        /// <summary>
        /// Example: a filter with an empty FilterName and SinceTimeType.LastWeek returns the
        /// localized LastWeek string, a Range filter falls back to its date text, and any other
        /// enum value throws.
        /// </summary>
        string GetFilterText(DateFilter dateFilter)
        {
            if (dateFilter == null)
                return string.Empty;

            if (!string.IsNullOrEmpty(dateFilter.FilterName))
                return dateFilter.FilterName;

            switch (dateFilter.SinceTimeType)
            {
                case SinceTimeType.LastDay:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.LastDay);
                case SinceTimeType.LastWeek:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.LastWeek);
                case SinceTimeType.LastMonth:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.LastMonth);
                case SinceTimeType.LastHalfYear:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.LastHalfYear);
                case SinceTimeType.LastYear:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.LastYear);
                case SinceTimeType.Range:
                    return GetEffectiveFilterText(dateFilter);
                default:
                    throw new ArgumentOutOfRangeException(
                        "SinceTimeType", dateFilter.SinceTimeType, null);
            }
        }

        static string GetEffectiveFilterText(DateFilter dateFilter)
        {
            if (dateFilter == null)
                return string.Empty;

            // The start date is always shown and the end date is appended after " - " only when
            // EndDateEnabled is set; both use the current culture's short date format.
            return dateFilter.StartDate.ToShortDateString() +
                (dateFilter.EndDateEnabled
                ? " - " + dateFilter.EndDate.ToShortDateString()
                : "");
        }

        void BuildComponents(
            RepositorySpec repSpec,
            IFilterableView filterableView,
            IFilterConfig<DateFilter> config,
            string buttonName,
            bool allowClearFilter)
        {
            // MaxWidth holds the button to 275 units however long the filter text grows.
            mFilterButton = new FilterButton()
            {
                Title = buttonName,
                VerticalAlignment = VerticalAlignment.Center,
                AllowClearFilter = allowClearFilter,
                MaxWidth = 275
            };

            // Dispose must unset this with the same method and catcher instance to detach it.
            mEventExceptionsCatcher.SetClearFilterClickEvent(
                mFilterButton, FilterButton_OnClearFilterClick);

            // The panel is passed twice, once as the popup closer and once as the name-change
            // listener.
            mFilterPopup = new DateFilterPopup(
                repSpec,
                filterableView,
                this,
                this,
                config);

            mFilterFlyout = new Flyout();
            mFilterFlyout.Content = mFilterPopup;
            // The flyout opens below the button, aligned to its left edge.
            mFilterFlyout.Placement = PlacementMode.BottomEdgeAlignedLeft;

            mFilterButton.Flyout = mFilterFlyout;

            Children.Add(mFilterButton);
        }

        DateFilterPopup mFilterPopup;
        FilterButton mFilterButton;
        Flyout mFilterFlyout;

        /// <summary>
        /// One catcher instance is shared so that the handler set here can be unset later in
        /// Dispose.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly IFilterConfig<DateFilter> mConfig;
        readonly IFilterableView mFilterableView;
    }
}
