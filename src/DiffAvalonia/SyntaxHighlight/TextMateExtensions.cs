/*
 * Sets up TextMate syntax highlighting for AvaloniaEdit editors. InstallTextMate builds the
 * registry with Light+ or Dark+ to match the current app theme. SetLanguage then picks a grammar
 * for the language, and OnAppThemeChanged reloads the theme later. Both cast the installation's
 * RegistryOptions back to RegistryOptions, so they expect an installation made with that type, as
 * InstallTextMate does.
 */
using AppUiFramework.Theme;
using AvaloniaEdit;
using AvaloniaEdit.TextMate;
using TextMateSharp.Grammars;
using XDiffGui.Options;
using static AppUiFramework.Theme.AppTheme;

namespace DiffAvalonia.SyntaxHighlight
    {
    internal static class TextMateExtensions
    {
        internal static void SetLanguage(this TextMate.Installation textMateInstallation, XDiffGui.Options.Language language)
        {
            var registryOptions = (RegistryOptions)textMateInstallation.RegistryOptions;

            // A single-line document over 3000 characters is given no grammar instead of the one
            // for its language.
            if (IsMinifiedDocument(textMateInstallation.EditorModel))
            {
                textMateInstallation.SetGrammar(null);
            }   
            else
            {
                var languageId = TextMateLanguageId.Get(language);
                textMateInstallation.SetGrammar(registryOptions.GetScopeByLanguageId(languageId));
            }
        }

        internal static TextMate.Installation InstallTextMate(this TextEditor editor)
        {
            var themeName = AppTheme.CurrentTheme == AppTheme.Name.Light ? ThemeName.LightPlus : ThemeName.DarkPlus;
            return AvaloniaEdit.TextMate.TextMate.InstallTextMate(editor, new RegistryOptions(themeName), false);
        }
           
        internal static void OnAppThemeChanged(this TextMate.Installation textMateInstallation, AppTheme.Name appTheme)
        {
            var themeName = appTheme == AppTheme.Name.Light ? ThemeName.LightPlus : ThemeName.DarkPlus;
            var registryOptions = (RegistryOptions)textMateInstallation.RegistryOptions;
            textMateInstallation.SetTheme(registryOptions.LoadTheme(themeName));
        }

        private static bool IsMinifiedDocument(TextEditorModel textEditorModel)
        {
            // With no model, the document is not treated as minified, so the language grammar is
            // applied.
            if (textEditorModel == null)
                return false;

            // Both tests must hold: a line of exactly 3000 characters, or two long lines, still
            // count as normal text.
            return textEditorModel.GetNumberOfLines() == 1
                && textEditorModel.GetLineLength(0) > 3000;
        }
    }
}
