/*
 * Builds and drives a date-filter popup with three sources for a filter: four preset buttons, a
 * list of saved filters, and a start date with an optional end date, each entered through a text
 * box and a calendar. The constructor stores its collaborators and builds every control, and
 * LoadFilters must then be called to fill the saved list and seed the calendars from the config's
 * current filter. Every apply path goes through ApplyFilter, which stores the new filter in the
 * config, lets the filterable view apply it, restores the previous filter if the view refuses, and
 * closes the popup. Each text box and its calendar mirror each other, and two flags keep those
 * updates from echoing back. Dispose removes the handlers registered during construction through
 * the same catcher.
 */
using System;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.Client.BaseCommands.LayoutFilters;
using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Filters;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Avalonia.Threading;
using ThemeCornerRadius = AppUiFramework.Theme.ThemeCornerRadius;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters.Date
{
    /// <summary>
    /// Also acts as the saved-filters panel's operations callback: that panel is constructed with
    /// this instance, and its apply, rename and delete requests come back to the explicit interface
    /// methods below.
    /// </summary>
    internal class DateFilterPopup : DockPanel,
        SavedFiltersPanel<DateFilter>.ISavedFiltersOperations
    {
        /// <summary>
        /// Called by ApplyFilter after every apply attempt, whether the filterable view accepted
        /// the filter or not.
        /// </summary>
        internal interface IPopupCloser
        {
            void Close();
        }

        /// <summary>
        /// Notified only from RenameFilter, and only when the renamed saved filter equals the
        /// config's current filter.
        /// </summary>
        internal interface IFilterNameChangeListener
        {
            void OnFilterNameChanged(string newName);
        }

        /// <summary>
        /// Controls are built here, but no dates or radio selection are set until LoadFilters runs.
        /// Apply and Save read SelectedDate.Value and IsChecked.Value, so they rely on LoadFilters
        /// having run first.
        /// </summary>
        internal DateFilterPopup(
            RepositorySpec repSpec,
            FiltersPanel.IFilterableView filterableView,
            IPopupCloser popupCloser,
            IFilterNameChangeListener filterNameChangeListener,
            IFilterConfig<DateFilter> config)
        {
            mRepSpec = repSpec;
            mFilterableView = filterableView;
            mPopupCloser = popupCloser;
            mFilterNameChangeListener = filterNameChangeListener;
            mConfig = config;

            BuildComponents();
        }

        /// <summary>
        /// In the shown code the stored spec is used only as the target of the feature-tracking
        /// calls.
        /// </summary>
        internal void UpdateRepositorySpec(RepositorySpec repSpec)
        {
            mRepSpec = repSpec;
        }

        /// <summary>
        /// Repopulates the saved list, then sets the start calendar and exactly one radio button.
        /// In since-date mode the end calendar is still set to today, so switching to range mode
        /// later, or pressing Save, always has an end date to read.
        /// </summary>
        internal void LoadFilters()
        {
            mSavedFiltersPanel.LoadConfiguration(mConfig.GetSavedFilters());

            DateFilter currentFilter = mConfig.GetCurrentFilter();

            // A null current filter falls back to today. SetDate also keeps a future date from
            // being selected.
            SetDate(mInitialCalendar, currentFilter?.StartDate ?? System.DateTime.Today);

            // Range mode applies only when a current filter exists and has its end date enabled; a
            // filter with the flag off lands in since-date mode.
            if (currentFilter != null && currentFilter.EndDateEnabled)
            {
                mDateRangeRadioButton.IsChecked = true;
                SetDate(mEndCalendar, currentFilter.EndDate);
                ShowDateRangeControls();
                return;
            }

            mSinceSpecifiedDateRadioButton.IsChecked = true;
            SetDate(mEndCalendar, System.DateTime.Today);
            HideDateRangeControls();
        }

        internal TextBox InitialDateTextBox { get { return mInitialDateTextBox; } }

        internal Button ApplyButton { get { return mApplyButton; } }

        /// <summary>
        /// Mirrors every Set* registration made in the Build* methods, one for one. A handler added
        /// there must also be removed here, or it stays attached to its control.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mOneWeekAgoButton, BuiltInFilterButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mFifteenDaysAgoButton, BuiltInFilterButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mOneMonthAgoButton, BuiltInFilterButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mThreeMonthsAgoButton, BuiltInFilterButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mSaveCurrentFilterButton, SaveCurrentFilterButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mApplyButton, ApplyButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mSinceSpecifiedDateRadioButton, SinceSpecifiedDateRadioButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mDateRangeRadioButton, DateRangeRadioButton_Click);
            mEventExceptionsCatcher.UnsetTextChangedEvent(
                mInitialDateTextBox, InitialDateTextBox_TextChanged);
            mEventExceptionsCatcher.UnsetTextChangedEvent(
                mEndDateTextBox, EndDateTextBox_TextChanged);
            mEventExceptionsCatcher.UnsetSelectedDatesChangedEvent(
                mInitialCalendar, InitialCalendar_SelectedDatesChanged);
            mEventExceptionsCatcher.UnsetSelectedDatesChangedEvent(
                mEndCalendar, EndCalendar_SelectedDatesChanged);
            mEventExceptionsCatcher.UnsetGotFocusEvent(
                mEndDateTextBox, EndDateTextBox_GotFocus);
            mEventExceptionsCatcher.UnsetLostFocusEvent(
                mEndDateTextBox, EndDateTextBox_LostFocus);
            mEventExceptionsCatcher.UnsetPointerEnteredEvent(
                mEndDateTextBox, EndDateTextBox_PointerEntered);
            mEventExceptionsCatcher.UnsetPointerExitedEvent(
                mEndDateTextBox, EndDateTextBox_PointerExited);

            mSavedFiltersPanel.Dispose();
        }

        void SinceSpecifiedDateRadioButton_Click(object sender, RoutedEventArgs e)
        {
            HideDateRangeControls();
        }

        void DateRangeRadioButton_Click(object sender, RoutedEventArgs e)
        {
            ShowDateRangeControls();
        }

        /// <summary>
        /// Hides the end-date pair and gives the start box the theme's TopLeft_Bottom corner
        /// radius, because in this mode it stands alone.
        /// </summary>
        void HideDateRangeControls()
        {
            mEndDateTextBox.IsVisible = false;
            mEndCalendar.IsVisible = false;
            mInitialDateTextBox.CornerRadius = ThemeCornerRadius.GetCornerRadius(
                ThemeCornerRadius.Name.TopLeft_Bottom);
        }

        /// <summary>
        /// In range mode the start box takes the Left radius and the end box the Top_Right_Bottom
        /// radius, so the two boxes render as one joined field.
        /// </summary>
        void ShowDateRangeControls()
        {
            mEndDateTextBox.IsVisible = true;
            mEndCalendar.IsVisible = true;
            mInitialDateTextBox.CornerRadius = ThemeCornerRadius.GetCornerRadius(
                ThemeCornerRadius.Name.Left);
            mEndDateTextBox.CornerRadius = ThemeCornerRadius.GetCornerRadius(
                ThemeCornerRadius.Name.Top_Right_Bottom);
        }

        /// <summary>
        /// The SinceTimeType is read back from the Tag that BuildBuiltInFiltersPanel set on each
        /// preset button. The filter carries DateTime.Now as both dates, the end date disabled and
        /// no name.
        /// </summary>
        void BuiltInFilterButton_Click(object sender, RoutedEventArgs e)
        {
            SinceTimeType dateFilterType = (SinceTimeType)((Button)sender).Tag;
            TrackFeatureUseEvent.For(mRepSpec, GetBuiltInFilterFeature(dateFilterType));
            ApplyFilter(new DateFilter(dateFilterType, System.DateTime.Now, false, System.DateTime.Now, null));
        }

        /// <summary>
        /// Maps a preset type to its tracking label. Any other type, such as SpecificDate, returns
        /// null; the preset buttons never carry one.
        /// </summary>
        string GetBuiltInFilterFeature(SinceTimeType sinceType)
        {
            switch (sinceType)
            {
                case SinceTimeType.LastWeek:
                    return "date filter last week button click";
                case SinceTimeType.LastFifteenDays:
                    return "date filter last 15 days button click";
                case SinceTimeType.LastMonth:
                    return "date filter last month button click";
                case SinceTimeType.LastThreeMonths:
                    return "date filter last 3 months button click";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds a SpecificDate filter from both calendars, saves it in the config and appends it
        /// to the panel without reloading the list. The end date is read and stored even in
        /// since-date mode, with endDateEnabled false.
        /// </summary>
        void SaveCurrentFilterButton_Click(object sender, RoutedEventArgs e)
        {
            TrackFeatureUseEvent.For(mRepSpec, "date filter save current filter");

            // AdjustToStartDate and AdjustToEndDate normalise the selected days, the same calls
            // the Apply button uses, so a saved filter and an applied one built from the same
            // selection match.
            var startDate = CalculateSinceTime.AdjustToStartDate(mInitialCalendar.SelectedDate.Value);
            var endDate = CalculateSinceTime.AdjustToEndDate(mEndCalendar.SelectedDate.Value);
            var endDateEnabled = mDateRangeRadioButton.IsChecked.Value;

            // The name generator receives the names already saved, or an empty list when
            // GetSavedFilters returns null, so the Select call never runs on null.
            var dateFilterName = DateFilter.GenerateFilterName(startDate, endDate, endDateEnabled,
                mConfig.GetSavedFilters()?.Select(f => f.FilterName).ToList() ?? new System.Collections.Generic.List<string>());

            DateFilter dateFilter = new DateFilter(
                SinceTimeType.SpecificDate,
                startDate,
                endDateEnabled,
                endDate,
                dateFilterName);

            mConfig.SaveFilter(dateFilter);
            mSavedFiltersPanel.Append(dateFilter);
        }

        /// <summary>
        /// Same construction as Save, but with a null name and nothing stored in the saved list;
        /// only the current filter changes, through ApplyFilter.
        /// </summary>
        void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            TrackFeatureUseEvent.For(mRepSpec, "date filter apply button click");

            ApplyFilter(new DateFilter(
                SinceTimeType.SpecificDate,
                CalculateSinceTime.AdjustToStartDate(mInitialCalendar.SelectedDate.Value),
                mDateRangeRadioButton.IsChecked.Value,
                CalculateSinceTime.AdjustToEndDate(mEndCalendar.SelectedDate.Value),
                null));
        }

        /// <summary>
        /// The new filter becomes the config's current filter before the view is asked to apply it,
        /// and the previous filter, which may be null, is passed along for comparison. If the view
        /// returns false, the previous filter is put back, so the config always matches what the
        /// view shows. The popup closes in both outcomes.
        /// </summary>
        void ApplyFilter(DateFilter filter)
        {
            DateFilter originalFilter = mConfig.GetCurrentFilter();

            mConfig.SetCurrentFilter(filter);

            if (!mFilterableView.ApplyDateFilter(originalFilter, filter))
                mConfig.SetCurrentFilter(originalFilter);

            mPopupCloser.Close();
        }

        /// <summary>
        /// Saved filters are applied as stored, name included, through the same path as the other
        /// apply paths.
        /// </summary>
        void SavedFiltersPanel<DateFilter>.ISavedFiltersOperations.ApplyFilter(
            DateFilter dateFilter)
        {
            TrackFeatureUseEvent.For(mRepSpec, "date filter apply saved filter button click");

            ApplyFilter(dateFilter);
        }

        /// <summary>
        /// The current filter is renamed only when it equals the saved one by DateFilter.AreEqual,
        /// and then the listener gets the new name. The saved entry is always renamed, and the
        /// panel is reloaded from the config, unlike Save and Delete, which patch the panel in
        /// place.
        /// </summary>
        void SavedFiltersPanel<DateFilter>.ISavedFiltersOperations.RenameFilter(
            DateFilter filter, string newName)
        {
            TrackFeatureUseEvent.For(mRepSpec, "date filter rename saved filter button click");

            if (DateFilter.AreEqual(filter, mConfig.GetCurrentFilter()))
            {
                mConfig.RenameCurrentFilter(newName);
                mFilterNameChangeListener.OnFilterNameChanged(newName);
            }

            mConfig.RenameSavedFilter(filter, newName);
            mSavedFiltersPanel.LoadConfiguration(mConfig.GetSavedFilters());
        }

        /// <summary>
        /// Removes the entry from the config and the panel only; the current filter is left as it
        /// is, even when it equals the deleted one.
        /// </summary>
        void SavedFiltersPanel<DateFilter>.ISavedFiltersOperations.DeleteFilter(
            DateFilter filter)
        {
            TrackFeatureUseEvent.For(mRepSpec, "date filter delete saved filter button click");

            mConfig.RemoveSavedFilter(filter);
            mSavedFiltersPanel.Remove(filter);
        }

        /// <summary>
        /// Text that TryParse (current culture) rejects, such as a half-typed date, leaves the
        /// calendar unchanged. On a valid parse, mIsUpdatingCalendar stops the calendar's
        /// SelectedDatesChanged from rewriting the text box in short-date form while the user is
        /// typing.
        /// </summary>
        void InitialDateTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (mIsUpdatingDateTextBox)
                return;

            if (!System.DateTime.TryParse(mInitialDateTextBox.Text, out System.DateTime result))
                return;

            mIsUpdatingCalendar = true;

            try
            {
                SetDate(mInitialCalendar, result);

                // Runs queued dispatcher work while the flag is still set, so any handler the
                // selection change queued also sees the flag and skips its write-back.
                Dispatcher.UIThread.RunJobs();
            }
            finally
            {
                mIsUpdatingCalendar = false;
            }
        }

        /// <summary>
        /// Same text-to-calendar mirroring as for the start date, using the same pair of flags, so
        /// a change on either side never echoes back.
        /// </summary>
        void EndDateTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (mIsUpdatingDateTextBox)
                return;

            if (!System.DateTime.TryParse(mEndDateTextBox.Text, out System.DateTime result))
                return;

            mIsUpdatingCalendar = true;

            try
            {
                SetDate(mEndCalendar, result);

                Dispatcher.UIThread.RunJobs();
            }
            finally
            {
                mIsUpdatingCalendar = false;
            }
        }

        /// <summary>
        /// When the user picks a day, the text box shows it in short-date form.
        /// mIsUpdatingDateTextBox makes the resulting TextChanged skip re-parsing and re-selecting
        /// the same date, and mIsUpdatingCalendar suppresses this handler when a text edit caused
        /// the selection change.
        /// </summary>
        void InitialCalendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mIsUpdatingCalendar)
                return;

            mIsUpdatingDateTextBox = true;

            try
            {
                mInitialDateTextBox.Text = mInitialCalendar.SelectedDate.Value.ToShortDateString();

                Dispatcher.UIThread.RunJobs();
            }
            finally
            {
                mIsUpdatingDateTextBox = false;
            }
        }

        /// <summary>
        /// The end-date counterpart of the start calendar handler, with the same flag use and
        /// RunJobs ordering.
        /// </summary>
        void EndCalendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mIsUpdatingCalendar)
                return;

            mIsUpdatingDateTextBox = true;

            try
            {
                mEndDateTextBox.Text = mEndCalendar.SelectedDate.Value.ToShortDateString();

                Dispatcher.UIThread.RunJobs();
            }
            finally
            {
                mIsUpdatingDateTextBox = false;
            }
        }

        /// <summary>
        /// Focus and hover swap borders between the joined boxes so only one edge line shows
        /// between them: the highlighted end box gets a full border and the start box loses its
        /// right edge.
        /// </summary>
        void EndDateTextBox_GotFocus(object sender, GotFocusEventArgs e)
        {
            SetEndDateTextBoxFocusedState();
        }

        void EndDateTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            SetEndDateTextBoxNormalState();
        }

        /// <summary>
        /// Hovering the end box does not take the highlight while the start box has focus.
        /// </summary>
        void EndDateTextBox_PointerEntered(object sender, PointerEventArgs e)
        {
            if (mInitialDateTextBox.IsFocused)
                return;

            SetEndDateTextBoxFocusedState();
        }

        /// <summary>
        /// Leaving the end box with the pointer keeps the highlight while the end box still has
        /// focus; LostFocus clears it later.
        /// </summary>
        void EndDateTextBox_PointerExited(object sender, PointerEventArgs e)
        {
            if (mEndDateTextBox.IsFocused)
                return;

            SetEndDateTextBoxNormalState();
        }

        /// <summary>
        /// Focused state: the end box has all four edges and the start box has no right edge.
        /// </summary>
        void SetEndDateTextBoxFocusedState()
        {
            mEndDateTextBox.BorderThickness = new Thickness(1);
            mInitialDateTextBox.BorderThickness = new Thickness(1, 1, 0, 1);
        }

        /// <summary>
        /// Normal state: the end box has no left edge and the start box has all four edges,
        /// matching the initial border set in BuildContentPanel.
        /// </summary>
        void SetEndDateTextBoxNormalState()
        {
            mEndDateTextBox.BorderThickness = new Thickness(0, 1, 1, 1);
            mInitialDateTextBox.BorderThickness = new Thickness(1);
        }

        /// <summary>
        /// Normalises the date with AdjustToStartDate before use. A blacked-out date, meaning any
        /// day after the build day, is not selected: the previous selection stays, and only the
        /// displayed month moves to it.
        /// </summary>
        static void SetDate(Calendar calendar, System.DateTime date)
        {
            var adjustedDate = CalculateSinceTime.AdjustToStartDate(date);

            if (!calendar.BlackoutDates.Contains(adjustedDate))
                calendar.SelectedDate = adjustedDate;

            calendar.DisplayDate = adjustedDate;
        }

        /// <summary>
        /// Calling the Build* methods assigns every control field and registers every handler that
        /// Dispose later removes.
        /// </summary>
        void BuildComponents()
        {
            Panel filtersPanel = BuildFiltersPanel();
            Panel verticalSeparator = Separators.CreateVerticalSeparator();
            Panel contentPanel = BuildContentPanel();

            this.AddChildren(null,
                new[] { filtersPanel, verticalSeparator },
                contentPanel);
        }

        Panel BuildFiltersPanel()
        {
            Panel builtInFiltersPanel = BuildBuiltInFiltersPanel();
            Panel savedFiltersPanel = BuildSavedFiltersPanel();

            // The preset and saved-filter column has a fixed width of 175; the content panel is
            // built separately by BuildContentPanel.
            DockPanel result = new DockPanel()
            {
                Width = 175
            };

            result.AddChildren(
                builtInFiltersPanel,
                null,
                savedFiltersPanel);

            return result;
        }

        Panel BuildBuiltInFiltersPanel()
        {
            StackPanel result = new StackPanel()
            {
                Margin = new Thickness(10, 10, 5, 5),
            };

            mOneWeekAgoButton = BuildBuiltInFilterButton.Build(
                PlasticLocalization.GetString(PlasticLocalization.Name.DateFilterLastWeekButton));
            // The Tag carries the preset's SinceTimeType, which BuiltInFilterButton_Click casts
            // back. Each of the four buttons needs one, or that cast fails.
            mOneWeekAgoButton.Tag = SinceTimeType.LastWeek;

            mFifteenDaysAgoButton = BuildBuiltInFilterButton.Build(
                PlasticLocalization.GetString(PlasticLocalization.Name.DateFilterLast15DaysButton));
            mFifteenDaysAgoButton.Tag = SinceTimeType.LastFifteenDays;

            mOneMonthAgoButton = BuildBuiltInFilterButton.Build(
                PlasticLocalization.GetString(PlasticLocalization.Name.DateFilterLastMonthButton));
            mOneMonthAgoButton.Tag = SinceTimeType.LastMonth;

            mThreeMonthsAgoButton = BuildBuiltInFilterButton.Build(
                PlasticLocalization.GetString(PlasticLocalization.Name.DateFilterLast3MonthsButton));
            mThreeMonthsAgoButton.Tag = SinceTimeType.LastThreeMonths;

            mEventExceptionsCatcher.SetClickEvent(
                mOneWeekAgoButton, BuiltInFilterButton_Click);
            mEventExceptionsCatcher.SetClickEvent(
                mFifteenDaysAgoButton, BuiltInFilterButton_Click);
            mEventExceptionsCatcher.SetClickEvent(
                mOneMonthAgoButton, BuiltInFilterButton_Click);
            mEventExceptionsCatcher.SetClickEvent(
                mThreeMonthsAgoButton, BuiltInFilterButton_Click);

            result.Children.Add(mOneWeekAgoButton);
            result.Children.Add(mFifteenDaysAgoButton);
            result.Children.Add(mOneMonthAgoButton);
            result.Children.Add(mThreeMonthsAgoButton);

            return result;
        }

        Panel BuildSavedFiltersPanel()
        {
            DockPanel result = new DockPanel()
            {
                Margin = new Thickness(10, 5, 5, 5),
            };

            TextBlock savedFiltersTitleTextBlock = TextBlocks.CreateTextBlock();

            savedFiltersTitleTextBlock.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.DateFilterSavedFiltersTitle);
            savedFiltersTitleTextBlock.FontWeight = FontWeight.Bold;
            savedFiltersTitleTextBlock.Margin = AppUiFramework.ControlBuilder.Margin.DefaultBottom;

            // Constructed with this instance, which the panel uses for apply, rename and delete.
            mSavedFiltersPanel = new SavedFiltersPanel<DateFilter>(this);

            result.AddChildren(
                savedFiltersTitleTextBlock,
                null,
                mSavedFiltersPanel);

            return result;
        }

        Panel BuildContentPanel()
        {
            DockPanel result = new DockPanel()
            {
                Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop,
            };

            Panel radioButtonsPanel = BuildRadioButtonsPanel();

            Grid dateTextBoxPanel = new Grid()
            {
                Margin = new Thickness(20, 0, 20, 10),
            };

            dateTextBoxPanel.ColumnDefinitions.Add(
                new ColumnDefinition(GridLength.Auto));
            dateTextBoxPanel.ColumnDefinitions.Add(
                new ColumnDefinition(GridLength.Auto));

            dateTextBoxPanel.RowDefinitions.Add(
                new RowDefinition(GridLength.Auto));
            dateTextBoxPanel.RowDefinitions.Add(
                new RowDefinition(GridLength.Auto));

            int iconSize = 18;

            IImage calendarBlackIcon = AppUiFramework.PlasticImages.GetImage(
                AppUiFramework.PlasticImages.Name.DateFilterCalendar,
                ThemeBrushes.Name.Default);

            mInitialDateTextBox = TextBoxes.CreateTextBox();

            Image initialDateIcon = Images.CreateImage(calendarBlackIcon, iconSize);
            initialDateIcon.Margin = new Thickness(8, 0, 0, 0);
            mInitialDateTextBox.InnerLeftContent = initialDateIcon;

            mEndDateTextBox = TextBoxes.CreateTextBox();

            // Starts in the normal border state that SetEndDateTextBoxNormalState restores.
            mEndDateTextBox.BorderThickness = new Thickness(0, 1, 1, 1);

            Image endDateIcon = Images.CreateImage(calendarBlackIcon, iconSize);
            endDateIcon.Margin = new Thickness(8, 0, 0, 0);
            mEndDateTextBox.InnerLeftContent = endDateIcon;

            mEventExceptionsCatcher.SetGotFocusEvent(
                mEndDateTextBox, EndDateTextBox_GotFocus);
            mEventExceptionsCatcher.SetLostFocusEvent(
                mEndDateTextBox, EndDateTextBox_LostFocus);
            mEventExceptionsCatcher.SetPointerEnteredEvent(
                mEndDateTextBox, EndDateTextBox_PointerEntered);
            mEventExceptionsCatcher.SetPointerExitedEvent(
                mEndDateTextBox, EndDateTextBox_PointerExited);

            mEventExceptionsCatcher.SetTextChangedEvent(
                mInitialDateTextBox, InitialDateTextBox_TextChanged);
            mEventExceptionsCatcher.SetTextChangedEvent(
                mEndDateTextBox, EndDateTextBox_TextChanged);

            mInitialCalendar = new Calendar()
            {

            };

            // Blacks out every day from tomorrow to DateTime.MaxValue, so neither calendar can
            // select a future day. Today is read once here, so the boundary stays fixed at the day
            // the popup was built.
            mInitialCalendar.BlackoutDates.Add(new CalendarDateRange(
                System.DateTime.Today.AddDays(1), System.DateTime.MaxValue));

            mEndCalendar = new Calendar()
            {

            };

            // No left edge, so the end calendar joins the start calendar, as the end text box
            // joins the start box.
            mEndCalendar.BorderThickness = new Thickness(0, 1, 1, 1);

            mEndCalendar.BlackoutDates.Add(new CalendarDateRange(
                System.DateTime.Today.AddDays(1), System.DateTime.MaxValue));

            mEventExceptionsCatcher.SetSelectedDatesChangedEvent(
                mInitialCalendar, InitialCalendar_SelectedDatesChanged);
            mEventExceptionsCatcher.SetSelectedDatesChangedEvent(
                mEndCalendar, EndCalendar_SelectedDatesChanged);

            // Row 0 holds the text boxes and row 1 the calendars; column 0 is the start date and
            // column 1 the end date, so each box sits above its own calendar.
            Grid.SetRow(mInitialDateTextBox, 0);
            Grid.SetRow(mEndDateTextBox, 0);
            Grid.SetRow(mInitialCalendar, 1);
            Grid.SetRow(mEndCalendar, 1);
            Grid.SetColumn(mInitialDateTextBox, 0);
            Grid.SetColumn(mEndDateTextBox, 1);
            Grid.SetColumn(mInitialCalendar, 0);
            Grid.SetColumn(mEndCalendar, 1);

            dateTextBoxPanel.Children.Add(mInitialDateTextBox);
            dateTextBoxPanel.Children.Add(mEndDateTextBox);
            dateTextBoxPanel.Children.Add(mInitialCalendar);
            dateTextBoxPanel.Children.Add(mEndCalendar);

            Panel horizontalSeparator = Separators.CreateHorizontalSeparator();
            Panel buttonsPanel = BuildButtonsPanel();

            result.AddChildren(
                new[] { radioButtonsPanel },
                null,
                dateTextBoxPanel,
                null,
                new[] { buttonsPanel, horizontalSeparator });

            return result;
        }

        Panel BuildRadioButtonsPanel()
        {
            StackPanel result = new StackPanel()
            {
                Spacing = 5,
                Margin = new Thickness(20, 0, 20, 0),
                Orientation = Orientation.Horizontal
            };

            // The two radio buttons decide whether Apply and Save set endDateEnabled. Their click
            // handlers only show or hide the end-date controls.
            mSinceSpecifiedDateRadioButton = Buttons.CreateRadioButton(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.DateFilterSinceSpecifiedDate));

            mDateRangeRadioButton = Buttons.CreateRadioButton(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.DateFilterDateRange));

            mEventExceptionsCatcher.SetClickEvent(
                mSinceSpecifiedDateRadioButton, SinceSpecifiedDateRadioButton_Click);
            mEventExceptionsCatcher.SetClickEvent(
                mDateRangeRadioButton, DateRangeRadioButton_Click);

            result.Children.Add(mSinceSpecifiedDateRadioButton);
            result.Children.Add(mDateRangeRadioButton);

            return result;
        }

        /// <summary>
        /// Save and Apply both read the calendars when clicked; Save also adds the filter to the
        /// saved list, while Apply only changes the current filter and closes the popup.
        /// </summary>
        Panel BuildButtonsPanel()
        {
            mSaveCurrentFilterButton = Buttons.CreateButton(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.DateFilterSaveCurrentFilterButton));
            mApplyButton = Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.Apply));

            mEventExceptionsCatcher.SetClickEvent(
                mSaveCurrentFilterButton, SaveCurrentFilterButton_Click);
            mEventExceptionsCatcher.SetClickEvent(
                mApplyButton, ApplyButton_Click);

            DockPanel result = new DockPanel()
            {
                Margin = new Thickness(20, 10, 20, 10),
            };

            result.AddChildren(
                null,
                mSaveCurrentFilterButton,
                null,
                mApplyButton);

            return result;
        }

        /// <summary>
        /// Reentrancy guards for the text-box and calendar mirroring. Each is set only inside a try
        /// block and cleared in finally, so an exception cannot leave either side blocked.
        /// </summary>
        bool mIsUpdatingDateTextBox = false;
        bool mIsUpdatingCalendar = false;

        Button mOneWeekAgoButton;
        Button mFifteenDaysAgoButton;
        Button mOneMonthAgoButton;
        Button mThreeMonthsAgoButton;
        SavedFiltersPanel<DateFilter> mSavedFiltersPanel;
        RadioButton mSinceSpecifiedDateRadioButton;
        RadioButton mDateRangeRadioButton;
        TextBox mInitialDateTextBox;
        TextBox mEndDateTextBox;
        Calendar mInitialCalendar;
        Calendar mEndCalendar;
        Button mSaveCurrentFilterButton;
        Button mApplyButton;

        readonly IFilterConfig<DateFilter> mConfig;
        /// <summary>
        /// Not readonly, because UpdateRepositorySpec can replace it after construction.
        /// </summary>
        RepositorySpec mRepSpec;
        readonly FiltersPanel.IFilterableView mFilterableView;
        readonly IPopupCloser mPopupCloser;
        readonly IFilterNameChangeListener mFilterNameChangeListener;

        /// <summary>
        /// The same instance must perform each Set* and its matching Unset*, as BuildComponents and
        /// Dispose do.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
