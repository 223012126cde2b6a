// Stand-in for the AppUiFramework UI toolkit: the font of a list that matches a font, else the default one.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Media;

namespace AppUiFramework.Theme.Style
{
    public static class FontFamilyExtensions
    {
        public static FontFamily GetExistingFont(this FontFamily fontFamily, IEnumerable fonts)
        {
            List<FontFamily> fontFamilies = fonts.OfType<FontFamily>().ToList();

            return fontFamilies.FirstOrDefault(font => font.Name == fontFamily.Name)
                ?? fontFamilies.FirstOrDefault(font => font.Name == FontManager.Current.DefaultFontFamily.Name)
                ?? fontFamily;
        }
    }
}
