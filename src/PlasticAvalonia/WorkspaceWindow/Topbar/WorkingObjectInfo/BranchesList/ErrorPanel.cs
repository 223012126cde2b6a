/*
 * Shows a load-failed message with an error icon, an explanatory line and a retry button for the
 * branches list. SetError records a failure by enabling the button and putting the exception
 * message in the icon's tooltip. Clicking retry clears that tooltip, disables the button and asks
 * the refreshable view to reload. The button is only enabled again by the next SetError call, so
 * it cannot be clicked a second time before a new error is reported. The icon holder and the
 * button are also exposed through properties.
 */
using System;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;

using PlasticGui;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework;

namespace PlasticAvalonia.WorkspaceWindow.Topbar.WorkingObjectInfo.BranchesList
{
    internal class ErrorPanel : StackPanel
    {
        /// <summary>
        /// Exposes the icon holder whose tooltip carries the error text, and the retry button, to
        /// code outside the panel.
        /// </summary>
        internal Border ErrorDetailsPanel { get { return mErrorDetailsPanel; } }
        internal Button RetryButton { get { return mRetryButton; } }

        internal ErrorPanel(IRefreshableView refreshableView)
        {
            mRefreshableView = refreshableView;

            BuildComponents(out mRetryButton, out mErrorDetailsPanel);
        }

        internal void Dispose()
        {
            EventExceptionsCatcher.UnsetClickEvent(
                mRetryButton, RetryButtonClick,
                mEventsTranslator);
        }

        /// <summary>
        /// exception must be non-null, because its Message is read directly.
        /// </summary>
        internal void SetError(Exception exception)
        {
            mRetryButton.IsEnabled = true;
            ToolTip.SetTip(mErrorDetailsPanel, exception.Message);
        }

        void RetryButtonClick(object sender, RoutedEventArgs e)
        {
            // The old message is cleared first so a stale error is not shown while the reload
            // runs.
            ToolTip.SetTip(mErrorDetailsPanel, null);
            mRetryButton.IsEnabled = false;

            mRefreshableView.Refresh();
        }

        void BuildComponents(out Button retryButton, out Border errorDetailsPanel)
        {
            Spacing = 5;
            VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;

            StackPanel loadErrorPanel = new StackPanel();
            loadErrorPanel.Orientation = Avalonia.Layout.Orientation.Horizontal;
            loadErrorPanel.Spacing = 5;

            TextBlock loadFailedTextBlock = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.BrowseListLoadFailedLabel));
            loadFailedTextBlock.FontWeight = Avalonia.Media.FontWeight.SemiBold;

            Image errorImage = Images.CreateImage(PlasticImages.GetImage(PlasticImages.Name.StatusError));
            errorImage.Width = errorImage.Height = 16;

            // The Border wraps the icon so the tooltip attaches to it. Its Transparent background,
            // unlike a null one, makes the whole border area take part in pointer hit testing.
            errorDetailsPanel = new Border();
            errorDetailsPanel.Child = errorImage;
            errorDetailsPanel.Background = Brushes.Transparent;

            loadFailedTextBlock.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
            errorDetailsPanel.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;

            loadErrorPanel.Children.Add(loadFailedTextBlock);
            loadErrorPanel.Children.Add(errorDetailsPanel);

            TextBlock errorLoadingText = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.BranchesErrorLoadingDetails));
            errorLoadingText.TextWrapping = TextWrapping.Wrap;
            // Wrapping, centered alignment and doubled margins keep a long explanatory line inside
            // the panel width.
            errorLoadingText.Margin = AppUiFramework.ControlBuilder.Margin.DefaultAll * 2;
            errorLoadingText.TextAlignment = Avalonia.Media.TextAlignment.Center;
            TextBlocks.AddTextDescriptorClass(errorLoadingText);

            retryButton = Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.RetryButton));

            retryButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop * 2;

            loadErrorPanel.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;
            errorLoadingText.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;
            retryButton.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;

            EventExceptionsCatcher.SetClickEvent(
                retryButton, RetryButtonClick,
                mEventsTranslator);

            Children.Add(loadErrorPanel);
            Children.Add(errorLoadingText);
            Children.Add(retryButton);
        }

        readonly IRefreshableView mRefreshableView;

        readonly Button mRetryButton;
        readonly Border mErrorDetailsPanel;

        /// <summary>
        /// Created during field initialization, before the constructor runs BuildComponents, and
        /// reused by Dispose to unregister the same handler.
        /// </summary>
        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();
    }
}
