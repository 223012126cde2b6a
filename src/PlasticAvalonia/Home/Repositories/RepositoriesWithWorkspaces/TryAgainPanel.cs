/*
 * Shows a centered error title, the failure message and a retry button, stacked vertically.
 * SetData fills in the message and stores the retry action, and a click invokes that action, so
 * SetData has to run before the button is clicked. The list panel reuses one instance, so each
 * SetData call overwrites the previous message and action. Dispose removes the click handler that
 * BuildComponents attached.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Exceptions;
using PlasticGui;

namespace PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces
{
    internal class TryAgainPanel : StackPanel
    {
        TextBlock mTitleTextBlock;
        TextBlock mDescriptionTextBlock;
        Button mRetryButton;
        Action mRetryAction;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        internal TryAgainPanel()
        {
            BuildComponents();
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mRetryButton, RetryButton_Click);
        }

        internal void SetData(string error, Action retryAction)
        {
            // Replaces any text left from an earlier error.
            mDescriptionTextBlock.Text = error;
            mRetryAction = retryAction;
        }

        void RetryButton_Click(object sender, RoutedEventArgs e)
        {
            mRetryAction.Invoke();
        }

        void BuildComponents()
        {
            mTitleTextBlock = AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock(PlasticLocalization.GetString(PlasticLocalization.Name.RepositoriesList_ErrorMessage));
            mTitleTextBlock.TextWrapping = TextWrapping.Wrap;
            mTitleTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
            mTitleTextBlock.TextAlignment = TextAlignment.Center;
            AppUiFramework.ControlBuilder.TextBlocks.AddH1Class(mTitleTextBlock);

            // Created empty because the message is only known once SetData runs.
            mDescriptionTextBlock = AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock();
            mDescriptionTextBlock.Margin = new Thickness(0, 5);
            mDescriptionTextBlock.TextWrapping = TextWrapping.Wrap;
            mDescriptionTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
            mDescriptionTextBlock.TextAlignment = TextAlignment.Center;

            mRetryButton = AppUiFramework.ControlBuilder.Buttons.CreatePrimaryButton(PlasticLocalization.GetString(PlasticLocalization.Name.Retry));
            mRetryButton.Margin = new Thickness(0, 10);
            mRetryButton.HorizontalAlignment = HorizontalAlignment.Center;
            // Subscribed through the catcher so Dispose can unsubscribe the same handler.
            mEventExceptionsCatcher.SetClickEvent(mRetryButton, RetryButton_Click);

            // The adding order puts the title, message and button from top to bottom.
            Children.Add(mTitleTextBlock);
            Children.Add(mDescriptionTextBlock);
            Children.Add(mRetryButton);
        }
    }
}
