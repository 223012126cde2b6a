/*
 * Shows a filter button whose flyout holds a StatusFilterPopup for choosing which code review
 * statuses to show. The button's caption is built from the configuration's status flags. It is
 * refreshed in LoadFilters and whenever the popup reports a change. The clear action resets the
 * configuration to all statuses, saves it, resets the popup and reapplies the view's filter.
 * SetConfiguration must come before LoadFilters; without a configuration, the caption update and
 * the clear action do nothing.
 */
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.CM.Common;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Configuration;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.Status
{
    internal class StatusFilterButtonPanel : Panel, StatusFilterPopup.IFilterChangeListener
    {
        internal StatusFilterPopup FilterPopup { get { return mFilterPopup; } }
        internal AppUiFramework.Controls.FilterButton FilterButton { get { return mFilterButton; } }
        internal Flyout FilterFlyout { get { return mFilterFlyout; } }

        /// <summary>
        /// The workspace and view are stored before BuildComponents because the popup is
        /// constructed with them.
        /// </summary>
        internal
        StatusFilterButtonPanel(
            string title,
            WorkspaceInfo wkInfo,
            FiltersPanel.IFilterableView filterableView)
        {
            mWkInfo = wkInfo;
            mFilterableView = filterableView;
            BuildComponents(title, out mFilterButton, out mFilterPopup, out mFilterFlyout);
        }

        internal void SetConfiguration(IStatusFilterConfiguration config)
        {
            mConfig = config;
        }

        /// <summary>
        /// The caption is refreshed first. The popup receives the configuration only if one has
        /// been set.
        /// </summary>
        internal void LoadFilters()
        {
            UpdateFilterButtonText();

            if (mConfig != null)
                mFilterPopup.SetConfig(mConfig);
        }

        internal void Dispose()
        {
            EventExceptionsCatcher.UnsetClearFilterClickEvent(
                mFilterButton, FilterButton_OnClearFilterClick, mEventsTranslator);

            mFilterPopup.Dispose();
        }

        void StatusFilterPopup.IFilterChangeListener.FiltersChanged()
        {
            UpdateFilterButtonText();
        }

        /// <summary>
        /// When every status flag is set, the caption is empty. Otherwise the selected names are
        /// joined with " + ", so Unreviewed and Reviewed give the two localized names with a plus
        /// between them. A value with none of the three flags also gives an empty caption.
        /// </summary>
        void UpdateFilterButtonText()
        {
            if (mConfig == null)
                return;

            if (mConfig.Value.HasAllFlags(CodeReviewStatus.All))
            {
                mFilterButton.FilterText = string.Empty;
                return;
            }

            List<string> criteria = new List<string>();

            if (mConfig.Value.HasFlag(CodeReviewStatus.Unreviewed))
                criteria.Add(PlasticLocalization.GetString(PlasticLocalization.Name.Unreviewed));

            if (mConfig.Value.HasFlag(CodeReviewStatus.UnderReview))
                criteria.Add(PlasticLocalization.GetString(PlasticLocalization.Name.UnderReview));

            if (mConfig.Value.HasFlag(CodeReviewStatus.Reviewed))
                criteria.Add(PlasticLocalization.GetString(PlasticLocalization.Name.Reviewed));

            mFilterButton.FilterText = string.Join(" + ", criteria);
        }

        /// <summary>
        /// Sets all statuses and saves them for this workspace, then resets the popup's selection
        /// and reapplies the view's filter.
        /// </summary>
        void FilterButton_OnClearFilterClick(object sender, RoutedEventArgs e)
        {
            if (mConfig == null)
                return;

            mConfig.Value = CodeReviewStatus.All;
            mConfig.Save(mWkInfo);

            mFilterPopup.ResetFilterSelection();
            mFilterableView.ApplyFilter();
        }

        /// <summary>
        /// The readonly fields can only be assigned during construction, so the constructor passes
        /// them here as out arguments.
        /// </summary>
        void BuildComponents(
            string title,
            out AppUiFramework.Controls.FilterButton filterButton,
            out StatusFilterPopup filterPopup,
            out Flyout filterFlyout)
        {
            filterButton = new AppUiFramework.Controls.FilterButton { Title = title };
            filterButton.VerticalAlignment = VerticalAlignment.Center;
            // Caps how far a long caption can widen the button.
            filterButton.MaxWidth = 300;

            EventExceptionsCatcher.SetClearFilterClickEvent(
                filterButton, FilterButton_OnClearFilterClick, mEventsTranslator);

            filterPopup = new StatusFilterPopup(mWkInfo, mFilterableView, this);

            filterFlyout = new Flyout();
            filterFlyout.Content = filterPopup;
            filterFlyout.Placement = PlacementMode.BottomEdgeAlignedLeft;

            filterButton.Flyout = filterFlyout;

            Children.Add(filterButton);
        }

        /// <summary>
        /// Null until SetConfiguration is called.
        /// </summary>
        IStatusFilterConfiguration mConfig;

        readonly StatusFilterPopup mFilterPopup;
        readonly AppUiFramework.Controls.FilterButton mFilterButton;
        readonly Flyout mFilterFlyout;
        readonly WorkspaceInfo mWkInfo;
        readonly FiltersPanel.IFilterableView mFilterableView;

        readonly ProtectedEventsTranslator mEventsTranslator =
            new ProtectedEventsTranslator();
    }
}
