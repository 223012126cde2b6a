/*
 * Shows a merge request status filter button whose text summarizes the selected statuses and whose
 * flyout holds a MergeRequestStatusFilterPopup. SetConfiguration must supply the configuration
 * before LoadFilters, text updates or clearing have any effect; until then each of them returns
 * early. LoadFilters refreshes the text and passes the configuration to the popup, and the popup
 * reports later changes back through IFilterChangeListener. Clearing resets the configuration to
 * all statuses, saves it for the workspace, resets the popup and asks the view to filter again.
 * Dispose removes the clear handler and disposes the popup.
 */
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Configuration;

using Codice.CM.Common;

using IFilterableView = PlasticAvalonia.WorkspaceWindow.Views.Filters.FiltersPanel.IFilterableView;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.Status
{
    internal class MergeRequestStatusFilterButtonPanel : Panel,
        MergeRequestStatusFilterPopup.IFilterChangeListener
    {
        internal MergeRequestStatusFilterPopup FilterPopup { get { return mFilterPopup; } }
        internal FilterButton FilterButton { get { return mFilterButton; } }
        internal Flyout FilterFlyout { get { return mFilterFlyout; } }

        /// <summary>
        /// The workspace and view are stored before BuildComponents because the popup is created
        /// with them.
        /// </summary>
        internal MergeRequestStatusFilterButtonPanel(
            string title,
            WorkspaceInfo wkInfo,
            IFilterableView filterableView)
        {
            mWkInfo = wkInfo;
            mFilterableView = filterableView;

            BuildComponents(
                title,
                out mFilterButton,
                out mFilterPopup,
                out mFilterFlyout);
        }

        internal void SetConfiguration(IMergeRequestStatusFilterConfiguration config)
        {
            mConfig = config;
        }

        /// <summary>
        /// Does nothing useful until SetConfiguration has been called.
        /// </summary>
        internal void LoadFilters()
        {
            UpdateFilterButtonText();

            if (mConfig != null)
                mFilterPopup.SetConfig(mConfig);
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClearFilterClickEvent(
                mFilterButton,
                FilterButton_OnClearFilterClick);

            mFilterPopup.Dispose();
        }

        /// <summary>
        /// The popup calls this after the selection changes; only the button text is refreshed
        /// here.
        /// </summary>
        void MergeRequestStatusFilterPopup.IFilterChangeListener.FiltersChanged()
        {
            UpdateFilterButtonText();
        }

        void UpdateFilterButtonText()
        {
            if (mConfig == null)
                return;

            if (mConfig.Value.HasAllFlags(MergeRequestStatusFilter.FilterAll))
            {
                mFilterButton.FilterText = string.Empty;
                return;
            }

            List<string> filters = new List<string>();

            if (((MergeRequestStatusFilter)mConfig.Value).HasFlag(
                MergeRequestStatusFilter.FilterTODO))
                filters.Add(PlasticLocalization.GetString(
                    PlasticLocalization.Name.CodeReviewStatus_TODO));

            if (((MergeRequestStatusFilter)mConfig.Value).HasFlag(
                MergeRequestStatusFilter.FilterMERGED))
                filters.Add(PlasticLocalization.GetString(
                    PlasticLocalization.Name.CodeReviewStatus_Merged));

            if (((MergeRequestStatusFilter)mConfig.Value).HasFlag(
                MergeRequestStatusFilter.FilterCLOSED))
                filters.Add(PlasticLocalization.GetString(
                    PlasticLocalization.Name.CodeReviewStatus_Closed));

            if (((MergeRequestStatusFilter)mConfig.Value).HasFlag(
                MergeRequestStatusFilter.FilterDISCARDED))
                filters.Add(PlasticLocalization.GetString(
                    PlasticLocalization.Name.CodeReviewStatus_Discarded));

            if (((MergeRequestStatusFilter)mConfig.Value).HasFlag(
                MergeRequestStatusFilter.FilterDRAFT))
                filters.Add(PlasticLocalization.GetString(
                    PlasticLocalization.Name.CodeReviewStatus_Draft));

            mFilterButton.FilterText = string.Join(" + ", filters);
        }

        /// <summary>
        /// With a configuration present, this resets to all statuses and saves before resetting the
        /// popup. The view reapplies filtering with the saved value.
        /// </summary>
        void FilterButton_OnClearFilterClick(object sender, RoutedEventArgs e)
        {
            if (mConfig == null)
            {
                return;
            }

            mConfig.Value = MergeRequestStatusFilter.FilterAll;
            mConfig.Save(mWkInfo);

            mFilterPopup.ResetFilterSelection();

            mFilterableView.ApplyFilter(false);
        }

        /// <summary>
        /// The controls are returned through out parameters so the constructor can assign them to
        /// its fields. A maximum width of 300 keeps a long status summary from widening the button
        /// without bound.
        /// </summary>
        void BuildComponents(
            string title,
            out FilterButton filterButton,
            out MergeRequestStatusFilterPopup filterPopup,
            out Flyout filterFlyout)
        {
            filterButton = new FilterButton
            {
                Title = title,
                VerticalAlignment = VerticalAlignment.Center,
            };
            filterButton.MaxWidth = 300;
            mEventExceptionsCatcher.SetClearFilterClickEvent(
                filterButton,
                FilterButton_OnClearFilterClick);

            filterPopup = new MergeRequestStatusFilterPopup(
                mWkInfo,
                mFilterableView,
                this);

            filterFlyout = new Flyout();
            filterFlyout.Content = filterPopup;
            filterFlyout.Placement = Avalonia.Controls.PlacementMode.BottomEdgeAlignedLeft;
            filterButton.Flyout = filterFlyout;

            Children.Add(filterButton);
        }

        WorkspaceInfo mWkInfo;

        MergeRequestStatusFilterPopup mFilterPopup;

        FilterButton mFilterButton;
        Flyout mFilterFlyout;

        FiltersPanel.IFilterableView mFilterableView;

        /// <summary>
        /// Stays null until SetConfiguration is called, so every method that uses it checks for
        /// null first.
        /// </summary>
        IMergeRequestStatusFilterConfiguration mConfig;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
