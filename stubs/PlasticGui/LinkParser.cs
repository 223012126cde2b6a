// Stand-in for PlasticGui's link parser: a text with one link written as [text](action), split in its parts.
namespace PlasticGui
{
    public class LinkText
    {
        public string PlainText { get; set; }
        public string LinkAction { get; set; }
        public int LinkPosition { get; set; }
        public int LinkLength { get; set; }
    }

    public static class LinkParser
    {
        public static LinkText ParseString(string text)
        {
            int start = text.IndexOf('[');
            int middle = start < 0 ? -1 : text.IndexOf("](", start, System.StringComparison.Ordinal);
            int end = middle < 0 ? -1 : text.IndexOf(')', middle);

            if (end < 0)
                return new LinkText { PlainText = text, LinkAction = string.Empty, LinkPosition = text.Length };

            string linkText = text.Substring(start + 1, middle - start - 1);

            return new LinkText
            {
                PlainText = text.Substring(0, start) + linkText + text.Substring(end + 1),
                LinkAction = text.Substring(middle + 2, end - middle - 2),
                LinkPosition = start,
                LinkLength = linkText.Length
            };
        }
    }
}
