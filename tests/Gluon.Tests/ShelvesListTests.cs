/*
 * Exercises the shelves list view against a new repository holding two shelves, each by a
 * different owner. The test class plays every collaborator the view needs: refreshable view,
 * selection listener, menu operations, filter and query providers, content view and filterable
 * view. Only the callbacks the tests rely on do real work. ShowShelvesView builds FillShelvesView,
 * QueryPanel, ShelvesList, FiltersPanel and the progress controls in that order, shows them in a
 * window and calls Refresh to fill the list. ShownTexts reads each ShelvePanel's text blocks by
 * position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;

using Codice.CM.Common;
using Codice.Client.BaseCommands.LayoutFilters;
using Codice.LocalStore;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Filters;
using PlasticGui.WorkspaceWindow.QueryViews;
using PlasticGui.WorkspaceWindow.QueryViews.Shelves;

using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Filters;
using PlasticAvalonia.WorkspaceWindow.Views.Filters.List;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Shelves;

using Xunit;

namespace Gluon.Tests
{
    public class ShelvesListTests : TempConfigDir,
        IRefreshableView,
        ShelvesList.ISelectionChangedListener,
        IShelveMenuOperations,
        IGetFilter, IGetQueryText, FillShelvesView.IShowContentView,
        FiltersPanel.IFilterableView
    {
        [AvaloniaFact]
        public void TheListShowsTheRepositoryShelvesWithOwnerAndComment()
        {
            ShowShelvesView();

            // The shelve created last appears first in the list.
            Assert.Equal(new[] { "new level", "fix the menu" }, ShownComments());
            Assert.Contains("bob", ShownDetails()[0]);
            Assert.Contains("alice", ShownDetails()[1]);
        }

        [AvaloniaFact]
        public void PickingOneUserShowsOnlyTheirShelves()
        {
            ShowShelvesView();

            // The flyout is opened first so that its items exist in the popup before one of them
            // is clicked.
            mFiltersPanel.UserFilterButtonPanel.FilterFlyout.ShowAt(mFiltersPanel.UserFilterButtonPanel.FilterButton);
            // Choosing "only" on one user's entry should leave just that user's shelve; applying a
            // filter reaches ApplyFilter below, which reruns UpdateView on the list.
            Ui.Click(Ui.Descendants<FilterListItem<UserFilterModel>>(mFiltersPanel.UserFilterButtonPanel.FilterPopup)
                .First(item => ((UserFilterModel)item.DataContext).DisplayName == "alice").OnlyAllButton);

            Assert.Equal(new[] { "fix the menu" }, ShownComments());
        }

        [AvaloniaFact]
        public void DeletingTheSelectedShelveRemovesItFromTheStore()
        {
            ShowShelvesView();
            // Selects the first row, the shelve created last.
            mShelvesList.TreeDataGrid.RowSelection.Select(new IndexPath(0));

            // The Delete key is raised directly on the grid, and the assertions expect it to
            // remove the selected shelve; jobs are pumped until one row remains.
            mShelvesList.TreeDataGrid.RaiseEvent(
                new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = Key.Delete });
            Ui.RunJobsUntil(() => ShownComments().Length == 1);

            Assert.Equal(new[] { "fix the menu" }, ShownComments());
            // Assert.Single also checks that exactly one shelve is left in the store.
            Assert.Equal("fix the menu", Assert.Single(Store.Open().GetShelves(mRepSpec)).Comment);
        }

        public void Refresh()
        {
            // Used for the first fill and also as the refresh callback that DeleteShelve receives
            // through this.
            mFillShelvesView.InitializeFiltersAndFillView(
                mShelvesList, mProgressControls, mFiltersPanel, mQueryPanel, null);
        }

        void ShelvesList.ISelectionChangedListener.OnSelectionChanged()
        {
        }

        void ShelvesList.ISelectionChangedListener.ShowEmbeddedDiff()
        {
        }

        void ShelvesList.ISelectionChangedListener.ShowDiffInNewWindow()
        {
        }

        int IShelveMenuOperations.GetSelectedShelvesCount()
        {
            // Reports the list's real selection count, unlike the empty callbacks around it.
            return mShelvesList.GetSelectedRowCount();
        }

        void IShelveMenuOperations.OpenSelectedShelveInNewWindow()
        {
        }

        void IShelveMenuOperations.ApplyShelveInWorkspace()
        {
        }

        void IShelveMenuOperations.DeleteShelve()
        {
            // Passes this as the view to refresh afterwards, together with the list's overlay
            // progress controls.
            ShelveOperations.DeleteShelve(
                mShelvesList.GetSelectedRepositories(),
                mShelvesList.GetSelectedShelves(),
                this,
                mProgressControls,
                null);
        }

        Filter IGetFilter.Get()
        {
            // An empty filter text, so no rows are removed by text filtering.
            return new Filter(string.Empty);
        }

        void IGetFilter.Clear()
        {
        }

        string IGetQueryText.Get()
        {
            return mQueryPanel.QueryValue;
        }

        void FillShelvesView.IShowContentView.ShowContentPanel()
        {
        }

        void FillShelvesView.IShowContentView.ShowEmptyStatePanel(string explanationText, bool showResetFilterButton)
        {
        }

        void FiltersPanel.IFilterableView.ApplyFilter(bool bRefreshView)
        {
            // The refresh flag is ignored; every filter change updates the list.
            mFillShelvesView.UpdateView(mShelvesList, null);
        }

        bool FiltersPanel.IFilterableView.ApplyDateFilter(DateFilter oldFilter, DateFilter newFilter)
        {
            // Accepts every date filter change.
            return true;
        }

        void ShowShelvesView()
        {
            mRepSpec = Plastic.API.CreateRepository("localhost:8087", "game").GetRepSpec();
            WorkspaceInfo wkInfo = Plastic.API.CreateWorkspace("game_wk", Path.Combine(TempDir, "game_wk"), mRepSpec);
            Shelve(wkInfo, "alice", "menu.txt", "fix the menu");
            Shelve(wkInfo, "bob", "level.txt", "new level");

            Window window = new Window { Width = 600, Height = 400 };
            mFillShelvesView = new FillShelvesView(wkInfo, this, this, this);
            // History and the default query are loaded before Refresh, which reads the query
            // through IGetQueryText.Get.
            mQueryPanel = new QueryPanel(wkInfo, this, ViewType.ShelveQueryView, "find shelves");
            mQueryPanel.ReloadQueryHistory();
            mQueryPanel.LoadDefaultQuery();
            mShelvesList = new ShelvesList(this, mFillShelvesView, new ShelvesViewMenu(this), null,
                new Action<IEnumerable<object>>(mFillShelvesView.ShowContentOrEmptyState), window);
            mFiltersPanel = new FiltersPanel(wkInfo, mRepSpec, FilterableViewType.ShelvesView, this);
            // The progress controls wrap the list's own overlay, so they can only be created after
            // the list exists.
            mProgressControls = new ProgressControlsForViews(mShelvesList.OverlayProgressControl);

            DockPanel content = new DockPanel();
            DockPanel.SetDock(mFiltersPanel, Dock.Top);
            content.Children.Add(mFiltersPanel);
            content.Children.Add(mShelvesList);
            window.Content = content;
            window.Show();

            Refresh();
            // Jobs are pumped until both shelve panels have been built.
            Ui.RunJobsUntil(() => ShownComments().Length == 2);
        }

        static void Shelve(WorkspaceInfo wkInfo, string owner, string fileName, string comment)
        {
            // The file's content is the comment text; the file only needs to exist in the
            // workspace before it is shelved.
            File.WriteAllText(Path.Combine(wkInfo.ClientPath, fileName), comment);
            Store.Open().CreateShelve(wkInfo, owner, new[] { fileName }, comment);
        }

        string[] ShownComments()
        {
            return ShownTexts(COMMENT_TEXT);
        }

        string[] ShownDetails()
        {
            return ShownTexts(DETAILS_TEXT);
        }

        string[] ShownTexts(int textIndex)
        {
            // Inside each ShelvePanel, text block 1 holds the comment and text block 2 the owner
            // details, as the constants below record.
            return Ui.Descendants<ShelvePanel>(mShelvesList)
                .Select(panel => Ui.Descendants<TextBlock>(panel)[textIndex].Text)
                .ToArray();
        }

        RepositorySpec mRepSpec;
        FillShelvesView mFillShelvesView;
        QueryPanel mQueryPanel;
        ShelvesList mShelvesList;
        FiltersPanel mFiltersPanel;
        ProgressControlsForViews mProgressControls;

        const int COMMENT_TEXT = 1;
        const int DETAILS_TEXT = 2;
    }
}
