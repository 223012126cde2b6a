/*
 * Shows a centered message taken from BigFileDisplayData with a single button below it. Clicking
 * the button notifies the listener through an exception-catching click wrapper. The button shows a
 * calculate-diffs label when bIsDiff is true and a download label otherwise, and callers can
 * enable or disable it. Dispose detaches the click handler attached at construction.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Codice.CM.Client.Differences;

using PlasticGui;
using XDiffGui;

namespace PlasticAvalonia.Diff
{
    internal class BigFileMessagePanel : Panel
    {
        internal BigFileMessagePanel(IBigFilePanelListener listener, bool bIsDiff)
        {
            mListener = listener;

            BuildComponents(bIsDiff);
        }

        /// <summary>
        /// Only the message text changes; the button label set at construction stays.
        /// </summary>
        internal void UpdateDisplayData(BigFileDisplayData displayData)
        {
            mMessageLabel.Text = displayData.Message;
        }

        internal void Enable()
        {
            mCalculateButton.IsEnabled = true;
        }

        internal void Disable()
        {
            mCalculateButton.IsEnabled = false;
        }

        /// <summary>
        /// Uses the same handler method that was passed to SetClickEvent in BuildComponents.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mCalculateButton, CalculateButton_Click);
        }

        void CalculateButton_Click(object sender, RoutedEventArgs e)
        {
            mListener.OnCalculateDifferencesButtonClick();
        }

        void BuildComponents(bool bIsDiff)
        {
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.EmptyState_Background);

            StackPanel infoArea = new StackPanel();
            infoArea.VerticalAlignment = VerticalAlignment.Center;
            infoArea.HorizontalAlignment = HorizontalAlignment.Center;
            infoArea.Margin = new Thickness(MESSAGE_PANEL_MARGIN);

            // Starts empty; the text arrives later through UpdateDisplayData.
            mMessageLabel = TextBlocks.CreateMultilineTextBlock(string.Empty);
            mMessageLabel.TextAlignment = TextAlignment.Center;

            // bIsDiff only chooses between the two localized labels; the listener callback is the
            // same in both cases.
            mCalculateButton = Buttons.CreateButton(PlasticLocalization.GetString(bIsDiff ?
                PlasticLocalization.Name.ButtonCalculateDiffs :
                PlasticLocalization.Name.DownloadButton));
            mCalculateButton.HorizontalAlignment = HorizontalAlignment.Center;
            mCalculateButton.Margin = new Thickness(0, 15, 0, 0);
            mCalculateButton.MinWidth = CALCULATE_BUTTON_MIN_WIDTH;

            // Registered through the catcher rather than with Click +=, so Dispose can detach it
            // with UnsetClickEvent.
            mEventExceptionsCatcher.SetClickEvent(
                mCalculateButton, CalculateButton_Click);

            infoArea.Children.Add(mMessageLabel);
            infoArea.Children.Add(mCalculateButton);

            Children.Add(infoArea);
        }

        TextBlock mMessageLabel;
        Button mCalculateButton;

        readonly IBigFilePanelListener mListener;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        const double MESSAGE_PANEL_MARGIN = 20;
        const double CALCULATE_BUTTON_MIN_WIDTH = 150;
    }
}
