/*
 * Builds a 40-pixel-high horizontal header strip for one merge contributor, adding a color tag, a
 * bold title, a secondary-colored description and an info button from left to right. The
 * constructor builds these children once. Callers then fill them through SetText, SetColor and
 * SetProperties, and any of these can be called again to replace the shown values. SetProperties
 * leaves the button itself alone and replaces its flyout, so a click on the button shows the text
 * from the latest call.
 */
using System.Text;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Theme;

using Codice.CM.Client.Differences.Graphic;

using XMergeAvalonia;

namespace SemanticMergeAvalonia.Merge
{
    internal class ContributorFileHeaderPanel : StackPanel
    {
        /// <summary>
        /// colorTagText goes straight to the color tag; both labels start empty until SetText is
        /// called.
        /// </summary>
        internal ContributorFileHeaderPanel(string colorTagText)
        {
            // Clipping stops children that do not fit the fixed height or the available width from
            // drawing outside the panel.
            ClipToBounds = true;

            BuildComponents(colorTagText);
        }

        internal void SetText(string name, string description)
        {
            mTitleLabel.Text = name;
            mDescriptionLabel.Text = description;
        }

        internal void SetProperties(string symbolicName, string properties)
        {
            // A new flyout is built on every call; this class sets no flyout on the button before
            // the first call.
            mInfoButton.Flyout = CreateInfoFlyout(GetInfoText(symbolicName, properties));
        }

        internal void SetColor(ArgbColor color)
        {
            mColorTag.SetColor(color);
        }

        private void BuildComponents(string colorTagText)
        {
            Orientation = Orientation.Horizontal;
            Height = 40;

            // These four fields are assigned only here, and the constructor calls this method, so
            // they are non-null once construction ends.
            mTitleLabel = TextBlocks.CreateTextBlock(string.Empty);
            mTitleLabel.VerticalAlignment = VerticalAlignment.Center;
            mTitleLabel.FontWeight = FontWeight.Bold;
            mTitleLabel.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Size11);
            mTitleLabel.Margin = new Avalonia.Thickness(3, 0, 0, 0);

            mDescriptionLabel = TextBlocks.CreateTextBlock(string.Empty);
            mDescriptionLabel.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.SecondaryText);
            mDescriptionLabel.VerticalAlignment = VerticalAlignment.Center;
            mDescriptionLabel.Margin = new Avalonia.Thickness(5, 1, 0, 0);

            mColorTag = new ContributorColorTag(colorTagText);
            mColorTag.Margin = new Avalonia.Thickness(8, 5, 5, 5);
            mColorTag.VerticalAlignment = VerticalAlignment.Center;

            mInfoButton = CreateContributorInfoButton();

            // The add order is the on-screen order in the horizontal stack: tag, title,
            // description, then the info button.
            Children.Add(mColorTag);
            Children.Add(mTitleLabel);
            Children.Add(mDescriptionLabel);
            Children.Add(mInfoButton);
        }

        private static Button CreateContributorInfoButton()
        {
            Button result = ControlBuilder.Buttons.CreateFlatButton();
            result.MinHeight = 20;
            result.Margin = new Avalonia.Thickness(2, 3, 0, 0);

            Image buttonImage = ControlBuilder.Images.CreateImage(
                PlasticImages.GetImage(
                    PlasticImages.Name.Info,
                    ThemeBrushes.Name.PrimaryBackground),
                    14);

            result.Content = buttonImage;
            return result;
        }

        private static FlyoutBase CreateInfoFlyout(string info)
        {
            Flyout result = new Flyout();
            result.Placement = PlacementMode.BottomEdgeAlignedLeft;

            // A selectable TextBox lets the user select and copy the info text, and the monospace
            // font gives every character the same width.
            TextBox label = ControlBuilder.TextBoxes.CreateSelectableLabel(info);
            label.FontFamily = ThemeFontFamilies.GetFontFamily(
                ThemeFontFamilies.Name.MonospaceFontFamily);
            label.Padding = new Avalonia.Thickness(12);

            result.Content = label;
            return result;
        }

        /// <summary>
        /// The two AppendLine calls end the tooltip line and leave one blank line, so tooltip "A"
        /// and properties "x=1" give "A", an empty line, then "x=1". When properties is null or
        /// empty, the result is only the tooltip.
        /// </summary>
        private static string GetInfoText(string tooltip, string properties)
        {
            var result = new StringBuilder();

            result.Append(tooltip);

            if (!string.IsNullOrEmpty(properties))
            {
                result.AppendLine();
                result.AppendLine();
                result.Append(properties);
            }

            return result.ToString();
        }

        private TextBlock mTitleLabel;
        private TextBlock mDescriptionLabel;
        private Button mInfoButton;
        private ContributorColorTag mColorTag;
    }
}
