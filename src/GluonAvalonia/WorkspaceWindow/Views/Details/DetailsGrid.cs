/*
 * Lays out the details view as one column of seven grid rows: four resizable content rows
 * (preview, properties with link, history, comments) with three auto-height splitter rows between
 * them. The constructor stores the five panels and builds the rows from the saved star weights in
 * configData. GetConfigData later reads those weights back from the same row fields so the caller
 * can keep the current proportions. It relies on BuildComponents having created the rows, which
 * the constructor always does.
 */
using Avalonia.Collections;
using Avalonia.Controls;

using GluonAvalonia.WorkspaceWindow.Views.Details.History;
using PlasticAvalonia.WorkspaceWindow.Views.Details.Preview;

using static GluonGui.WorkspaceWindow.Views.Details.DetailsPanelSettings.Data;
using PlasticAvalonia.WorkspaceWindow.Views.Details;
using PlasticGui.WorkspaceWindow.Views.Details;

namespace GluonAvalonia.WorkspaceWindow.Views.Details
{
    internal class DetailsGrid : Grid
    {
        internal DetailsGrid(
            PreviewPanel previewPanel,
            PropertiesPanel propertiesPanel,
            PlasticLinkPanel plasticLinkPanel,
            HistoryPanel historyPanel,
            CommentsPanel commentsPanel,
            PanelsHeightPercent configData)
        {
            mPreviewPanel = previewPanel;
            mPropertiesPanel = propertiesPanel;
            mPlasticLinkPanel = plasticLinkPanel;
            mHistoryPanel = historyPanel;
            mCommentsPanel = commentsPanel;

            // The panel fields must be assigned before this call, because BuildComponents places
            // them into the grid.
            BuildComponents(configData);
        }

        internal PanelsHeightPercent GetConfigData()
        {
            // Returns each content row's Height.Value, which is its star weight and can differ
            // from the configured values once the splitters have resized the rows; the three
            // splitter rows are not included.
            return new PanelsHeightPercent(
                mPreviewRow.Height.Value,
                mPropertiesAndLinkRow.Height.Value,
                mHistoryRow.Height.Value,
                mCommentsRow.Height.Value);
        }

        void BuildComponents(PanelsHeightPercent configData)
        {
            mPreviewRow = new RowDefinition();
            mPropertiesAndLinkRow = new RowDefinition();
            mHistoryRow = new RowDefinition();
            mCommentsRow = new RowDefinition();

            RowDefinition previewSplitterRow = new RowDefinition();
            RowDefinition propertiesAndLinkSplitterRow = new RowDefinition();
            RowDefinition historyRow = new RowDefinition();

            // Star sizing divides the height left over after the auto splitter rows in proportion
            // to the four weights; for example, weights 30, 20, 30, 20 on 500 spare pixels give
            // 150, 100, 150 and 100.
            mPreviewRow.Height = new GridLength(
                configData.PreviewImageHeightPercent,
                GridUnitType.Star);
            mPropertiesAndLinkRow.Height = new GridLength(
                configData.PropertiesHeightPercent,
                GridUnitType.Star);
            mHistoryRow.Height = new GridLength(
                configData.HistoryHeightPercent,
                GridUnitType.Star);
            mCommentsRow.Height = new GridLength(
                configData.CommentsHeightPercent,
                GridUnitType.Star);

            // The minimums stop a panel from being dragged shut; the properties-and-link row needs
            // 60 + 24 = 84 pixels because it hosts two panels.
            mPreviewRow.MinHeight = MIN_ROW_HEIGHT;
            mPropertiesAndLinkRow.MinHeight = MIN_ROW_HEIGHT + 24.0d;
            mHistoryRow.MinHeight = MIN_ROW_HEIGHT;
            mCommentsRow.MinHeight = MIN_ROW_HEIGHT;

            // Auto rows size to the splitter controls, so they take no share of the star space.
            previewSplitterRow.Height = new GridLength(1, GridUnitType.Auto);
            propertiesAndLinkSplitterRow.Height = new GridLength(1, GridUnitType.Auto);
            historyRow.Height = new GridLength(1, GridUnitType.Auto);

            // Insertion order fixes the row indices 0 to 6 that Grid.SetRow uses below: content
            // rows sit at even indices and splitters at 1, 3 and 5, with the local historyRow
            // holding the splitter under the history panel.
            this.RowDefinitions.Add(mPreviewRow);
            this.RowDefinitions.Add(previewSplitterRow);
            this.RowDefinitions.Add(mPropertiesAndLinkRow);
            this.RowDefinitions.Add(propertiesAndLinkSplitterRow);
            this.RowDefinitions.Add(mHistoryRow);
            this.RowDefinitions.Add(historyRow);
            this.RowDefinitions.Add(mCommentsRow);

            mPreviewSplitter = AppUiFramework.ControlBuilder.Splitters.CreateHorizontalSplitter();
            mPropertiesAndLinkSplitter = AppUiFramework.ControlBuilder.Splitters.CreateHorizontalSplitter();
            mHistorySplitter = AppUiFramework.ControlBuilder.Splitters.CreateHorizontalSplitter();

            DockPanel propertiesAndLinkPanel = new DockPanel();

            // The properties and link panels share one row inside a DockPanel, so a single
            // splitter resizes them together.
            propertiesAndLinkPanel.AddChildren(
                null, null, mPropertiesPanel, null, mPlasticLinkPanel);

            // Each index must match the order the rows were added above, so every splitter sits
            // between the two content rows it resizes.
            Grid.SetRow(mPreviewPanel, 0);
            Grid.SetRow(mPreviewSplitter, 1);
            Grid.SetRow(propertiesAndLinkPanel, 2);
            Grid.SetRow(mPropertiesAndLinkSplitter, 3);
            Grid.SetRow(mHistoryPanel, 4);
            Grid.SetRow(mHistorySplitter, 5);
            Grid.SetRow(mCommentsPanel, 6);

            this.Children.Add(mPreviewPanel);
            this.Children.Add(mPreviewSplitter);
            this.Children.Add(propertiesAndLinkPanel);
            this.Children.Add(mPropertiesAndLinkSplitter);
            this.Children.Add(mHistoryPanel);
            this.Children.Add(mHistorySplitter);
            this.Children.Add(mCommentsPanel);
        }

        GridSplitter mPreviewSplitter;
        GridSplitter mPropertiesAndLinkSplitter;
        GridSplitter mHistorySplitter;

        RowDefinition mPreviewRow;
        RowDefinition mPropertiesAndLinkRow;
        RowDefinition mHistoryRow;
        RowDefinition mCommentsRow;

        readonly PreviewPanel mPreviewPanel;
        readonly PropertiesPanel mPropertiesPanel;
        readonly PlasticLinkPanel mPlasticLinkPanel;
        readonly HistoryPanel mHistoryPanel;
        readonly CommentsPanel mCommentsPanel;

        const double MIN_ROW_HEIGHT = 60;
    }
}
