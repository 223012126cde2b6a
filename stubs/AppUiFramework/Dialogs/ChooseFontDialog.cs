// Stand-in for the AppUiFramework UI toolkit: a dialog that lists the installed font families and returns the one chosen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;

using AppUiFramework.Exceptions;

using PlasticGui;

namespace AppUiFramework.Dialogs
{
    public class ChooseFontDialog : PlasticDialog
    {
        public static async Task<string> ChooseFontAsync(
            Window parentWindow, FontFamily currentFont, FontFamily defaultFont, bool bOnlyMonospaced)
        {
            ChooseFontDialog dialog = new ChooseFontDialog(currentFont, defaultFont, bOnlyMonospaced);

            try
            {
                DialogResult result = await dialog.ShowDialog<DialogResult>(parentWindow);

                return result == DialogResult.Ok ? dialog.mFontsList.SelectedItem as string : null;
            }
            finally
            {
                dialog.Dispose();
            }
        }

        ChooseFontDialog(FontFamily currentFont, FontFamily defaultFont, bool bOnlyMonospaced)
        {
            Title = PlasticLocalization.GetString(PlasticLocalization.Name.ChangeFontContextMenuOption);
            Width = DIALOG_WIDTH;

            mDefaultFont = defaultFont;

            BuildComponents(GetFontNames(bOnlyMonospaced));

            mFontsList.SelectedItem = currentFont.Name;
        }

        void Dispose()
        {
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(mFontsList.Selection, FontsList_SelectionChanged);
            mEventExceptionsCatcher.UnsetClickEvent(mOkButton, OkButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDefaultButton, DefaultButton_Click);
        }

        void FontsList_SelectionChanged(object sender, EventArgs e)
        {
            string fontName = mFontsList.SelectedItem as string;

            mOkButton.IsEnabled = fontName != null;

            if (fontName != null)
                mPreview.FontFamily = new FontFamily(fontName);
        }

        void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close(DialogResult.Ok);
        }

        void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        void DefaultButton_Click(object sender, RoutedEventArgs e)
        {
            mFontsList.SelectedItem = mDefaultFont.Name;
        }

        static List<string> GetFontNames(bool bOnlyMonospaced)
        {
            return FontManager.Current.SystemFonts
                .Where(font => !bOnlyMonospaced || IsMonospaced(font))
                .Select(font => font.Name)
                .Distinct()
                .OrderBy(name => name, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
        }

        static bool IsMonospaced(FontFamily font)
        {
            return FontManager.Current.TryGetGlyphTypeface(new Typeface(font), out IGlyphTypeface glyphTypeface)
                && glyphTypeface.Metrics.IsFixedPitch;
        }

        void BuildComponents(List<string> fontNames)
        {
            mFontsList = new Avalonia.Controls.ListBox();
            mFontsList.ItemsSource = fontNames;
            mFontsList.Height = FONTS_LIST_HEIGHT;
            mEventExceptionsCatcher.SetSelectionChangedEvent(mFontsList.Selection, FontsList_SelectionChanged);

            mPreview = ControlBuilder.TextBlocks.CreateTextBlock(PREVIEW_TEXT);
            mPreview.Margin = ControlBuilder.Margin.DefaultTop;

            AddComponents(mFontsList, mPreview);

            mOkButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ButtonOk));
            mOkButton.IsDefault = true;
            mOkButton.IsEnabled = false;
            mEventExceptionsCatcher.SetClickEvent(mOkButton, OkButton_Click);

            mCancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ButtonCancel));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Click);

            mDefaultButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CodeEditorRestoreDefaultButton));
            mEventExceptionsCatcher.SetClickEvent(mDefaultButton, DefaultButton_Click);

            AddButtons(mOkButton, mCancelButton, mDefaultButton);
        }

        Avalonia.Controls.ListBox mFontsList;
        TextBlock mPreview;
        Button mOkButton;
        Button mCancelButton;
        Button mDefaultButton;

        readonly FontFamily mDefaultFont;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        const double DIALOG_WIDTH = 450;
        const double FONTS_LIST_HEIGHT = 250;
        const string PREVIEW_TEXT = "AaBbCc 0123 {}[]() iIlL1 oO0";
    }
}
