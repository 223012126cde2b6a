/*
 * Shows a list filter as a button that opens a dropdown popup, and keeps the button, the popup and
 * the filter config in step. The constructor stores the view and config, then builds the button, a
 * popup passed this panel as both its close-button and name-change callbacks, and a flyout that
 * hosts the popup and is attached to the button. The popup calls back to hide the flyout and to
 * update the button text when the filter name changes. Clearing the button resets the config and
 * popup list and re-applies the view filter. Dispose detaches both event hooks and disposes the
 * popup.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.BaseCommands.LayoutFilters;

using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using PlasticGui.WorkspaceWindow.Filters;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.List
{
    internal partial class ListFilterButtonPanel<TModel, TFilter> :
        Avalonia.Controls.Panel,
        ListFilterPopup<TModel, TFilter>.IFilterButton,
        ListFilterPopup<TModel, TFilter>.IFilterNameChangeListener
        where TModel : IListFilterModel<TModel>
        where TFilter : IListFilter<TModel>
    {
        internal ListFilterPopup<TModel, TFilter> FilterPopup { get { return mFilterPopup; } }
        internal FilterButton FilterButton { get { return mFilterButton; } }
        internal Avalonia.Controls.Flyout FilterFlyout { get { return mFilterFlyout; } }

        private readonly ListFilterPopup<TModel, TFilter> mFilterPopup;
        private readonly FilterButton mFilterButton;
        private readonly Avalonia.Controls.Flyout mFilterFlyout;

        /// <summary>
        /// View whose ApplyFilter re-runs filtering; it is also passed to the popup, so it must be
        /// set before BuildComponents runs.
        /// </summary>
        private readonly FiltersPanel.IFilterableView mFilterableView;
        private readonly IFilterConfig<TFilter> mConfig;
        private readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        internal ListFilterButtonPanel(
            string buttonTitle,
            string currentModelButtonText,
            string currentModelButtonTooltip,
            string emptyModelButtonText,
            string emptyModelButtonTooltip,
            RepositorySpec repSpec,
            FiltersPanel.IFilterableView filterableView,
            ListFilterPopup<TModel, TFilter>.IListFilterOperations listFilterOperations,
            IFilterConfig<TFilter> config,
            bool applyOnSelectionChanged)
        {
            // These assignments must come before BuildComponents, which passes mFilterableView
            // into the popup; moving them after would hand the popup a null view.
            mFilterableView = filterableView;
            mConfig = config;

            BuildComponents(
                buttonTitle,
                currentModelButtonText,
                currentModelButtonTooltip,
                emptyModelButtonText,
                emptyModelButtonTooltip,
                repSpec,
                listFilterOperations,
                config,
                applyOnSelectionChanged,
                out mFilterButton,
                out mFilterPopup,
                out mFilterFlyout);
        }

        internal void SetWorkspaceUIConfiguration(PlasticGui.WorkspaceWindow.Configuration.WorkspaceUIConfiguration config)
        {
            mConfig.SetWorkspaceUIConfiguration(config);
        }

        /// <summary>
        /// Forwards the list and selected model to the popup, which holds the data the button panel
        /// itself does not keep.
        /// </summary>
        internal void SetData(List<TModel> models, TModel currentModel)
        {
            mFilterPopup.SetData(models, currentModel);
        }

        /// <summary>
        /// Unhooks the same handlers BuildComponents registered, through the same catcher, before
        /// disposing the popup.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClearFilterClickEvent(mFilterButton,
                FilterButton_OnClearFilterClick);
            mEventExceptionsCatcher.UnsetFlyoutOpenedEvent(mFilterFlyout,
                FilterFlyout_OnOpened);

            mFilterPopup.Dispose();
        }

        void ListFilterPopup<TModel, TFilter>.IFilterButton.ClosePopup()
        {
            mFilterFlyout.Hide();
        }

        void ListFilterPopup<TModel, TFilter>.IFilterNameChangeListener.OnFilterNameChanged(
            string newName)
        {
            mFilterButton.FilterText = newName;
        }

        /// <summary>
        /// Clearing writes the default filter into the config first, then empties the popup's list
        /// state, and only then re-applies the view filter with false, so the view reads the
        /// cleared config.
        /// </summary>
        private void FilterButton_OnClearFilterClick(
            object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            mConfig.SetCurrentFilter(default);
            mFilterPopup.ResetFilterList();
            
            mFilterableView.ApplyFilter(false);
        }

        /// <summary>
        /// Moves keyboard focus into the popup's text box each time the flyout opens, so typing can
        /// start at once.
        /// </summary>
        private void FilterFlyout_OnOpened(object sender, System.EventArgs e)
        {
            mFilterPopup.FocusFilterTextBox();
        }

        /// <summary>
        /// Fills the three readonly fields through out parameters, which is why it runs only from
        /// the constructor.
        /// </summary>
        private void BuildComponents(
            string buttonTitle,
            string currentModelButtonText,
            string currentModelButtonTooltip,
            string emptyModelButtonText,
            string emptyModelButtonTooltip,
            RepositorySpec repSpec,
            ListFilterPopup<TModel, TFilter>.IListFilterOperations listFilterOperations,
            IFilterConfig<TFilter> config,
            bool applyOnSelectionChanged,
            out AppUiFramework.Controls.FilterButton filterButton,
            out ListFilterPopup<TModel, TFilter> filterPopup,
            out Avalonia.Controls.Flyout filterFlyout)
        {
            var fbutton = new FilterButton
            {
                Title = buttonTitle,
            };
            
            fbutton.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
            // Caps the button at 275 pixels so a long filter name cannot widen the panel without
            // limit.
            fbutton.MaxWidth = 275.0;

            filterButton = fbutton;
            mEventExceptionsCatcher.SetClearFilterClickEvent(filterButton,
                FilterButton_OnClearFilterClick);
            
            // The panel passes itself twice, once as the IFilterButton the popup uses to close the
            // flyout and once as the listener that renames the button.
            filterPopup = new ListFilterPopup<TModel, TFilter>(
                repSpec,
                currentModelButtonText,
                currentModelButtonTooltip,
                emptyModelButtonText,
                emptyModelButtonTooltip,
                mFilterableView,
                this,
                this,
                listFilterOperations,
                config,
                applyOnSelectionChanged);

            filterFlyout = new Avalonia.Controls.Flyout();
            filterFlyout.Content = filterPopup;
            // Opens the popup under the button, lined up with its left edge.
            filterFlyout.Placement = Avalonia.Controls.PlacementMode.BottomEdgeAlignedLeft;

            filterButton.Flyout = filterFlyout;
            mEventExceptionsCatcher.SetFlyoutOpenedEvent(filterFlyout,
                FilterFlyout_OnOpened);

            Children.Add(filterButton);
        }
    }
}
