// Stand-in for the AppUiFramework UI toolkit: builds the labels of the UI.
using Avalonia.Controls;
using Avalonia.Media;

using AppUiFramework.Theme;

namespace AppUiFramework.ControlBuilder
{
    public static class TextBlocks
    {
        public static TextBlock CreateTextBlock(string text = null)
        {
            TextBlock result = new TextBlock();
            result.Text = text;
            result.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.LabelsText);
            result.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
            return result;
        }

        public static TextBlock CreateMultilineTextBlock(string text)
        {
            TextBlock result = CreateTextBlock(text);
            result.TextWrapping = TextWrapping.Wrap;
            return result;
        }

        public static TextBlock CreateLabelTextBlock(string text)
        {
            TextBlock result = CreateTextBlock(text);
            result.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.SecondaryText);
            return result;
        }

        public static TextBlock CreateMultilineLabelTextBlock(string text)
        {
            return CreateMultilineTextBlock(text);
        }

        public static TextBlock CreateTextBlockAutoTooltip()
        {
            TextBlock result = CreateTextBlock();
            result.PropertyChanged += (sender, args) =>
            {
                if (args.Property == TextBlock.TextProperty)
                    ToolTip.SetTip(result, result.Text);
            };
            return result;
        }

        public static TextBlock CreateEmptyStateMessage(string text)
        {
            TextBlock result = CreateMultilineTextBlock(text);
            result.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.SecondaryText);
            result.TextAlignment = TextAlignment.Center;
            return result;
        }

        public static TextBlock CreateMultilineTextDescriptorBlock(string text)
        {
            return CreateDescriptionTextBlock(text);
        }

        public static TextBlock CreateDescriptionTextBlock(string text)
        {
            TextBlock result = CreateMultilineTextBlock(text);
            result.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.SecondaryText);
            return result;
        }

        public static void AddDescriptionClass(TextBlock textBlock)
        {
            textBlock.Classes.Add(DESCRIPTION_CLASS);
            textBlock.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.FontSizeSmall);
        }

        public static void AddTextDescriptorClass(TextBlock textBlock)
        {
            textBlock.Classes.Add(TEXT_DESCRIPTOR_CLASS);
            textBlock.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.SecondaryText);
        }

        const string DESCRIPTION_CLASS = "description";
        const string TEXT_DESCRIPTOR_CLASS = "textDescriptor";

        public static TextBlock CreateTitle(string text)
        {
            TextBlock result = CreateTextBlock(text);
            result.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Header1);
            result.FontWeight = FontWeight.SemiBold;
            return result;
        }

        public static SelectableTextBlock CreateSelectableTextBlock()
        {
            SelectableTextBlock result = new SelectableTextBlock();
            result.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.LabelsText);
            result.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
            return result;
        }

        public static SelectableTextBlock CreateSelectableTextBlockAutoTooltip()
        {
            SelectableTextBlock result = CreateSelectableTextBlock();
            result.TextTrimming = TextTrimming.CharacterEllipsis;
            result.PropertyChanged += (sender, args) =>
            {
                if (args.Property == TextBlock.TextProperty)
                    ToolTip.SetTip(result, result.Text);
            };
            return result;
        }

        public static TextBlock CreateBoldTextBlock(string text)
        {
            TextBlock result = CreateTextBlock(text);
            result.FontWeight = FontWeight.Bold;
            return result;
        }

        public static void AddH2Class(TextBlock textBlock)
        {
            textBlock.Classes.Add("h2");
            textBlock.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Big);
        }

        public static void AddH5Class(TextBlock textBlock)
        {
            textBlock.Classes.Add("h5");
            textBlock.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.MEDIUM);
            textBlock.FontWeight = FontWeight.SemiBold;
        }

        public static void AddH4Class(TextBlock textBlock)
        {
            textBlock.Classes.Add("h4");
            textBlock.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.MediumBigger);
            textBlock.FontWeight = FontWeight.SemiBold;
        }
    }
}
