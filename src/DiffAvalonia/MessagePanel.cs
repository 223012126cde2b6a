/*
 * Shows a themed info banner with a multiline message and hides it whenever the message is null or
 * empty. HandleMessage is the only place that sets both the text and the visibility.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

using AppUiFramework.Theme;

namespace DiffAvalonia
{
    internal class MessagePanel : Border
    {
        internal string Message { get { return mMessageText.Text; } }

        internal MessagePanel()
        {
            // BuildComponents must run first, because HandleMessage writes to mMessageText, which
            // is null until it is built. The empty message then starts the panel hidden.
            BuildComponents();
            HandleMessage(string.Empty);
        }

        internal void HandleMessage(string message)
        {
            mMessageText.Text = message;
            IsVisible = !string.IsNullOrEmpty(message);
        }

        void BuildComponents()
        {
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.InfoNotificationBackground);
            Padding = new Thickness(8, 4);

            mMessageText = ControlBuilder.TextBlocks.CreateMultilineTextBlock(string.Empty);
            mMessageText.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.InfoNotificationText);

            Child = mMessageText;
        }

        TextBlock mMessageText;
    }
}
