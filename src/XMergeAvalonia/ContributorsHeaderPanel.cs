/*
 * Shows a horizontal row of three contributor headers: source, base and destination. Each header
 * has a lettered color tag, a bold title, a description and an information button. The constructor
 * builds the headers and then colors them from the color configuration, so the header fields exist
 * before SetupHeadersColors uses them. SetNames fills in the localized titles and descriptions.
 * SetProperties formats each symbolic name with MergeSpecFormatter and attaches a new flyout to
 * each info button. Until those two calls run, titles are empty and the info buttons open nothing.
 */
using System.Text;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.CM.Client.Differences.Graphic;
using MergetoolGui.Merge;
using MergetoolGui;

using AppUiFramework;
using AppUiFramework.Theme;

namespace XMergeAvalonia
{
    internal class ContributorsHeaderPanel : StackPanel
    {
        /// <summary>
        /// The headers are exposed as plain Controls, so callers can place or measure them but
        /// cannot change their text or color.
        /// </summary>
        internal Control SrcHeader { get { return mSrcHeader; } }
        internal Control BaseHeader { get { return mBaseHeader; } }
        internal Control DstHeader { get { return mDstHeader; } }

        internal ContributorsHeaderPanel()
        {
            BuildComponents();

            // Must follow BuildComponents, which assigns the header fields it colors.
            SetupHeadersColors();
        }

        internal void SetNames()
        {
            SetHeaderContent(
                mSrcHeader,
                MergetoolLocalization.GetString(MergetoolLocalization.Name.SourceHeaderLabel),
                MergetoolLocalization.GetString(MergetoolLocalization.Name.SourceHeaderDescription));

            SetHeaderContent(
                mBaseHeader,
                MergetoolLocalization.GetString(MergetoolLocalization.Name.BaseHeaderLabel),
                MergetoolLocalization.GetString(MergetoolLocalization.Name.BaseHeaderDescription));

            SetHeaderContent(
                mDstHeader,
                MergetoolLocalization.GetString(MergetoolLocalization.Name.DstHeaderLabel),
                MergetoolLocalization.GetString(MergetoolLocalization.Name.DstHeaderDescription));
        }

        /// <summary>
        /// Each call replaces all three flyouts; earlier content is not kept.
        /// </summary>
        internal void SetProperties(
            string srcSymbolicName,
            string baseSymbolicName,
            string dstSymbolicName,
            string srcProperties,
            string baseProperties,
            string dstProperties)
        {
            // Each symbolic name goes through MergeSpecFormatter before it appears as the first
            // text in its flyout.
            string srcBrStName =
                MergeSpecFormatter.GetContributorSpec(srcSymbolicName);
            string baseBrStName =
                MergeSpecFormatter.GetContributorSpec(baseSymbolicName);
            string dstBrStName =
                MergeSpecFormatter.GetContributorSpec(dstSymbolicName);

            SetProperties(mSrcHeader, srcBrStName, srcProperties);
            SetProperties(mBaseHeader, baseBrStName, baseProperties);
            SetProperties(mDstHeader, dstBrStName, dstProperties);
        }

        /// <summary>
        /// Thin helpers that forward to the matching ContributorHeader methods.
        /// </summary>
        void SetHeaderContent(
            ContributorHeader textBlock,
            string name,
            string description)
        {
            textBlock.SetText(name, description);
        }

        void SetProperties(
            ContributorHeader textBlock,
            string symbolicName,
            string properties)
        {
            textBlock.SetProperties(symbolicName, properties);
        }

        void SetupHeadersColors()
        {
            mSrcHeader.SetColor(ColorConfiguration.Value.DefaultSourceColor);
            mBaseHeader.SetColor(ColorConfiguration.Value.DefaultBaseColor);
            mDstHeader.SetColor(ColorConfiguration.Value.DefatultDestinationColor);
        }


        void BuildComponents()
        {
            this.Orientation = Orientation.Horizontal;
            // Uses 50 units of horizontal spacing between the three headers.
            this.Spacing = 50;

            // The letter given to each header is the text shown in its color tag.
            mSrcHeader = new ContributorHeader("S");
            mBaseHeader = new ContributorHeader("B");
            mDstHeader = new ContributorHeader("D");

            this.Children.Add(mSrcHeader);
            this.Children.Add(mBaseHeader);
            this.Children.Add(mDstHeader);
        }

