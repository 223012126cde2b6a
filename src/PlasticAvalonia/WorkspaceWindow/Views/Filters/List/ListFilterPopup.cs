/*
 * Builds a two-column filter popup. The left column holds built-in filter buttons and a
 * saved-filters panel. The right column holds a searchable checklist of models with save, reset
 * and optional OK buttons. Each action turns a set of models into a TFilter through
 * IListFilterOperations, stores it as the current filter in the config, asks the filterable view
 * to refilter, and updates the owning filter button's text. Callers fill the popup through
 * LoadFilters, SetData and UpdateCurrentModel, and must call Dispose to unhook the click handlers.
 * When applyOnSelectionChanged is true there is no OK button, and selection changes are applied
 * straight away.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using Codice.CM.Common;
using Codice.Client.BaseCommands.LayoutFilters;
using Codice.Client.Common.EventTracking;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Filters;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.List
{
    internal partial class ListFilterPopup<TModel, TFilter> : DockPanel,
        FilterList<TModel, TFilter>.IFilterPopup,
        SavedFiltersPanel<TFilter>.ISavedFiltersOperations
        where TModel : IListFilterModel<TModel>
        where TFilter : IListFilter<TModel>
    {
        /// <summary>
        /// Fixed popup size set in BuildComponents; the left column built in BuildFiltersPanel
        /// takes 175 of the 550 width.
        /// </summary>
        private const int DIALOG_WIDTH = 550;
        private const int DIALOG_HEIGHT = 403;
        /// <summary>
        /// Model that the "current" built-in button filters by; while it is null, that button only
        /// records its tracking event and does nothing else.
        /// </summary>
        private TModel mCurrentModel;

        /// <summary>
        /// These controls are created inside BuildComponents and handed back through out
        /// parameters, which is how readonly fields can be set from a helper method.
        /// </summary>
        private readonly FilterEntry mFilterEntry;
        private readonly FilterList<TModel, TFilter> mFilterList;
        private readonly Button mSaveCurrentFilterButton;
        private readonly Button mResetFilterButton;
        private readonly Button mApplyButton;
        private readonly Button mFilterCurrentObjectButton;
        /// <summary>
        /// Stays null when no empty-model button text is given, so Dispose checks it before
        /// unhooking.
        /// </summary>
        private readonly Button mFilterEmptyObjectButton;
        private readonly SavedFiltersPanel<TFilter> mSavedFiltersPanel;

        internal FilterList<TModel, TFilter> FilterList { get { return mFilterList; } }
        internal Button ApplyButton { get { return mApplyButton; } }
        internal Button FilterCurrentObjectButton { get { return mFilterCurrentObjectButton; } }

        /// <summary>
        /// All click handlers are attached through this catcher, so Dispose must unset each one
        /// through the same instance.
        /// </summary>
        private readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        private readonly RepositorySpec mRepSpec;
        private readonly string mCurrentModelButtonText;
        private readonly string mEmptyModelButtonText;
        private readonly FiltersPanel.IFilterableView mFilterableView;
        private readonly IFilterButton mFilterButton;
        private readonly IFilterNameChangeListener mFilterNameChangeListener;
        private readonly IListFilterOperations mListFilterOperations;
        /// <summary>
        /// Holds the current filter and the saved filters; ApplyFilter writes the new filter here
        /// before asking the view to refilter.
        /// </summary>
        private readonly IFilterConfig<TFilter> mConfig;

        internal ListFilterPopup(
            RepositorySpec repSpec,
            string currentModelButtonText,
            string currentModelButtonTooltip,
            string emptyModelButtonText,
            string emptyModelButtonTooltip,
            FiltersPanel.IFilterableView filterableView,
            IFilterButton filterButton,
            IFilterNameChangeListener filterNameChangeListener,
            IListFilterOperations listFilterOperations,
            IFilterConfig<TFilter> config,
            bool applyOnSelectionChanged)
        {
            mRepSpec = repSpec;
            mCurrentModelButtonText = currentModelButtonText;
            mEmptyModelButtonText = emptyModelButtonText;
            mFilterableView = filterableView;
            mFilterButton = filterButton;
            mFilterNameChangeListener = filterNameChangeListener;
            mListFilterOperations = listFilterOperations;
            mConfig = config;

            // Runs after every field above is assigned, because the click handlers it attaches
            // read those fields when they fire.
            BuildComponents(
                currentModelButtonText,
                currentModelButtonTooltip,
                emptyModelButtonText,
                emptyModelButtonTooltip,
                applyOnSelectionChanged,
                out mFilterCurrentObjectButton,
                out mFilterEmptyObjectButton,
                out mSavedFiltersPanel,
                out mFilterList,
                out mFilterEntry,
                out mSaveCurrentFilterButton,
                out mResetFilterButton,
                out mApplyButton);
        }

        /// <summary>
        /// Fills the saved-filters panel first, then checks the models of the stored current filter
        /// in the list.
        /// </summary>
        internal void LoadFilters()
        {
            mSavedFiltersPanel.LoadConfiguration(mConfig.GetSavedFilters());
            mFilterList.SetFilter(mConfig.GetCurrentFilter());
        }

        internal void ResetFilterList()
        {
            mFilterList.Reset();
        }

        /// <summary>
        /// Stores the current model before handing the list its data, so the "current" button uses
        /// the model that matches the list.
        /// </summary>
        internal void SetData(List<TModel> models, TModel current)
        {
            mCurrentModel = current;
            mFilterList.SetData(models);
        }

        internal void UpdateCurrentModel(TModel current)
        {
            mCurrentModel = current;

            mFilterList.UpdateCurrent(current);
        }

        internal void FocusFilterTextBox()
        {
            mFilterEntry.SetFocus();
        }

        /// <summary>
        /// The apply and empty-model buttons exist only in some configurations, so those two
        /// unhooks are guarded by null checks.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mFilterCurrentObjectButton, FilterCurrentModel_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mSaveCurrentFilterButton, SaveCurrentFilterButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mResetFilterButton, ResetFilterButton_Click);
            mSavedFiltersPanel.Dispose();
            mFilterEntry.Dispose();
            if (mFilterEmptyObjectButton != null)
                mEventExceptionsCatcher.UnsetClickEvent(mFilterEmptyObjectButton, FilterEmptyModel_Click);
            if (mApplyButton != null)
                mEventExceptionsCatcher.UnsetClickEvent(mApplyButton, ApplyButton_Click);
        }

        /// <summary>
        /// Save needs a partial selection and OK needs any selection: with 5 items and 3 checked
        /// both are enabled, with all 5 checked only OK is enabled, and with none checked neither
        /// is.
        /// </summary>
        void FilterList<TModel, TFilter>.IFilterPopup.UpdateButtonsEnabled(TFilter filter)
        {
            int selectedCount = mFilterList.GetSelected().Count();
            bool canFilter = selectedCount < mFilterList.GetCount();

            // Save filter button is only available if user deselects one checkbox at least
            // including "Unlimited"
            mSaveCurrentFilterButton.IsEnabled = canFilter && selectedCount > 0;

            // Apply button is only available if user selects one checkbox at least
            // including "Unlimited"
            if (mApplyButton != null)
                mApplyButton.IsEnabled = selectedCount > 0;
        }

        /// <summary>
        /// Acts only in apply-on-selection mode, where no OK button exists; in OK-button mode the
        /// filter waits for ApplyButton_Click.
        /// </summary>
        void FilterList<TModel, TFilter>.IFilterPopup.ApplyFilterFromSelectedModels()
        {
            if (mApplyButton != null)
                return;

            // Nothing selected, skip filter
            if (mFilterList.GetSelected().Count() == 0)
                return;

            // If every item is checked this yields the default TFilter, and that default value is
            // what gets applied.
            TFilter filter = GetFilterFromSelectedModels(mFilterList.GetSelected(), mFilterList.GetCount());
            ApplyFilter(filter);
        }

        /// <summary>
        /// Checks the saved filter's models in the list so the checklist matches what is applied,
        /// then applies the filter and closes the popup.
        /// </summary>
        void SavedFiltersPanel<TFilter>.ISavedFiltersOperations.ApplyFilter(TFilter filter)
        {
            TrackFeatureUseEvent.For(mRepSpec, mListFilterOperations.ApplySavedFilterButtonFeature);

            mFilterList.SetFilter(filter);
            ApplyFilter(filter);
            mFilterButton.ClosePopup();
        }

        /// <summary>
        /// Removes the filter from the persisted config first, then from the visible panel.
        /// </summary>
        void SavedFiltersPanel<TFilter>.ISavedFiltersOperations.DeleteFilter(TFilter filter)
        {
            TrackFeatureUseEvent.For(mRepSpec, mListFilterOperations.DeleteSavedFilterButtonFeature);

            mConfig.RemoveSavedFilter(filter);
            mSavedFiltersPanel.Remove(filter);
        }

        private void FilterCurrentModel_Click(object sender, RoutedEventArgs e)
        {
            // The usage event is recorded before the null check, so it also counts clicks made
            // while no current model is set.
            TrackFeatureUseEvent.For(mRepSpec, mListFilterOperations.FilterByCurrentModelButtonFeature);

            if (mCurrentModel == null)
                return;

            List<TModel> selectedModels = new List<TModel>() { mCurrentModel };
            // The filter holds only the current model and is named with the button text rather
            // than the model's DisplayName.
            TFilter filter = mListFilterOperations.CreateFilter(selectedModels, mCurrentModelButtonText);

            // Mark as selected
            mFilterList.SetFilter(filter);

            ApplyFilter(filter);

            mFilterButton.ClosePopup();
        }

        private void FilterEmptyModel_Click(object sender, RoutedEventArgs e)
        {
            TrackFeatureUseEvent.For(mRepSpec, mListFilterOperations.FilterByEmptyModelButtonFeature);

            var emptyModels = new List<TModel>();
            // The filter is built from an empty model list and named with the empty-model button
            // text.
            TFilter filter = mListFilterOperations.CreateFilter(emptyModels, mEmptyModelButtonText);

            // Mark as selected
            mFilterList.SetFilter(filter);

            ApplyFilter(filter);

            mFilterButton.ClosePopup();
        }

        private void SaveCurrentFilterButton_Click(object sender, RoutedEventArgs e)
        {
            TrackFeatureUseEvent.For(mRepSpec, mListFilterOperations.SaveCurrentFilterFeature);

            // Yields the default value when every item is checked; nothing is saved in that case,
            // since such a filter would exclude nothing.
            TFilter filter = GetFilterFromSelectedModels(mFilterList.GetSelected(), mFilterList.GetCount());
            if (filter == null)
                return;

            mConfig.SaveFilter(filter);

            mSavedFiltersPanel.Append(filter);
        }

        private void ResetFilterButton_Click(object sender, RoutedEventArgs e)
        {
            TrackFeatureUseEvent.For(mRepSpec, mListFilterOperations.ResetButtonFeature);

            mFilterList.Reset();
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            TrackFeatureUseEvent.For(mRepSpec, mListFilterOperations.ApplyButtonFeature);

            // With every item checked the default TFilter is applied, and the popup still closes.
            TFilter filter = GetFilterFromSelectedModels(mFilterList.GetSelected(), mFilterList.GetCount());

            ApplyFilter(filter);
            mFilterButton.ClosePopup();
        }

        /// <summary>
        /// The order matters: the config gets the new filter, then the view refilters, then the
        /// filter button shows the new filter.
        /// </summary>
        private void ApplyFilter(TFilter filter)
        {
            mConfig.SetCurrentFilter(filter);
            mFilterableView.ApplyFilter(false);

            mFilterButton.UpdateText(filter);
        }

        /// <summary>
        /// Compares counts only: a selection whose count equals the list's total count is treated
        /// as "everything", and the default TFilter is returned.
        /// </summary>
        private TFilter GetFilterFromSelectedModels(IEnumerable<TModel> selectedModels, int count)
        {
            if (selectedModels.Count() == count)
                return default(TFilter);

            return mListFilterOperations.CreateFilter(
                selectedModels,
                GenerateFilterName(selectedModels));
        }

        /// <summary>
        /// Names a filter after its first model: one model gives its DisplayName, three models
        /// whose first is "alpha" give "alpha +2", and none gives an empty string.
        /// </summary>
        private static string GenerateFilterName(IEnumerable<TModel> models)
        {
            if (models.Count() == 0)
                return string.Empty;

            if (models.Count() == 1)
                return models.First().DisplayName;

            // Count() enumerates the sequence each time it is called, so a lazily built sequence
            // is walked up to three times here.
            return models.First().DisplayName + " +" + (models.Count() - 1);
        }

        private void BuildComponents(
            string currentModelButtonText,
            string currentModelButtonTooltip,
            string emptyModelButtonText,
            string emptyModelButtonTooltip,
            bool applyOnSelectionChanged,
            out Button filterCurrentModelButton,
            out Button filterEmptyModelButton,
            out SavedFiltersPanel<TFilter> savedFiltersPanel,
            out FilterList<TModel, TFilter> filterList,
            out FilterEntry filterEntry,
            out Button saveCurrentFilterButton,
            out Button resetFilterButton,
            out Button applyButton)
        {
            // The popup sizes itself here instead of sizing to its content.
            Width = DIALOG_WIDTH;
            Height = DIALOG_HEIGHT;

            Panel filtersPanel = BuildFiltersPanel(
                currentModelButtonText,
                currentModelButtonTooltip,
                emptyModelButtonText,
                emptyModelButtonTooltip,
                out filterCurrentModelButton,
                out filterEmptyModelButton,
                out savedFiltersPanel);

            Panel verticalSep = Separators.CreateVerticalSeparator();

            Panel filterListPanel = BuildContentPanel(
                applyOnSelectionChanged,
                out filterList,
                out filterEntry,
                out saveCurrentFilterButton,
                out resetFilterButton,
                out applyButton);

            // Docks the left column and its vertical separator next to the content panel, passing
            // null for the AddChildren slots it does not use.
            this.AddChildren<Panel>(
                null,
                new Panel[] { filtersPanel, verticalSep },
                filterListPanel,
                null,
                null);
        }

        private Panel BuildFiltersPanel(
            string currentModelButtonText,
            string currentModelButtonTooltip,
            string emptyModelButtonText,
            string emptyModelButtonTooltip,
            out Button filterCurrentModelButton,
            out Button filterEmptyModelButton,
            out SavedFiltersPanel<TFilter> savedFiltersPanel)
        {
            Panel builtInFiltersPanel = BuildBuiltInFiltersPanel(
                currentModelButtonText,
                currentModelButtonTooltip,
                emptyModelButtonText,
                emptyModelButtonTooltip,
                out filterCurrentModelButton,
                out filterEmptyModelButton);

            Panel savedFiltersPanelPanel = BuildSavedFiltersPanel(out savedFiltersPanel);

            // Fixed width for the left column, taken out of the popup's 550.
            DockPanel panel = new DockPanel { Width = 175 };

            panel.AddChildren(builtInFiltersPanel, null, savedFiltersPanelPanel, null, null);

            return panel;
        }

        private Panel BuildBuiltInFiltersPanel(
            string currentModelButtonText,
            string currentModelButtonTooltip,
            string emptyModelButtonText,
            string emptyModelButtonTooltip,
            out Button filterCurrentModelButton,
            out Button filterEmptyModelButton)
        {
            StackPanel panel = new StackPanel
            {
                Margin = new Thickness(10, 10, 5, 5)
            };

            // Every built-in button is created the same way, gets its tooltip, and has its click
            // routed through mEventExceptionsCatcher.
            filterCurrentModelButton = BuildBuiltInFilterButton.Build(currentModelButtonText);
            ToolTip.SetTip(filterCurrentModelButton, currentModelButtonTooltip);
            mEventExceptionsCatcher.SetClickEvent(filterCurrentModelButton, FilterCurrentModel_Click);

            panel.Children.Add(filterCurrentModelButton);

            // Assigned before the early return so the out parameter is always set; the button is
            // skipped when its text is null or empty.
            filterEmptyModelButton = null;

            if (string.IsNullOrEmpty(emptyModelButtonText))
                return panel;

            filterEmptyModelButton = BuildBuiltInFilterButton.Build(emptyModelButtonText);
            ToolTip.SetTip(filterEmptyModelButton, emptyModelButtonTooltip);
            mEventExceptionsCatcher.SetClickEvent(filterEmptyModelButton, FilterEmptyModel_Click);

            panel.Children.Add(filterEmptyModelButton);

            return panel;
        }

        private Panel BuildSavedFiltersPanel(out SavedFiltersPanel<TFilter> savedFiltersPanel)
        {
            DockPanel panel = new DockPanel
            {
                Margin = new Thickness(10, 5, 5, 5),
            };

            TextBlock savedFilters = TextBlocks.CreateTextBlock();
            savedFilters.Text = PlasticLocalization.GetString(PlasticLocalization.Name.SavedFiltersPanelTitle);
            savedFilters.FontWeight = FontWeight.Bold;
            savedFilters.Margin = AppUiFramework.ControlBuilder.Margin.DefaultBottom;

            // Passes this popup as ISavedFiltersOperations, so the saved-filters panel calls back
            // into ApplyFilter and DeleteFilter.
            savedFiltersPanel = new SavedFiltersPanel<TFilter>(this);

            panel.AddChildren(savedFilters, null, savedFiltersPanel, null, null);

            return panel;
        }

        private Panel BuildContentPanel(
            bool applyOnSelectionChanged,
            out FilterList<TModel, TFilter> filterList,
            out FilterEntry filterEntry,
            out Button saveCurrentFilterButton,
            out Button resetFilterButton,
            out Button applyButton)
        {
            // Keeps the filter entry, the list, the separator and the buttons in one docked
            // column.
            DockPanel panel = new DockPanel { Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop };

            Panel filterListPanel = BuildFilterListPanel(out filterList, out filterEntry);

            Panel horSep = Separators.CreateHorizontalSeparator();

            Panel buttonsPanel = BuildButtonsPanel(
                applyOnSelectionChanged,
                out saveCurrentFilterButton,
                out resetFilterButton,
                out applyButton);

            panel.AddChildren<Control>(
                null,
                null,
                filterListPanel,
                null,
                new Control[] { buttonsPanel, horSep });

            return panel;
        }

        private Panel BuildFilterListPanel(out FilterList<TModel, TFilter> filterList, out FilterEntry filterEntry)
        {
            DockPanel panel = new DockPanel();

            // The lambda reads mFilterEntry when it is called, not now; the field is still unset
            // until the constructor copies the out value after BuildComponents returns.
            filterList = new FilterList<TModel, TFilter>(() => mFilterEntry.GetText(), this);
            // The entry receives the list it works with and this popup.
            filterEntry = new FilterEntry(filterList, this);
            filterEntry.EnableDynamicWidth();
            filterEntry.Margin = new Thickness(5, 0, 5, 5);

            panel.AddChildren(filterEntry, null, filterList, null, null);

            return panel;
        }

        private Panel BuildButtonsPanel(
            bool applyOnSelectionChanged,
            out Button saveCurrentFilterButton,
            out Button resetFilterButton,
            out Button applyButton)
        {
            // Save starts disabled and is enabled only by UpdateButtonsEnabled once the selection
            // is partial.
            saveCurrentFilterButton = Buttons.CreateButton(PlasticLocalization.GetString(PlasticLocalization.Name.SaveAsSavedFilter));
            saveCurrentFilterButton.IsEnabled = false;
            resetFilterButton = Buttons.CreateButton(PlasticLocalization.GetString(PlasticLocalization.Name.ResetButton));

            mEventExceptionsCatcher.SetClickEvent(saveCurrentFilterButton, SaveCurrentFilterButton_Click);
            mEventExceptionsCatcher.SetClickEvent(resetFilterButton, ResetFilterButton_Click);

            DockPanel panel = new DockPanel
            {
                Margin = new Thickness(20d, 10d)
            };

            // In apply-on-selection mode no OK button is created; its null value is what
            // UpdateButtonsEnabled, ApplyFilterFromSelectedModels and Dispose test to tell the two
            // modes apart.
            if (applyOnSelectionChanged)
            {
                applyButton = null;
                panel.AddChildren<Control>(
                    null,
                    new Control[] { saveCurrentFilterButton },
                    null,
                    new Control[] { resetFilterButton },
                    null);
                return panel;
            }

            // The OK button applies the checked models through ApplyButton_Click and sits beside
            // the reset button.
            applyButton = Buttons.CreatePrimaryButton(PlasticLocalization.GetString(PlasticLocalization.Name.OkButton));
            applyButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;

            mEventExceptionsCatcher.SetClickEvent(applyButton, ApplyButton_Click);

            panel.AddChildren<Control>(
                null,
                new Control[] { saveCurrentFilterButton },
                null,
                new Control[] { resetFilterButton, applyButton },
                null);

            return panel;
        }

        /// <summary>
        /// Implemented by the control that opens this popup: UpdateText runs after every applied
        /// filter, and ClosePopup runs after applying a built-in, saved or OK-button filter.
        /// </summary>
        internal interface IFilterButton
        {
            void UpdateText(TFilter filter);

            void ClosePopup();
        }

        internal interface IFilterNameChangeListener
        {
            void OnFilterNameChanged(string newName);
        }

        /// <summary>
        /// Creates filters from models and supplies the feature names passed to
        /// TrackFeatureUseEvent.For by each button handler.
        /// </summary>
        public interface IListFilterOperations
        {
            /// <summary>
            /// Receives the models to keep and a display name; the callers here pass names from the
            /// button texts or from GenerateFilterName.
            /// </summary>
            TFilter CreateFilter(IEnumerable<TModel> models, string filterName);

            // Tracking features
            string ApplyButtonFeature { get; }
            string SaveCurrentFilterFeature { get; }
            string ResetButtonFeature { get; }
            string FilterByCurrentModelButtonFeature { get; }
            string FilterByEmptyModelButtonFeature { get; }
            string ApplySavedFilterButtonFeature { get; }
            string RenameSavedFilterButtonFeature { get; }
            string DeleteSavedFilterButtonFeature { get; }
        }
    }
}
