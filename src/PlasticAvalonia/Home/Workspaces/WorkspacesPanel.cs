/*
 * Lays out the workspaces view as a three-column grid: the workspace list on the left, a 1-pixel
 * splitter, and a bordered details area on the right. One WorkspaceMenuOperations and one
 * WorkspacesViewMenu are built and given to both the list container and the details panel. Refresh
 * requests, window activation and SetSelection all reload the list through LoadWorkspaces, passing
 * a workspace to select or null. The list calls back through IShowDetails to swap the details
 * content.
 */
using Avalonia.Controls;
using Avalonia.Layout;

using AppUiFramework;

using Codice.Client.Common.WebApi;
using Codice.CM.Common;

using PlasticAvalonia.Home.Repositories;
using PlasticAvalonia.Home.Repositories.Details;
using PlasticAvalonia.Ui;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Home.Workspaces;
using static PlasticGui.WorkspaceWindow.Home.Workspaces.WorkspaceOperations;

namespace PlasticAvalonia.Home.Workspaces
{
    public class WorkspacesPanel : Grid
        , WorkspacesListPanel.IShowDetails
        , IWorkspacesRefreshableView
        , IRefreshableView
    {
        internal WorkspacesListContainerPanel
            WorkspacesListContainerPanel
        {
            get { return mWorkspacesListContainerPanel; }
        }

        internal WorkspacesPanel(
            Window window,
            IOpenWorkspace openWorkspace,
            IPlasticWebRestApi restApi,
            IDeleteWorkspacesListener deleteWorkspacesListener,
            PlasticFlavor plasticFlavor,
            IProgressControls progressControls,
            NotifyStatusBar notifyStatusBar)
        {
            // plasticFlavor goes to the menu operations here, and its IsGluon result becomes a
            // flag for the list container below.
            WorkspaceMenuOperations workspaceMenuOperations = new WorkspaceMenuOperations(
                window, restApi, this, progressControls,
                openWorkspace, null, deleteWorkspacesListener,
                plasticFlavor);

            BuildComponents(
                window, restApi, progressControls, openWorkspace,
                workspaceMenuOperations,
                new WorkspacesViewMenu(workspaceMenuOperations),
                notifyStatusBar,
                plasticFlavor.IsGluon(),
                out mDetailsPanel,
                out mWorkspacesDetailsPanel,
                out mWorkspacesListContainerPanel);
        }

        internal void SetKeyboardFocusToFirstControl()
        {
            mWorkspacesListContainerPanel.FocusSelectedItem();
        }

        internal void SetSelection(WorkspaceInfo wkInfo)
        {
            mWorkspacesListContainerPanel.LoadWorkspaces(wkInfo);
        }

        /// <summary>
        /// Passes null, so the reload asks for no particular workspace.
        /// </summary>
        internal void OnPlasticWindowActivated()
        {
            mWorkspacesListContainerPanel.LoadWorkspaces(null);
        }

        internal void Dispose()
        {
            mWorkspacesDetailsPanel.Dispose();
            mWorkspacesListContainerPanel.Dispose();
        }

        /// <summary>
        /// Detaches the details panel without disposing it, so ShowWorkspaceDetails can put the
        /// same instance back.
        /// </summary>
        void WorkspacesListPanel.IShowDetails.CleanDetails()
        {
            mDetailsPanel.Child = null;
        }

        void WorkspacesListPanel.IShowDetails.ShowWorkspaceDetails(
            WorkspaceGuiEntry workspace)
        {
            // Reattaches the single details panel before loading, because CleanDetails may have
            // removed it.
            mDetailsPanel.Child = mWorkspacesDetailsPanel;

            mWorkspacesDetailsPanel.LoadViewForWorkspace(workspace);
        }

        void IWorkspacesRefreshableView.RefreshAndSelect(WorkspaceInfo wkInfo)
        {
            mWorkspacesListContainerPanel.LoadWorkspaces(wkInfo);
        }

        void IRefreshableView.Refresh()
        {
            mWorkspacesListContainerPanel.LoadWorkspaces(null);
        }

        void BuildComponents(
            Window window,
            IPlasticWebRestApi restApi,
            IProgressControls progressControls,
            IOpenWorkspace openWorkspace,
            WorkspaceMenuOperations workspaceMenuOperations,
            WorkspacesViewMenu workspacesViewMenu,
            NotifyStatusBar notifyStatusBar,
            bool bIsGluon,
            out Border detailsPanel,
            out WorkspaceDetailsPanel workspacesDetailsPanel,
            out WorkspacesListContainerPanel workspacesListContainerPanel)
        {
            Margin = new Avalonia.Thickness(40, 20);

            // Example: with 1001 px available, the splitter takes 1 and the stars split 1000 as
            // 370 and 630. Since 370 is below MASTER_COLUMN_MIN_WIDTH, the first column is held at
            // 374 and the details column takes the rest.
            ColumnDefinition firstColumDefinition =
                new ColumnDefinition(0.37, Avalonia.Controls.GridUnitType.Star);

            ColumnDefinition splitterColumnDefinition =
                new ColumnDefinition(1, Avalonia.Controls.GridUnitType.Pixel);

            ColumnDefinition secondColumDefinition =
                new ColumnDefinition(0.63, Avalonia.Controls.GridUnitType.Star);

            firstColumDefinition.MinWidth = MASTER_COLUMN_MIN_WIDTH;
            secondColumDefinition.MinWidth = DETAILS_COLUMN_MIN_WIDTH;

            ColumnDefinitions.Add(firstColumDefinition);
            ColumnDefinitions.Add(splitterColumnDefinition);
            ColumnDefinitions.Add(secondColumDefinition);

            GridSplitter splitter = AppUiFramework.ControlBuilder.Splitters.CreateVerticalSplitter();
            splitter.BorderThickness = new Avalonia.Thickness(0);

            detailsPanel = AppUiFramework.ControlBuilder.Borders.
                CreateBorder(null, new Avalonia.Thickness(1));

            detailsPanel.CornerRadius = AppUiFramework.Theme.ThemeCornerRadius.GetCornerRadius(
                AppUiFramework.Theme.ThemeCornerRadius.Name.Medium);

            workspacesDetailsPanel = new WorkspaceDetailsPanel(
                workspaceMenuOperations,
                workspacesViewMenu,
                notifyStatusBar);

            // The out parameter refers to the mWorkspacesDetailsPanel field itself, so the field
            // already holds the panel created just above.
            detailsPanel.Child = mWorkspacesDetailsPanel;

            workspacesListContainerPanel = new WorkspacesListContainerPanel(
                window, restApi, workspaceMenuOperations, workspacesViewMenu,
                progressControls, openWorkspace, this, bIsGluon);

            // Column indices must match the order of ColumnDefinitions: 0 for the list, 1 for the
            // splitter, 2 for the details.
            Grid.SetColumn(workspacesListContainerPanel, 0);
            Grid.SetColumn(splitter, 1);
            Grid.SetColumn(detailsPanel, 2);

            Children.Add(workspacesListContainerPanel);
            Children.Add(splitter);
            Children.Add(detailsPanel);
        }

        readonly Border mDetailsPanel;
        readonly WorkspaceDetailsPanel mWorkspacesDetailsPanel;
        readonly WorkspacesListContainerPanel mWorkspacesListContainerPanel;

        /// <summary>
        /// Minimum widths for the list and details columns; when space is short they override the
        /// star proportions.
        /// </summary>
        const int MASTER_COLUMN_MIN_WIDTH = 374;
        const int DETAILS_COLUMN_MIN_WIDTH = 400;
    }
}
