/*
 * Builds the top bar of the history list: a filters panel for user and branch filters, plus a text
 * filter entry tied to the history table and view. The bar starts disabled and is enabled only
 * once UpdateData supplies the users, branches, current user, working branch and workspace UI
 * configuration. Dispose releases both the text entry and the filters panel.
 */
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.ControlBuilder;

using Codice.Client.BaseCommands.LayoutFilters;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Configuration;
using PlasticGui.WorkspaceWindow.Filters;

using PlasticAvalonia.WorkspaceWindow.Views.Filters;

namespace PlasticAvalonia.WorkspaceWindow.Views.History.List
{
    internal class ToolbarPanel : DockPanel
    {
        internal FiltersPanel FiltersPanel { get { return mFiltersPanel; } }

        internal ToolbarPanel(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            IFilterableTable historyTable,
            FiltersPanel.IFilterableView filterableView,
            Control historyView)
        {
            // Both children come back as out parameters so the readonly fields can be assigned,
            // which C# allows only during construction.
            BuildComponents(
                wkInfo, repSpec, historyTable, filterableView, historyView,
                out mFiltersPanel, out mFilterEntry);
        }

        internal void Dispose()
        {
            mFilterEntry.Dispose();
            mFiltersPanel.Dispose();
        }

        /// <summary>
        /// The configuration is handed to the filters panel before SetData and LoadConfiguration
        /// run. The bar is enabled only after LoadConfiguration returns.
        /// </summary>
        internal void UpdateData(
            List<UserFilterModel> users,
            UserFilterModel currentUser,
            List<BranchFilterModel> models,
            BranchFilterModel workingBranch,
            WorkspaceUIConfiguration config)
        {
            mFiltersPanel.SetWorkspaceUIConfiguration(config);

            mFiltersPanel.SetData(users, currentUser, models, workingBranch, null);
            mFiltersPanel.LoadConfiguration();
            IsEnabled = true;
        }

        void BuildComponents(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            IFilterableTable historyTable,
            FiltersPanel.IFilterableView filterableView,
            Control historyView,
            out FiltersPanel filtersPanel,
            out FilterEntry filterEntry)
        {
            DockPanelExtensions.AddChildren(
                this,
                null,
                null,
                BuildContentPanel(
                    wkInfo, repSpec,
                    historyTable, filterableView, historyView,
                    out filtersPanel, out filterEntry),
                null,
                Separators.CreateHorizontalSeparator(),
                DockPanelChildrenOrder.Default);
        }

        Control BuildContentPanel(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            IFilterableTable historyTable,
            FiltersPanel.IFilterableView filterableView,
            Control historyView,
            out FiltersPanel filtersPanel,
            out FilterEntry filterEntry)
        {
            // Disables the whole bar, text entry included, until UpdateData runs.
            IsEnabled = false;

            filtersPanel = new FiltersPanel(
                wkInfo, repSpec,
                FilterableViewType.RevisionHistory,
                filterableView);

            // The text entry filters historyTable and also receives historyView. Its watermark
            // shows the default filter hint.
            filterEntry = new FilterEntry(historyTable, historyView);
            filterEntry.Watermark = PlasticLocalization.GetString(PlasticLocalization.Name.FilterComboDefaultWatermark);
            filterEntry.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;

            var result = new DockPanel();
            result.Margin = new Thickness(5, 5, 0, 5);

            DockPanelExtensions.AddChildren(
                result,
                null, null, filtersPanel, filterEntry, null,
                DockPanelChildrenOrder.Default);

            return result;
        }

        readonly FiltersPanel mFiltersPanel;
        readonly FilterEntry mFilterEntry;
    }
}
