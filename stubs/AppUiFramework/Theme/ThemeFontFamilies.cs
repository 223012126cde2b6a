// Stand-in for the AppUiFramework UI toolkit: the theme's font families, monospaced for code, and fonts chosen by name.
using Avalonia.Media;

namespace AppUiFramework.Theme
{
    public static class ThemeFontFamilies
    {
        public enum Name
        {
            CODE,
            CodeEditor,
            CodeFont,
            Developer,
            Label,
            Monospace,
            MonospaceFontFamily,
            Monospaced,
            PT_Mono,
            TextBox,
            TextEditor,
            TextLight,
            Two
        }

        public static FontFamily GetFontFamily(Name name)
        {
            if (name == Name.Label || name == Name.TextBox || name == Name.TextLight || name == Name.Two)
                return FontFamily.Default;

            return new FontFamily(MONOSPACE_FONTS);
        }

        public static FontFamily GetFromName(string fontName, Name defaultName)
        {
            if (string.IsNullOrEmpty(fontName))
                return GetFontFamily(defaultName);

            return new FontFamily(fontName);
        }

        const string MONOSPACE_FONTS = "PT Mono, DejaVu Sans Mono, Consolas, Menlo, monospace";
    }
}
