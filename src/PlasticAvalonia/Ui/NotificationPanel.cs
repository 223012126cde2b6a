/*
 * A horizontal strip of icon, text and button that stays hidden until one of the Show methods
 * fills it. It has two looks: a notification style with a 40×40 image, semibold text and wide
 * margins, and an info style with a 16×16 severity icon and narrow margins. Each style method
 * rewrites every style property it touches, so switching styles leaves nothing of the previous
 * look in those properties. The button carries one click handler at a time: each new handler
 * replaces the previous one, and Dispose detaches the last one.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Interactivity;

using AppUiFramework;
using AppUiFramework.Theme;


namespace PlasticAvalonia.Ui
{
    internal class NotificationPanel : StackPanel
    {
        internal Button Button { get { return mButton; } }
        internal string Text { get { return mTextBlock.Text; } }

        internal NotificationPanel()
        {
            // Starts hidden; Show later keeps it hidden while the text is still empty.
            IsVisible = false;

            BuildComponents();
        }

        internal void ShowNotification(
            IImage image,
            string text,
            string buttonText,
            EventHandler<RoutedEventArgs> button_Click)
        {
            // The style is applied before the content, and ShowTextWithButton makes the panel
            // visible last.
            SetNotificationStyle();

            mImage.Source = image;

            ShowTextWithButton(text, buttonText, button_Click);
        }

        internal void ShowInfo(
            string text,
            string buttonText,
            EventHandler<RoutedEventArgs> button_Click)
        {
            SetInfoStyle();

            mImage.Source = GetImageSource(MessageSeverity.Information);

            ShowTextWithButton(text, buttonText, button_Click);
        }

        /// <summary>
        /// Hides the button but keeps mButton_Click, so a later ShowTextWithButton or Dispose still
        /// detaches that handler.
        /// </summary>
        internal void ShowInfo(
            string text,
            MessageSeverity severity)
        {
            SetInfoStyle();

            mImage.Source = GetImageSource(severity);
            mTextBlock.Text = text;
            mButton.IsVisible = false;

            IsVisible = true;
        }

        internal void Show()
        {
            // Re-displays only existing text: right after construction the text is empty, so the
            // panel stays hidden.
            IsVisible = !string.IsNullOrEmpty(mTextBlock.Text);
        }

        internal void Hide()
        {
            IsVisible = false;
        }

        internal void Dispose()
        {
            if (mButton_Click != null)
                mButton.Click -= mButton_Click;
        }

        void ShowTextWithButton(
            string text,
            string buttonText,
            EventHandler<RoutedEventArgs> button_Click)
        {
            mTextBlock.Text = text;
            mButton.Content = buttonText;

            // Removing the old handler first stops handlers from piling up; otherwise a click
            // after three calls would run all three.
            if (mButton_Click != null)
                mButton.Click -= mButton_Click;

            // If button_Click is null, += does nothing and mButton_Click becomes null, so nothing
            // is detached later.
            mButton.Click += button_Click;
            mButton_Click = button_Click;

            // Enabled and shown again on every call, whatever state an earlier call or handler
            // left the button in.
            mButton.IsEnabled = true;
            mButton.IsVisible = true;

            IsVisible = true;
        }

        void SetNotificationStyle()
        {
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.NotificationBackground);

            mImage.Width = 40;
            mImage.Height = 40;
            // Thickness(20, 0) puts 20 on the left and right and none above or below.
            mImage.Margin = new Thickness(LARGE_MARGIN, 0);

            mTextBlock.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.NotificationText);
            mTextBlock.FontWeight = FontWeight.SemiBold;
            mTextBlock.Margin = new Thickness(0);

            ControlBuilder.Buttons.SetTextAltBrushForeground(mButton);
            mButton.BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.NotificationText);
            mButton.Margin = new Thickness(LARGE_MARGIN, 0);
        }

        void SetInfoStyle()
        {
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.InfoNotificationBackground);

            mImage.Width = 16;
            mImage.Height = 16;
            mImage.Margin = new Thickness(SMALL_MARGIN, 0);

            mTextBlock.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.InfoNotificationText);
            mTextBlock.FontWeight = FontWeight.Normal;
            // Right margin is SMALL_MARGIN * 2 = 16, leaving room between the text and the button.
            mTextBlock.Margin = new Thickness(0, 0, SMALL_MARGIN * 2, 0);

            ControlBuilder.Buttons.UnsetTextAltBrushForeground(mButton);
            mButton.BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.ButtonBorder);
            mButton.Margin = new Thickness(SMALL_MARGIN, 0);
        }

        /// <summary>
        /// Any severity without a case returns a null image, so no icon is shown.
        /// </summary>
        static IImage GetImageSource(MessageSeverity severity)
        {
            switch (severity)
            {
                case MessageSeverity.Information:
                    return AppUiFramework.PlasticImages.GetImage(AppUiFramework.PlasticImages.Name.Info_16x16);
                case MessageSeverity.Warning:
                    return AppUiFramework.PlasticImages.GetImage(AppUiFramework.PlasticImages.Name.Warning_16x16);
                case MessageSeverity.Error:
                    return AppUiFramework.PlasticImages.GetImage(AppUiFramework.PlasticImages.Name.Error_16x16);
            }

            return null;
        }

        void BuildComponents()
        {
            Orientation = Avalonia.Layout.Orientation.Horizontal;
            // The strip has a fixed height of 28, and the button below is at least 18 tall, which
            // fits inside it.
            Height = NOTIFICATION_HEIGHT;

            mImage = new Image();
            mImage.VerticalAlignment = VerticalAlignment.Center;

            mTextBlock = ControlBuilder.TextBlocks.CreateTextBlock();
            mTextBlock.VerticalAlignment = VerticalAlignment.Center;
            mTextBlock.TextAlignment = TextAlignment.Center;

            // Created with empty content; the caption is set each time ShowTextWithButton runs.
            mButton = ControlBuilder.Buttons.CreateButton(string.Empty);
            mButton.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.MEDIUM);
            mButton.VerticalAlignment = VerticalAlignment.Center;
            mButton.Background = Brushes.Transparent;
            mButton.Padding = new Thickness(SMALL_MARGIN, 0);

            const int BUTTON_HEIGHT = 18;
            mButton.MinHeight = BUTTON_HEIGHT;

            Children.Add(mImage);
            Children.Add(mTextBlock);
            Children.Add(mButton);
        }

        internal enum MessageSeverity
        {
            Information,
            Warning,
            Error
        }

        Image mImage;
        TextBlock mTextBlock;
        Button mButton;
        EventHandler<RoutedEventArgs> mButton_Click;

        private const int LARGE_MARGIN = 20;
        private const int SMALL_MARGIN = 8;
        private const int NOTIFICATION_HEIGHT = 28;
    }
}
