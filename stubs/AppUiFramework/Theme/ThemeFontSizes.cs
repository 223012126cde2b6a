// Stand-in for the AppUiFramework UI toolkit: the theme's font sizes, by what the name says of the size.
using System;

namespace AppUiFramework.Theme
{
    public static class ThemeFontSizes
    {
        public static double GetFontSize(Name name)
        {
            string text = name.ToString();

            if (text.StartsWith("Size"))
                return double.Parse(text.Substring(4));

            if (text.Contains("Header") || text.Contains("Heading") || text.Contains("X2Large"))
                return 20;

            if (text.Contains("Big") || text.Contains("Subtitle") || text.Contains("Title"))
                return 16;

            if (text.Contains("Smaller"))
                return 10;

            if (text.Contains("Small") || text.Contains("Dim"))
                return 11;

            return NORMAL_FONT_SIZE;
        }

        public enum Name
        {
            Big,
            Dim,
            EditableText,
            FontSizeSmall,
            Font_System,
            Header1,
            Heading1,
            LabelNormal,
            M,
            MEDIUM,
            MediumBigger,
            MediumTableRow,
            Normal,
            NormalText,
            Size11,
            Small,
            SmallGreyText,
            SmallText,
            Smaller,
            SmallerFont,
            Subtitle,
            SummarySection,
            Text,
            Title6,
            TrialInfoLink,
            X2Large
        }

        const double NORMAL_FONT_SIZE = 13;
    }
}
