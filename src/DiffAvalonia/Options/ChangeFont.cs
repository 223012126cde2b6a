/*
 * Opens the font chooser seeded with the configured editor font, using PT Mono as the fallback
 * family. If a font is picked, it is applied to the code editor, then stored in the GUI
 * configuration and saved. Because the method is async void, any exception is caught and handed to
 * ExceptionsHandler rather than escaping to the caller.
 */
using System;

using Avalonia.Controls;

using AppUiFramework.Theme;
using AppUiFramework.Dialogs;

using Codice.Client.Common.Threading;

using PlasticAvalonia.Preferences.CodeEditor;

using PlasticGui;

namespace DiffAvalonia.Options
{
    static class ChangeFont
    {
        internal static async void Async(Window parentWindow)
        {
            try
            {
                string selectedFont = await ChooseFontDialog.ChooseFontAsync(
                    parentWindow,
                    ThemeFontFamilies.GetFromName(
                        PlasticGuiConfig.Get().Configuration.TextEditorFontFamily,
                        ThemeFontFamilies.Name.PT_Mono),
                    ThemeFontFamilies.GetFontFamily(ThemeFontFamilies.Name.PT_Mono),
                    true);

                // An empty or null result means nothing was chosen, so the settings are left
                // untouched.
                if (string.IsNullOrEmpty(selectedFont))
                    return;

                CodeEditorSettingsUpdater.ChangeFontFamily(selectedFont);
                PlasticGuiConfig.Get().Configuration.TextEditorFontFamily = selectedFont;
                PlasticGuiConfig.Get().Save();
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }
    }
}
