// Stand-in for the application helpers: the installed font families, ordered by name.
using System.Collections.Generic;
using System.Linq;

using Avalonia.Media;

namespace CodiceApp
{
    public static class GetInstalledFontFamilies
    {
        public static IEnumerable<FontFamily> OrderedByName(bool includeDefault)
        {
            IEnumerable<FontFamily> installed = FontManager.Current.SystemFonts
                .Where(font => !string.IsNullOrEmpty(font.Name));

            if (includeDefault)
                installed = installed.Prepend(FontManager.Current.DefaultFontFamily);

            return installed
                .GroupBy(font => font.Name)
                .Select(group => group.First())
                .OrderBy(font => font.Name)
                .ToList();
        }
    }
}
