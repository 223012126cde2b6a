/*
 * Shows a centered error state for a view that failed to load: a bold title with an error icon, a
 * wrapped message and a retry button, stacked vertically. The owner calls SetError with the
 * failure, which enables retry and puts the exception message in a tooltip on the icon. Pressing
 * retry clears that tooltip, disables the button and asks the view to refresh, so the button stays
 * disabled until the next SetError. Dispose detaches the click handler attached while building.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using PlasticGui;
using PlasticGui.Help;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;

namespace PlasticAvalonia.WorkspaceWindow.BranchesList
{
    internal class ErrorPanel : StackPanel
    {
        internal Border ErrorDetailsPanel { get { return mErrorDetailsPanel; } }
        internal Button RetryButton { get { return mRetryButton; } }

        /// <summary>
        /// The field initializer creates the catcher before the constructor body runs, so it
        /// already exists when BuildComponents registers the retry handler through it.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();

        internal ErrorPanel(IRefreshableView refreshableView)
        {
            mRefreshableView = refreshableView;

            // The controls come back through out parameters because readonly fields can only be
            // assigned inside the constructor.
            BuildComponents(
                out mRetryButton,
                out mErrorDetailsPanel);
        }

        /// <summary>
        /// The owner must call this when the panel is discarded, because the retry handler attached
        /// through the catcher in BuildComponents is removed only here.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mRetryButton, RetryButtonClick);
        }

        internal void SetError(Exception exception)
        {
            // Re-enables the retry that RetryButtonClick turned off. The exception must not be
            // null, because its Message is read.
            mRetryButton.IsEnabled = true;

            ToolTip.SetTip(mErrorDetailsPanel, exception.Message);
        }

        void RetryButtonClick(object sender, RoutedEventArgs e)
        {
            ToolTip.SetTip(mErrorDetailsPanel, null);

            // Disabling before Refresh blocks repeated clicks, and only SetError turns the button
            // back on.
            mRetryButton.IsEnabled = false;
            mRefreshableView.Refresh();
        }

        void BuildComponents(
            out Button retryButton,
            out Border errorDetailsPanel)
        {
            Spacing = 5;
            VerticalAlignment = VerticalAlignment.Center;
            HorizontalAlignment = HorizontalAlignment.Center;
            StackPanel panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 5
            };

            TextBlock errorTextBlock = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.ErrorTitle));

            errorTextBlock.FontWeight = FontWeight.SemiBold;

            Image image = ControlBuilder.Images.CreateImage(
                PlasticImages.GetImage(PlasticImages.Name.ErrorCircle16));

            image.Width = image.Height = 16;

            // A transparent background, unlike no background, makes the border respond to the
            // pointer, and the error tooltip set on it depends on that.
            errorDetailsPanel = new Border
            {
                Child = image,
                Background = Brushes.Transparent
            };

            errorTextBlock.VerticalAlignment = VerticalAlignment.Center;
            errorDetailsPanel.VerticalAlignment = VerticalAlignment.Center;

            panel.Children.Add(errorTextBlock);
            panel.Children.Add(errorDetailsPanel);

            TextBlock messageTextBlock = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.ErrorLoadingData));

            messageTextBlock.TextWrapping = TextWrapping.Wrap;
            messageTextBlock.Margin = ControlBuilder.Margin.DefaultAll * 2;
            messageTextBlock.TextAlignment = TextAlignment.Center;

            ControlBuilder.TextBlocks.AddTextDescriptorClass(messageTextBlock);

            retryButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.Retry));

            retryButton.Margin = ControlBuilder.Margin.DefaultTop * 2;

            panel.HorizontalAlignment = HorizontalAlignment.Center;
            messageTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
            retryButton.HorizontalAlignment = HorizontalAlignment.Center;

            mEventExceptionsCatcher.SetClickEvent(
                retryButton, RetryButtonClick);

            Children.Add(panel);
            Children.Add(messageTextBlock);
            Children.Add(retryButton);
        }

        readonly IRefreshableView mRefreshableView;
        readonly Button mRetryButton;
        readonly Border mErrorDetailsPanel;
    }
}
