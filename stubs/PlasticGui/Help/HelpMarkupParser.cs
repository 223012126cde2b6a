// Stand-in for PlasticGui's help markup: [text](link) links in a help text, taken out as the text shown and its links.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace PlasticGui.Help
{
    public class HelpLink
    {
        public int Offset;
        public int Length;
        public string Link;
    }

    public class HelpFormattedBlock
    {
    }

    public class HelpData
    {
        public string CleanText;
        public List<HelpLink> Links = new List<HelpLink>();
        public List<HelpFormattedBlock> FormattedBlocks = new List<HelpFormattedBlock>();
    }

    public static class HelpMarkupParser
    {
        public static readonly string CurrentPlatform = System.Environment.OSVersion.Platform.ToString();

        public static HelpData GetHelpDataFromMarkup(string markup, string platform)
        {
            HelpData result = new HelpData();
            StringBuilder text = new StringBuilder();
            int last = 0;

            foreach (Match match in mLinkRegex.Matches(markup))
            {
                text.Append(markup, last, match.Index - last);
                result.Links.Add(new HelpLink
                {
                    Offset = text.Length,
                    Length = match.Groups[1].Length,
                    Link = "link:" + match.Groups[2].Value
                });
                text.Append(match.Groups[1].Value);
                last = match.Index + match.Length;
            }

            text.Append(markup, last, markup.Length - last);
            result.CleanText = text.ToString();
            return result;
        }

        static readonly Regex mLinkRegex = new Regex(@"\[([^\]]+)\]\(([^)\s]+)\)");
    }
}
