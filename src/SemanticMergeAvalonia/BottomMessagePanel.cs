/*
 * Bottom status strip of the window: a fixed-height dock panel with a separator and an explanation
 * text that falls back to a localized help message whenever no explanation is given. A
 * right-aligned update status text is added only on the first call to SetUpdateStatus, so the
 * panel has no such text until then.
 */
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Theme;
using Codice.CM.SemanticMerge.Gui;
using static Codice.CM.SemanticMerge.Gui.SemanticLocalization;

namespace SemanticMergeAvalonia
{
    internal class BottomMessagePanel : DockPanel
    {
        internal BottomMessagePanel()
        {
            // Must run before CleanMessage, which writes into the explanation label created here.
            BuildComponents();

            CleanMessage();
        }

        internal void SetExplanation(string explanation)
        {
            // Null or empty input restores the default help text rather than leaving the label
            // blank.
            if (string.IsNullOrEmpty(explanation))
                CleanMessage();
            else
                mExplanationLabel.Text = explanation;
        }

        internal void SetUpdateStatus(string status)
        {
            // Created lazily and appended after the existing children; later calls only replace
            // its text.
            if (mUpdateStatusLabel == null)
            {
                mUpdateStatusLabel = BuildUpdateStatusLabel();
                Children.Add(mUpdateStatusLabel);
            }

            mUpdateStatusLabel.Text = status;
        }

        void CleanMessage()
        {
            mExplanationLabel.Text = GetString(SemanticLocalization.Name.HelpStatusMessage);
        }

        void BuildComponents()
        {
            // Fixed at MESSAGE_PANEL_HEIGHT, 26 units, so the strip does not grow with its
            // content.
            Height = MESSAGE_PANEL_HEIGHT;

            mExplanationLabel = BuildExplanationLabel();

            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.BackgroundQuaternary);

            this.AddChildren(
                Separators.CreateHorizontalSeparator(),
                null,
                mExplanationLabel,
                null,
                null);
        }

        TextBlock BuildExplanationLabel()
        {
            TextBlock result = TextBlocks.CreateTextBlock();

            result.Margin = result.Margin = AppUiFramework.ControlBuilder.Margin.DefaultHorizontal * 2;
            result.VerticalAlignment = VerticalAlignment.Center;
            result.HorizontalAlignment = HorizontalAlignment.Left;
            result.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.ForegroundPrimary);

            return result;
        }

        TextBlock BuildUpdateStatusLabel()
        {
            TextBlock result = TextBlocks.CreateTextBlock();

            result.Margin = AppUiFramework.ControlBuilder.Margin.DefaultHorizontal * 2;
            result.VerticalAlignment = VerticalAlignment.Center;
            result.HorizontalAlignment = HorizontalAlignment.Right;
            result.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.ForegroundPrimary);

            return result;
        }

        const double MESSAGE_PANEL_HEIGHT = 26;

        TextBlock mExplanationLabel;
        TextBlock mUpdateStatusLabel;
    }
}
