/*
 * Drives the shelves view's filter panel through its user and date filters. It checks what reaches
 * the view and what is saved in the workspace's UI configuration. The test class acts as the
 * filterable view: ApplyFilter counts calls in mAppliedFilters and ApplyDateFilter keeps the
 * newest date filter. Each test calls ShowShelvesFiltersPanel first so both popups exist. A second
 * panel built on the same mWkInfo reads the configuration the first one saved, which is how saved
 * filters are checked across runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;

using AppUiFramework.Controls;
using Codice.CM.Common;
using Codice.Client.BaseCommands.LayoutFilters;
using Codice.Client.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Configuration;
using PlasticGui.WorkspaceWindow.Filters;

using PlasticAvalonia.WorkspaceWindow.Views.Filters;
using PlasticAvalonia.WorkspaceWindow.Views.Filters.Date;
using PlasticAvalonia.WorkspaceWindow.Views.Filters.List;

using Xunit;

namespace Gluon.Tests
{
    public class FiltersPanelTests : TempConfigDir, FiltersPanel.IFilterableView
    {
        [AvaloniaFact]
        public void PickingOneUserHandsOnlyThatUserToTheShelvesView()
        {
            FiltersPanel panel = ShowShelvesFiltersPanel();

            Ui.Click(UserItem(panel, "bob").OnlyAllButton);

            // One click on bob's only button applies the filter exactly once, selects bob alone
            // and labels the filter button with his name.
            Assert.Equal(1, mAppliedFilters);
            Assert.Equal(new[] { mBob.User }, panel.GetSelectedUsers());
            Assert.Equal("bob", panel.UserFilterButtonPanel.FilterButton.FilterText);
        }

        [AvaloniaFact]
        public void ASavedUserFilterIsListedAgainInTheNextRun()
        {
            FiltersPanel panel = ShowShelvesFiltersPanel();
            Ui.Click(UserItem(panel, "bob").OnlyAllButton);
            // Saves the current user filter; the panel built next reads it back from
            // WorkspaceUIConfiguration for the same mWkInfo.
            Ui.Click(Ui.ButtonWith(panel.UserFilterButtonPanel.FilterPopup,
                PlasticLocalization.GetString(PlasticLocalization.Name.SaveAsSavedFilter)));

            FiltersPanel nextRunPanel = ShowShelvesFiltersPanel();

            Assert.Equal(new[] { "bob" }, SavedFilterNames(nextRunPanel));
            Assert.Equal("bob", nextRunPanel.UserFilterButtonPanel.FilterButton.FilterText);
            Assert.Equal(new[] { mBob.User }, nextRunPanel.GetSelectedUsers());
        }

        [AvaloniaFact]
        public void ClearingTheUserFilterHandsEveryUserAgain()
        {
            FiltersPanel panel = ShowShelvesFiltersPanel();
            Ui.Click(UserItem(panel, "bob").OnlyAllButton);

            panel.UserFilterButtonPanel.FilterButton.RaiseEvent(
                new RoutedEventArgs(FilterButton.ClearFilterClickEvent));

            // Clearing selects both users again, in the order alice then bob even though SetData
            // was given bob first. It also removes the stored user filter.
            Assert.Equal(new[] { mAlice.User, mBob.User }, panel.GetSelectedUsers());
            Assert.Null(WorkspaceUIConfiguration.Get(mWkInfo).ShelvesViewFilters.UserFilter);
        }

        [AvaloniaFact]
        public void ALastWeekDateFilterStartsSevenDaysAgo()
        {
            FiltersPanel panel = ShowShelvesFiltersPanel();

            Ui.Click(Ui.ButtonWith(panel.DateFilterButtonPanel.FilterPopup,
                PlasticLocalization.GetString(PlasticLocalization.Name.DateFilterLastWeekButton)));

            // Last week starts seven days before today at midnight, because DateTime.Today has a
            // zero time. That date appears both in the filter passed to the view and in the stored
            // configuration.
            Assert.Equal(DateTime.Today.AddDays(-7), mAppliedDateFilter.StartDate);
            Assert.Equal(DateTime.Today.AddDays(-7),
                WorkspaceUIConfiguration.Get(mWkInfo).ShelvesViewFilters.DateFilter.StartDate);
        }

        [AvaloniaFact]
        public void ADateRangeIsAppliedByTheApplyButtonBelowTheCalendars()
        {
            FiltersPanel panel = ShowShelvesFiltersPanel();
            DateFilterPopup popup = panel.DateFilterButtonPanel.FilterPopup;
            RadioButton dateRange = Ui.Descendants<RadioButton>(popup).Single(radio => (string)radio.Content ==
                PlasticLocalization.GetString(PlasticLocalization.Name.DateFilterDateRange));
            // Checks the radio button and clicks it, then runs pending jobs so the range calendars
            // and the apply button get laid out.
            dateRange.IsChecked = true;
            Ui.Click(dateRange);
            Dispatcher.UIThread.RunJobs();

            // Hit-tests the centre of the apply button in popup coordinates. TranslatePoint gives
            // null when the button is outside the popup's visual tree, and Value then throws.
            Func<Visual> hitAtApplyCenter = () => (Visual)popup.InputHitTest(popup.ApplyButton.TranslatePoint(
                new Point(popup.ApplyButton.Bounds.Width / 2, popup.ApplyButton.Bounds.Height / 2), popup).Value);
            // Waits until layout puts something under that point. It then requires the nearest
            // Button at or above the hit to be the apply button, so no other control covers its
            // centre.
            Ui.RunJobsUntil(() => hitAtApplyCenter() != null);
            Assert.Same(popup.ApplyButton, hitAtApplyCenter().FindAncestorOfType<Button>(true));
            Ui.Click(popup.ApplyButton);

            // Applying the range hands the view a filter with its end date enabled.
            Assert.True(mAppliedDateFilter.EndDateEnabled);
        }

        void FiltersPanel.IFilterableView.ApplyFilter(bool bRefreshView)
        {
            mAppliedFilters++;
        }

        bool FiltersPanel.IFilterableView.ApplyDateFilter(DateFilter oldFilter, DateFilter newFilter)
        {
            mAppliedDateFilter = newFilter;
            return true;
        }

        /// <summary>
        /// Builds a panel for the shelves view and shows it in a window. It gives the panel the UI
        /// configuration and the user list, with alice as the current user, then loads the saved
        /// configuration. It opens both flyouts so their popup items exist for Descendants to find.
        /// </summary>
        FiltersPanel ShowShelvesFiltersPanel()
        {
            FiltersPanel result = new FiltersPanel(
                mWkInfo, new RepositorySpec("game", "localhost:8087"), FilterableViewType.ShelvesView, this);
            new Window { Content = result }.Show();

            result.SetWorkspaceUIConfiguration(WorkspaceUIConfiguration.Get(mWkInfo));
            result.SetData(
                UserFilterModel.ToModel(new List<ResolvedUser> { mBob, mAlice }),
                UserFilterModel.ToModel(mAlice),
                new List<BranchFilterModel>(),
                null);
            result.LoadConfiguration();

            result.UserFilterButtonPanel.FilterFlyout.ShowAt(result.UserFilterButtonPanel.FilterButton);
            result.DateFilterButtonPanel.FilterFlyout.ShowAt(result.DateFilterButtonPanel.FilterButton);
            return result;
        }

        /// <summary>
        /// Finds the list item whose model display name matches; First throws if the user is not
        /// listed.
        /// </summary>
        static FilterListItem<UserFilterModel> UserItem(FiltersPanel panel, string name)
        {
            return Ui.Descendants<FilterListItem<UserFilterModel>>(panel.UserFilterButtonPanel.FilterPopup)
                .First(item => ((UserFilterModel)item.DataContext).DisplayName == name);
        }

        /// <summary>
        /// Reads each saved filter's name from the text block inside its button.
        /// </summary>
        static string[] SavedFilterNames(FiltersPanel panel)
        {
            return Ui.Descendants<SavedFiltersPanel<UserFilter>.SavedFilterItem>(panel.UserFilterButtonPanel.FilterPopup)
                .Select(item => ((TextBlock)item.FilterButton.Content).Text).ToArray();
        }

        int mAppliedFilters;
        DateFilter mAppliedDateFilter;

        /// <summary>
        /// A new Guid gives each test instance its own workspace identity, which both panels in one
        /// test share.
        /// </summary>
        readonly WorkspaceInfo mWkInfo = new WorkspaceInfo(Guid.NewGuid().ToString(), "game_wk", "/tmp/game_wk");
        readonly ResolvedUser mAlice = new ResolvedUser(new SEID("alice", false, null), "alice");
        readonly ResolvedUser mBob = new ResolvedUser(new SEID("bob", false, null), "bob");
    }
}
