/*
 * Shows a filter button whose flyout holds an OtherFilterPopup, and keeps the button's caption in
 * step with four on/off display options stored in a WorkspaceUIConfiguration. The panel passes
 * itself to the popup as its change listener, so changes made in the popup come back through
 * FiltersChanged and rebuild the caption. The button's clear action turns all four options off,
 * saves the configuration, resets the popup and reapplies the filter on the view.
 * SetWorkspaceUIConfiguration must run before LoadOtherFilters, the clear action or any popup
 * change, because each of these reads mConfig without a null check.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Codice.CM.Common;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using PlasticAvalonia.WorkspaceWindow.Views.Filters.List;
using PlasticGui;
using System.Collections.Generic;
using PlasticGui.WorkspaceWindow.Configuration;
using PlasticGui.WorkspaceWindow.Filters;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.Other
{
    internal class OtherFilterButtonPanel : Panel, OtherFilterPopup.IFilterChangeListener
    {
        internal OtherFilterPopup FilterPopup
        {
            get { return mFilterPopup; }
        }

        internal FilterButton FilterButton
        {
            get { return mFilterButton; }
        }

        internal Flyout FilterFlyout
        {
            get { return mFilterFlyout; }
        }

        internal OtherFilterButtonPanel(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            FiltersPanel.IFilterableView filterableView)
        {
            mWkInfo = wkInfo;
            mFilterableView = filterableView;

            // BuildComponents passes mWkInfo and mFilterableView to the popup it creates, so both
            // must be assigned before this call.
            BuildComponents(repSpec);
        }

        /// <summary>
        /// Only stores the configuration; the popup does not receive it until LoadOtherFilters
        /// runs.
        /// </summary>
        internal void SetWorkspaceUIConfiguration(WorkspaceUIConfiguration config)
        {
            mConfig = config;
        }

        internal void LoadOtherFilters()
        {
            // The caption is rebuilt from the stored options first, and then the popup gets the
            // same configuration to show its selection.
            UpdateFilterButtonText();
            mFilterPopup.SetConfig(mConfig);
        }

        internal void Dispose()
        {
            // The handler is detached through the same catcher object that attached it in
            // BuildComponents.
            mEventExceptionsCatcher.UnsetClearFilterClickEvent(mFilterButton, FilterButton_OnClearFilterClick);
            mFilterPopup.Dispose();
        }

        void OtherFilterPopup.IFilterChangeListener.FiltersChanged()
        {
            UpdateFilterButtonText();
        }

        void UpdateFilterButtonText()
        {
            // For example, with only relevant changesets and hidden branches switched on, the
            // caption is those two localized labels joined by " + ". With no option on, the
            // caption is an empty string.
            List<string> buttonLabels = new List<string>();

            if (mConfig.DisplayOptions.DisplayOnlyRelevantChangesets)
                buttonLabels.Add(PlasticLocalization.GetString(PlasticLocalization.Name.OtherFiltersRelevant));

            if (mConfig.DisplayOptions.DisplayOnlyPendingToMergeBranches)
                buttonLabels.Add(PlasticLocalization.GetString(PlasticLocalization.Name.OtherFiltersPendingToMerge));

            if (mConfig.DisplayOptions.ShowRelatedBranches)
                buttonLabels.Add(PlasticLocalization.GetString(PlasticLocalization.Name.OtherFiltersRelatedBranches));

            if (mConfig.DisplayOptions.ShowHiddenBranches)
                buttonLabels.Add(PlasticLocalization.GetString(PlasticLocalization.Name.OtherFiltersHiddenBranches));

            mFilterButton.FilterText = string.Join(" + ", buttonLabels);
        }

        void FilterButton_OnClearFilterClick(object sender, RoutedEventArgs e)
        {
            // All four options are cleared before Save, so the persisted configuration no longer
            // holds any of them.
            mConfig.DisplayOptions.DisplayOnlyRelevantChangesets = false;
            mConfig.DisplayOptions.DisplayOnlyPendingToMergeBranches = false;
            mConfig.DisplayOptions.ShowRelatedBranches = false;
            mConfig.DisplayOptions.ShowHiddenBranches = false;

            mConfig.Save(mWkInfo);

            // The popup's selection is reset to match the cleared options, and then the view's
            // filter is applied again.
            mFilterPopup.ResetFilterSelection();

            mFilterableView.ApplyFilter(true);
        }

        void BuildComponents(RepositorySpec repSpec)
        {
            mFilterButton = new FilterButton
            {
                Title = PlasticLocalization.GetString(PlasticLocalization.Name.Filters),
                VerticalAlignment = VerticalAlignment.Center,
                MaxWidth = 300
            };

            mEventExceptionsCatcher.SetClearFilterClickEvent(mFilterButton, FilterButton_OnClearFilterClick);

            // The popup is given this panel as its listener, which is how FiltersChanged gets
            // called.
            mFilterPopup = new OtherFilterPopup(
                mWkInfo,
                repSpec,
                mFilterableView,
                this);

            // Wrapping the popup in a flyout and attaching it to the button lets a button click
            // open the popup below the button, aligned to its left edge.
            mFilterFlyout = new Flyout { Content = mFilterPopup };
            mFilterFlyout.Placement = PlacementMode.BottomEdgeAlignedLeft;
            mFilterButton.Flyout = mFilterFlyout;

            // Only the button is a child of the panel; the popup is shown through the flyout.
            Children.Add(mFilterButton);
        }

        OtherFilterPopup mFilterPopup;
        FilterButton mFilterButton;
        Flyout mFilterFlyout;
        /// <summary>
        /// Stays null until SetWorkspaceUIConfiguration is called.
        /// </summary>
        WorkspaceUIConfiguration mConfig;

        readonly WorkspaceInfo mWkInfo;
        readonly FiltersPanel.IFilterableView mFilterableView;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new();
    }
}