        /// <summary>
        /// Assigned only in BuildComponents.
        /// </summary>
        ContributorHeader mSrcHeader;
        ContributorHeader mBaseHeader;
        ContributorHeader mDstHeader;

        /// <summary>
        /// A single header with its children laid out left to right in a fixed 40-unit height:
        /// color tag, title, description, then info button.
        /// </summary>
        class ContributorHeader : StackPanel
        {
            private TextBlock mTitleLabel;
            private TextBlock mDescriptionLabel;

            private Button mInfoButton;

            private ContributorColorTag mColorTag;

            internal ContributorHeader(string colorTagText)
            {
                // Clipping cuts off long titles or descriptions at the header's bounds.
                this.ClipToBounds = true;
                BuildComponents(colorTagText);
            }

            internal void SetText(string name, string description)
            {
                mTitleLabel.Text = name;
                mDescriptionLabel.Text = description;
            }

            internal void SetProperties(string symbolicName, string properties)
            {
                // Replaces any previous flyout rather than updating it.
                mInfoButton.Flyout = CreateInfoFlyout(symbolicName, properties);
            }

            internal void SetColor(ArgbColor color)
            {
                mColorTag.SetColor(color);
            }

            void BuildComponents(string colorTagText)
            {
                this.Orientation = Orientation.Horizontal;

                this.Height = 40f;

                mTitleLabel = ControlBuilder.TextBlocks.CreateTextBlock(string.Empty);
                mTitleLabel.VerticalAlignment = VerticalAlignment.Center;

                mTitleLabel.FontWeight = FontWeight.Bold;
                mTitleLabel.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.MediumBigger);

                mTitleLabel.Margin = new Thickness(3, 0, 0, 0);

                mDescriptionLabel = ControlBuilder.TextBlocks.CreateTextBlock(string.Empty);
                // The description uses a themed secondary foreground to set it apart from the bold
                // title.
                mDescriptionLabel.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.PickableTextForeground);
                mDescriptionLabel.VerticalAlignment = VerticalAlignment.Center;

                mDescriptionLabel.Margin = new Thickness(5, 1, 0, 0);

                mColorTag = new ContributorColorTag(colorTagText);
                mColorTag.Margin = new Thickness(8, 5, 5, 5);
                mColorTag.VerticalAlignment = VerticalAlignment.Center;

                mInfoButton = CreateContributorInfoButton();

                this.Children.Add(mColorTag);
                this.Children.Add(mTitleLabel);
                this.Children.Add(mDescriptionLabel);
                this.Children.Add(mInfoButton);
            }

            static Button CreateContributorInfoButton()
            {
                // A flat button holding a 14-unit information image tinted with the theme's
                // selection brush.
                Button result = ControlBuilder.Buttons.CreateFlatButton();

                result.MinHeight = 20;
                result.Margin = new Thickness(2, 3, 0, 0);

                Image image =
                    ControlBuilder.Images.CreateImage(
                        PlasticImages.GetImage(
                            PlasticImages.Name.Information,
                            ThemeBrushes.Name.TextSelectionBackground),
                        14);

                result.Content = image;
                return result;
            }

            /// <summary>
            /// The tooltip argument is the formatted spec. With empty or null properties the flyout
            /// shows only that spec. Otherwise the two AppendLine calls end the spec line and add a
            /// blank line, so "X" with "a=1" shows as "X", a blank line, then "a=1".
            /// </summary>
            static FlyoutBase CreateInfoFlyout(string tooltip, string properties)
            {
                var result = new Flyout();
                result.Placement = PlacementMode.BottomEdgeAlignedLeft;

                var builder = new StringBuilder();

                builder.Append(tooltip);

                if (!string.IsNullOrEmpty(properties))
                {
                    builder.AppendLine();
                    builder.AppendLine();
                    builder.Append(properties);
                }

                // A selectable monospace text box is used so the user can copy the spec and
                // properties.
                TextBox propertiesTextBox =
                    ControlBuilder.TextBoxes.CreateSelectableLabel(builder.ToString());
                propertiesTextBox.FontFamily = ThemeFontFamilies.GetFontFamily(ThemeFontFamilies.Name.Monospace);

                propertiesTextBox.Padding = new Thickness(12);

                result.Content = propertiesTextBox;

                return result;
            }
        }
    }
}
