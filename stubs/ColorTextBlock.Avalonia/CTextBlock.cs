// Stand-in for ColorTextBlock.Avalonia (part of Markdown.Avalonia, served only for Avalonia 12): a text block of plain text.
using Avalonia.Controls;

namespace ColorTextBlock.Avalonia
{
    public class CTextBlock : TextBlock
    {
        public string Content
        {
            get { return Text; }
            set { Text = value; }
        }
    }
}
