using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Dialogs.Options
{
    /// <summary>
    /// Helpers for the pending-changes options dialog that stack a checkbox above its description
    /// and indent a block by a fixed 25 pixels.
    /// </summary>
    internal static class PendingChangesOptionsControlBuilder
    {
        internal const int INDENT_WIDTH = 25;

        const int VERTICAL_SPACING = 10;

        internal static Panel CreateIndentedArea(
            CheckBox checkBox,
            TextBlock textBlock)
        {
            // The indent is a left margin of INDENT_WIDTH on the whole stack, so the checkbox and
            // its text shift together.
            Panel result = CreateNonIndentedArea(checkBox, textBlock);
            result.Margin = new Thickness(INDENT_WIDTH, 0, 0, 0);
            return result;
        }

        internal static Panel CreateNonIndentedArea(
            CheckBox checkBox,
            TextBlock textBlock)
        {
            StackPanel result = new StackPanel();
            result.Children.Add(checkBox);
            result.Children.Add(textBlock);
            return result;
        }

        internal static TextBlock CreateMultilineIndentedTextBlock(string text)
        {
            TextBlock result = ControlBuilder.TextBlocks.CreateMultilineTextDescriptorBlock(text);
            // Left indent of 25 and a bottom margin of 10 separate this text from the next option.
            result.Margin = new Thickness(INDENT_WIDTH, 0, 0, VERTICAL_SPACING);
            return result;
        }

        internal static CheckBox CreateDemiBoldCheckBox(string text)
        {
            CheckBox result = ControlBuilder.Checkboxes.CreateCheckBox(text);
            result.FontWeight = FontWeight.DemiBold;
            return result;
        }
    }
}
