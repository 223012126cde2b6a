/*
 * Shows a centered error state: an error image at a fixed height of 65 above a centered multiline
 * text block. The children are built once in the constructor, and afterwards only the text
 * changes, set through SetErrorText and read back through Error.
 */
using Avalonia.Controls;
using Avalonia.Layout;

using AppUiFramework;


namespace PlasticAvalonia.WorkspaceWindow.Views
{
    internal class ErrorPanel : StackPanel
    {
        internal string Error { get { return mErrorText.Text; } }

        internal ErrorPanel()
        {
            BuildComponents();
        }

        public void SetErrorText(string explanationText)
        {
            mErrorText.Text = explanationText;
        }

        void BuildComponents()
        {
            VerticalAlignment = VerticalAlignment.Center;
            HorizontalAlignment = HorizontalAlignment.Center;

            Image emptyStateImage = ControlBuilder.Images.CreateImage(PlasticImages.GetImage(PlasticImages.Name.ErrorState));
            emptyStateImage.Height = EMPTY_STATE_IMAGE_HEIGHT;

            // Multiline, with a margin of 15 on every side and centered alignment, so long
            // messages wrap beneath the image.
            mErrorText = ControlBuilder.TextBlocks.CreateMultilineTextBlock(string.Empty);
            mErrorText.Margin = new Avalonia.Thickness(15);
            mErrorText.TextAlignment = Avalonia.Media.TextAlignment.Center;

            ((Avalonia.Collections.AvaloniaList<Control>)Children).Add(emptyStateImage);
            ((Avalonia.Collections.AvaloniaList<Control>)Children).Add(mErrorText);
        }

        TextBlock mErrorText;
        const int EMPTY_STATE_IMAGE_HEIGHT = 65;
    }
}
