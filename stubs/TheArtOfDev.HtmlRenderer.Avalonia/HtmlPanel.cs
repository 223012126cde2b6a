// Stand-in for HtmlRenderer.Avalonia, not served for Avalonia 11: HTML shown as its text, tags left out and entities decoded.
using System.Net;
using System.Text.RegularExpressions;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace TheArtOfDev.HtmlRenderer.Avalonia
{
    public class HtmlPanel : Border
    {
        public string Text
        {
            get { return mText; }
            set
            {
                mText = value;
                mTextBlock.Text = WebUtility.HtmlDecode(mTags.Replace(value ?? string.Empty, string.Empty)).Trim();
            }
        }

        public HtmlPanel()
        {
            mTextBlock.TextWrapping = TextWrapping.Wrap;
            mTextBlock.Margin = new Thickness(TEXT_MARGIN);
            Child = mTextBlock;
        }

        string mText;

        readonly TextBlock mTextBlock = new TextBlock();

        static readonly Regex mTags = new Regex("<[^>]*>");

        const double TEXT_MARGIN = 5;
    }
}
