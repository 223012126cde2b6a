/*
 * Builds expanders that stretch horizontally, start expanded and have a bold text block as their
 * header. SetHeaderText can also be called later on an existing expander to replace its header.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework.ControlBuilder;

namespace PlasticAvalonia.Ui
{
    internal static class DetailsSectionExpander
    {
        internal static Expander Build(string headerText, Control content)
        {
            Expander result = new Expander();
            result.HorizontalAlignment = HorizontalAlignment.Stretch;
            result.IsExpanded = true;
            result.Content = content;

            SetHeaderText(result, headerText);
            return result;
        }

        internal static void SetHeaderText(Expander expander, string headerText)
        {
            // A new text block is made on each call and replaces whatever header was there.
            TextBlock header = TextBlocks.CreateTextBlock(headerText);
            header.FontWeight = FontWeight.Bold;

            expander.Header = header;
        }
    }
}
