/*
 * Builds a code-review status filter button that opens a StatusFilterPopup in a flyout and shows
 * the current selection as text on the button. The owner constructs it, then calls
 * SetConfiguration and then LoadFilters. The panel and the popup share one
 * IStatusFilterConfiguration, so a checkbox click in the popup updates the stored flags and then
 * calls FiltersChanged here to refresh the text. The button's clear action resets the flags to
 * CodeReviewStatus.Default, saves them for the workspace and asks the view to reapply its filter.
 * Dispose detaches the clear handler and disposes the popup.
 */
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;

using PlasticGui;

using Codice.CM.Common;

using AppUiFramework.Controls;
using AppUiFramework.Exceptions;

using FiltersPanel = PlasticAvalonia.WorkspaceWindow.Views.Filters.FiltersPanel;
using PlasticGui.WorkspaceWindow.Configuration;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.CodeReviewStatus
{
    using CodeReviewStatus = PlasticGui.WorkspaceWindow.Configuration.CodeReviewStatus;

    internal class StatusFilterButtonPanel : Panel, StatusFilterPopup.IFilterChangeListener
    {
        internal StatusFilterPopup FilterPopup { get { return mFilterPopup; } }
        internal FilterButton FilterButton { get { return mFilterButton; } }
        internal Flyout FilterFlyout { get { return mFilterFlyout; } }

        internal StatusFilterButtonPanel(
            string title,
            WorkspaceInfo wkInfo,
            FiltersPanel.IFilterableView filterableView)
        {
            // Both fields are set before BuildComponents because it passes them on to the
            // StatusFilterPopup constructor.
            mWkInfo = wkInfo;
            mFilterableView = filterableView;

            BuildComponents(title, out mFilterButton, out mFilterPopup, out mFilterFlyout);
        }

        internal void SetConfiguration(IStatusFilterConfiguration config)
        {
            mConfig = config;
        }

        /// <summary>
        /// Nothing changes until SetConfiguration has supplied a config; with a null config neither
        /// the button text nor the checkboxes are touched.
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
                mFilterButton, FilterButton_OnClearFilterClick);

            mFilterPopup.Dispose();
        }

        void StatusFilterPopup.IFilterChangeListener.FiltersChanged()
        {
            UpdateFilterButtonText();
        }

        /// <summary>
        /// Example: if the value holds UnderReview and Rework but not every Default flag, the text
        /// becomes the two localized names joined as "A + B". Names always appear in the fixed
        /// order UnderReview, Reviewed, Rework, whatever order they were checked in.
        /// </summary>
        void UpdateFilterButtonText()
        {
            if (mConfig == null)
                return;

            // A value that covers all Default flags counts as no filter, so the button shows empty
            // text.
            if (mConfig.Value.HasAllFlags(CodeReviewStatus.Default))
            {
                mFilterButton.FilterText = string.Empty;
                return;
            }

            List<string> statusNames = new();

            if (mConfig.Value.HasFlag(CodeReviewStatus.UnderReview))
                statusNames.Add(PlasticLocalization.GetString(PlasticLocalization.Name.StatusFilterUnderReview));

            if (mConfig.Value.HasFlag(CodeReviewStatus.Reviewed))
                statusNames.Add(PlasticLocalization.GetString(PlasticLocalization.Name.StatusFilterReviewed));

            if (mConfig.Value.HasFlag(CodeReviewStatus.Rework))
                statusNames.Add(PlasticLocalization.GetString(PlasticLocalization.Name.StatusFilterRework));

            mFilterButton.FilterText = string.Join(" + ", statusNames);
        }

        /// <summary>
        /// The stored value is reset and saved first. ResetFilterSelection then only rechecks the
        /// three boxes without touching the config. The view reapplies its filter last.
        /// </summary>
        void FilterButton_OnClearFilterClick(object sender, RoutedEventArgs e)
        {
            if (mConfig == null)
                return;

            mConfig.Value = CodeReviewStatus.Default;
            mConfig.Save(mWkInfo);

            mFilterPopup.ResetFilterSelection();
            mFilterableView.ApplyFilter(false);
        }

        void BuildComponents(
            string title,
            out FilterButton filterButton,
            out StatusFilterPopup filterPopup,
            out Flyout filterFlyout)
        {
            filterButton = new FilterButton()
            {
                Title = title,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                MaxWidth = 300
            };

            // The handler is registered through the same catcher that Dispose later uses to remove
            // it.
            mEventExceptionsCatcher.SetClearFilterClickEvent(filterButton, FilterButton_OnClearFilterClick);

            filterPopup = new StatusFilterPopup(mWkInfo, mFilterableView, this);

            filterFlyout = new Flyout();
            filterFlyout.Content = filterPopup;
            filterFlyout.Placement = PlacementMode.BottomEdgeAlignedLeft;

            filterButton.Flyout = filterFlyout;

            Children.Add(filterButton);
        }

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        IStatusFilterConfiguration mConfig;

        readonly StatusFilterPopup mFilterPopup;
        readonly FilterButton mFilterButton;
        readonly Flyout mFilterFlyout;

        readonly WorkspaceInfo mWkInfo;
        readonly FiltersPanel.IFilterableView mFilterableView;
    }
}
