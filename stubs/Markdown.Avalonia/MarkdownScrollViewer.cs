// Stand-in for Markdown.Avalonia (served only for Avalonia 12): shows Markdown as its text, with its links clickable.
using System;
using System.Text.RegularExpressions;
using System.Windows.Input;

using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Media;
using Avalonia.Styling;

namespace Markdown.Avalonia
{
    public interface IMarkdownEngine
    {
        Control Transform(string markdown);
    }

    public interface IMarkdownEngine2 : IMarkdownEngine
    {
        ICommand HyperlinkCommand { get; set; }
    }

    public class MarkdownScrollViewer : ScrollViewer
    {
        public string Markdown
        {
            set { Content = mEngine.Transform(value ?? string.Empty); }
        }

        public IStyle MarkdownStyle
        {
            set
            {
                Styles.Clear();
                Styles.Add(value);
            }
        }

        public IMarkdownEngine Engine { get { return mEngine; } }

        protected override Type StyleKeyOverride { get { return typeof(ScrollViewer); } }

        readonly TextEngine mEngine = new TextEngine();
    }

    class TextEngine : IMarkdownEngine2
    {
        public ICommand HyperlinkCommand { get; set; }

        /// <summary>
        /// Unlike Markdown.Avalonia, which renders headings, emphasis, lists and code as formatted
        /// controls, this engine keeps all markup as literal text and only turns [text](url) links
        /// into buttons that run HyperlinkCommand.
        /// </summary>
        public Control Transform(string markdown)
        {
            SelectableTextBlock result = new SelectableTextBlock();
            result.TextWrapping = TextWrapping.Wrap;

            int position = 0;
            foreach (Match link in mLinkRegex.Matches(markdown))
            {
                result.Inlines.Add(new Run(markdown.Substring(position, link.Index - position)));
                result.Inlines.Add(BuildLink(link.Groups[1].Value, link.Groups[2].Value));
                position = link.Index + link.Length;
            }

            result.Inlines.Add(new Run(markdown.Substring(position)));
            return result;
        }

        InlineUIContainer BuildLink(string text, string url)
        {
            Button button = new Button();
            button.Content = text;
            button.Classes.Add("markdownLink");
            button.Command = HyperlinkCommand;
            button.CommandParameter = url;
            return new InlineUIContainer(button);
        }

        static readonly Regex mLinkRegex = new Regex(@"\[([^\]]+)\]\(([^\)]+)\)");
    }
}
