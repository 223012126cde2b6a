/*
 * Maps an attribute name to one color from a fixed palette, so the same name always gets the same
 * color. GetIndex sums the character codes and reduces the sum modulo one less than the palette
 * size; null or empty text gives index 0.
 */
using Avalonia.Media;

namespace PlasticAvalonia.Ui
{
    internal static class AttributeColor
    {
        internal static Color FromAttributeName(string attributeName)
        {
            int colorIndex = GetIndex(attributeName, mColors.Length);

            // Falls back to the first color if the index is out of range, such as a negative
            // remainder from a sum that wraps past int.MaxValue on very long text.
            if (colorIndex < 0 || colorIndex > mColors.Length - 1)
                return mColors[0];

            return mColors[colorIndex];
        }

        static int GetIndex(string text, int colorsLength)
        {
            if (string.IsNullOrEmpty(text))
                return 0;

            int returnValue = 0;
            foreach (char letter in text)
            {
                returnValue += letter;
            }
            // Example with the 15 colors: "ab" sums to 97 + 98 = 195, and 195 % 14 = 13.
            return returnValue % (colorsLength - 1);
        }

        static readonly Color[] mColors = new Color[]
        {
            Color.FromRgb(200, 108, 0),
            Color.FromRgb(77, 112, 238),
            Color.FromRgb(148, 77, 238),
            Color.FromRgb(0, 164, 200),
            Color.FromRgb(170, 77, 155),
            Color.FromRgb(59, 59, 59),
            Color.FromRgb(156, 156, 156),
            Color.FromRgb(214, 92, 138),
            Color.FromRgb(92, 142, 214),
            Color.FromRgb(108, 95, 214),
            Color.FromRgb(200, 92, 108),
            Color.FromRgb(92, 155, 138),
            Color.FromRgb(138, 108, 92),
            Color.FromRgb(108, 138, 92),
            Color.FromRgb(92, 108, 138),
        };
    }
}
