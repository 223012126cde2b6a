// Stand-in for the AppUiFramework UI toolkit: shows the links of a help text in a text editor and runs an action when one is clicked.
using System;
using System.Collections.Generic;

using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.TextFormatting;
using AvaloniaEdit.Rendering;

using PlasticGui.Help;

namespace AppUiFramework.Help
{
    public class HelpMarkupElementGenerator : VisualLineElementGenerator
    {
        public HelpMarkupElementGenerator(
            List<HelpLink> links, List<HelpFormattedBlock> formattedBlocks, Action<string> onLinkClicked)
        {
            mLinks = links;
            mOnLinkClicked = onLinkClicked;
        }

        public override int GetFirstInterestedOffset(int startOffset)
        {
            HelpLink link = FindLinkFrom(startOffset);
            return link == null ? -1 : link.Offset;
        }

        public override VisualLineElement ConstructElement(int offset)
        {
            HelpLink link = FindLinkFrom(offset);

            if (link == null || link.Offset != offset)
                return null;

            return new LinkElement(CurrentContext.VisualLine, link, mOnLinkClicked);
        }

        HelpLink FindLinkFrom(int offset)
        {
            foreach (HelpLink link in mLinks)
            {
                if (link.Offset >= offset)
                    return link;
            }

            return null;
        }

        class LinkElement : VisualLineText
        {
            internal LinkElement(VisualLine parentVisualLine, HelpLink link, Action<string> onLinkClicked)
                : base(parentVisualLine, link.Length)
            {
                mLink = link;
                mOnLinkClicked = onLinkClicked;
            }

            public override TextRun CreateTextRun(int startVisualColumn, ITextRunConstructionContext context)
            {
                TextRunProperties.SetForegroundBrush(context.TextView.LinkTextForegroundBrush);
                TextRunProperties.SetTextDecorations(TextDecorations.Underline);
                return base.CreateTextRun(startVisualColumn, context);
            }

            protected override void OnQueryCursor(PointerEventArgs e)
            {
                if (e.Source is InputElement element)
                    element.Cursor = new Cursor(StandardCursorType.Hand);

                e.Handled = true;
            }

            protected override void OnPointerPressed(PointerPressedEventArgs e)
            {
                mOnLinkClicked(mLink.Link);
                e.Handled = true;
            }

            readonly HelpLink mLink;
            readonly Action<string> mOnLinkClicked;
        }

        readonly List<HelpLink> mLinks;
        readonly Action<string> mOnLinkClicked;
    }
}
