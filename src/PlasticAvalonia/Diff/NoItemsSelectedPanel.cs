/*
 * Shows an empty-state picture with a message saying nothing is selected to diff, with wording
 * chosen for the history view or the general case, centred in the available space. A close button
 * is added in the top-right corner only when a diff viewer container is given, and clicking it
 * asks the container to hide the diff viewer. Dispose unhooks that click handler.
 */
using System;
using static PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.DiffPanel;
using Avalonia.Controls;
using Avalonia.Interactivity;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using PlasticGui;

namespace PlasticAvalonia.Diff
{
    internal class NoItemsSelectedPanel : Grid
    {
        internal NoItemsSelectedPanel(
            bool forHistoryView,
            IDiffViewerContainer diffViewerContainer = null)
        {
            mDiffViewerContainer = diffViewerContainer;
            BuildComponents(forHistoryView, diffViewerContainer != null);
        }

        internal Button CloseButton
        {
            get { return mCloseButton; }
        }

        /// <summary>
        /// Only the handler added in BuildComponents needs removing; with no close button nothing
        /// was registered.
        /// </summary>
        internal void Dispose()
        {
            if (mCloseButton != null)
                mEventExceptionsCatcher.UnsetClickEvent(
                    mCloseButton, CloseButton_Click);
        }

        void CloseButton_Click(object sender, System.EventArgs args)
        {
            if (mDiffViewerContainer == null)
                return;

            mDiffViewerContainer.SetDiffViewerVisible(false, true);
        }

        /// <summary>
        /// true selects the history-view prompt to select entries, false the generic no-items text.
        /// </summary>
        static PlasticLocalization.Name BuildDescription(bool forHistoryView)
        {
            if (forHistoryView)
                return PlasticLocalization.Name.SelectEntriesToDisplayDiffs;

            return PlasticLocalization.Name.NoItemsSelectedToDiff;
        }

        void BuildComponents(bool forHistoryView, bool bShowCloseButton)
        {
            // Star, auto and star widths give the middle column only its content's width and split
            // the rest equally, which centres the content horizontally; the inner grid's rows do
            // the same vertically.
            ColumnDefinition leftColumn = new ColumnDefinition();
            ColumnDefinition centerColumn = new ColumnDefinition();
            ColumnDefinition rightColumn = new ColumnDefinition();

            leftColumn.Width = new GridLength(1, GridUnitType.Star);
            centerColumn.Width = GridLength.Auto;
            rightColumn.Width = new GridLength(1, GridUnitType.Star);

            ColumnDefinitions.Add(leftColumn);
            ColumnDefinitions.Add(centerColumn);
            ColumnDefinitions.Add(rightColumn);

            Grid innerContent = new Grid();

            Grid.SetRow(innerContent, 0);
            // Column 1 is the auto-sized middle column; the outer grid defines no rows, so row 0
            // is its only row.
            Grid.SetColumn(innerContent, 1);

            RowDefinition topRow = new RowDefinition();
            RowDefinition middleRow = new RowDefinition();
            RowDefinition bottomRow = new RowDefinition();

            topRow.Height = new GridLength(1, GridUnitType.Star);
            middleRow.Height = GridLength.Auto;
            bottomRow.Height = new GridLength(1, GridUnitType.Star);

            innerContent.RowDefinitions.Add(topRow);
            innerContent.RowDefinitions.Add(middleRow);
            innerContent.RowDefinitions.Add(bottomRow);

            StackPanel stackPanel = new StackPanel();

            stackPanel.Orientation = Avalonia.Layout.Orientation.Vertical;

            Grid.SetRow(stackPanel, 1);
            // Row 1 is the auto-height middle row of the inner grid.
            Grid.SetColumn(stackPanel, 0);

            // The Viewbox scales the empty-state image to a fixed 192 by 192 box whatever the
            // image's own size.
            Viewbox viewbox = new Viewbox();

            viewbox.Width = IMAGE_WIDTH;
            viewbox.Height = IMAGE_HEIGHT;

            viewbox.Child = Images.CreateImage(
                AppUiFramework.PlasticImages.GetImage(
                    AppUiFramework.PlasticImages.Name.EmptyState));

            TextBlock textBlock = TextBlocks.CreateEmptyStateMessage(
                PlasticLocalization.GetString(
                    BuildDescription(forHistoryView)));

            stackPanel.Children.Add(viewbox);
            stackPanel.Children.Add(textBlock);

            innerContent.Children.Add(stackPanel);

            this.Children.Add(innerContent);

            // Without a container there is nothing to hide, so the panel ends here with
            // CloseButton left null.
            if (!bShowCloseButton)
                return;

            mCloseButton = Buttons.CreateSmallFlatButton(
                AppUiFramework.PlasticImages.GetImage(
                    AppUiFramework.PlasticImages.Name.Cancel_16),
                PlasticLocalization.GetString(PlasticLocalization.Name.Close));

            mCloseButton.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right;
            mCloseButton.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Top;
            mCloseButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultTopRight;

            // Placed in the right-hand star column and aligned to its top-right, so it sits in the
            // panel corner without shifting the centred content.
            Grid.SetColumn(mCloseButton, 2);
            Grid.SetRow(mCloseButton, 0);

            this.mEventExceptionsCatcher.SetClickEvent(
               mCloseButton, CloseButton_Click);

            this.Children.Add(mCloseButton);
        }

        Button mCloseButton;

        readonly IDiffViewerContainer mDiffViewerContainer;

        readonly EventExceptionsCatcher mEventExceptionsCatcher
           = new EventExceptionsCatcher();

        const double IMAGE_WIDTH = 192;
        const double IMAGE_HEIGHT = 192;
    }
}
