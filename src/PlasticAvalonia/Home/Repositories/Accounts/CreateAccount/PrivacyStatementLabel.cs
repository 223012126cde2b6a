/*
 * Creates the small privacy-statement line for account creation. It builds a MultiLinkLabel from
 * localized before and after texts and a privacy-policy link, then restyles the label's own text
 * blocks and link buttons so they match.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using AppUiFramework.Controls;
using AppUiFramework.Theme;
using PlasticGui;

namespace PlasticAvalonia.Home.Repositories.Accounts.CreateAccount
{
    internal class PrivacyStatementLabel
    {
        public const string TERMS_OF_SERVICE_URL = "https://vendor.example/legal/terms-of-service";
        public const string PRIVACY_POLICY_URL = "https://vendor.example/legal/privacy-policy";

        internal static Control Create()
        {
            MultiLinkLabel multiLinkLabel = new MultiLinkLabel(
                PlasticLocalization.GetString(PlasticLocalization.Name.PrivacyStatementBeforeLabel),
                PlasticLocalization.GetString(PlasticLocalization.Name.PrivacyStatementAfterLabel),
                UnityUrl.DevOps.GetPrivacyPolicy());

            // Styling has to run after construction because it walks the TextBlocks and Buttons
            // collections that the label builds.
            SetLinkLabelStyle(multiLinkLabel);

            return multiLinkLabel;
        }

        static void SetLinkLabelStyle(
            MultiLinkLabel multiLinkLabel)
        {
            // Text blocks and link buttons both use the small font and top alignment, so mixed
            // text and links line up along the top edge; only the right margins differ, 2 for text
            // and 3 for links.
            foreach (TextBlock textBlock in multiLinkLabel.TextBlocks)
            {
                textBlock.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.Active);
                textBlock.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Small);
                textBlock.VerticalAlignment = VerticalAlignment.Top;
                textBlock.Margin = new Thickness(0, 0, 2, 0);
            }

            foreach (Button linkButton in multiLinkLabel.Buttons)
            {
                linkButton.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Small);
                linkButton.VerticalAlignment = VerticalAlignment.Top;
                linkButton.VerticalContentAlignment = VerticalAlignment.Top;
                linkButton.Margin = new Thickness(0, 0, 3, 0);
            }
        }
    }
}
