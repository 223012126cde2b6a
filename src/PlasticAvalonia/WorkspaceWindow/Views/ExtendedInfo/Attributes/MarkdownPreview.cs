/*
 * Creates MarkdownScrollViewer instances set up the same way for every caller. Each gets a style
 * loaded from an axaml resource in this assembly and, when its engine supports it, a
 * MarkdownLinkCommand for links.
 */
using System;

using Avalonia.Styling;
using Avalonia.Markup.Xaml.Styling;

using Markdown.Avalonia;

namespace PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.Attributes
{
    internal static class MarkdownPreview
    {
        internal static MarkdownScrollViewer Create()
        {
            MarkdownScrollViewer result = new MarkdownScrollViewer();
            result.MarkdownStyle = LoadPreviewStyle();

            // Engines that don't implement IMarkdownEngine2 keep their default link handling.
            if (result.Engine is IMarkdownEngine2 markdownEngine)
                markdownEngine.HyperlinkCommand = new MarkdownLinkCommand();

            return result;
        }

        static IStyle LoadPreviewStyle()
        {
            return new StyleInclude(sAssemblyBaseUri)
            {
                Source = new Uri("/workspacewindow/views/extendedinfo/attributes/MarkdownPreviewStyle.axaml", UriKind.Relative)
            };
        }

        static readonly Uri sAssemblyBaseUri = new Uri(
            "avares://" + typeof(MarkdownPreview).Assembly.GetName().Name);
    }
}
