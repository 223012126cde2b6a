/*
 * Builds the visible content for one organization: an icon next to its name text. Both dropdown
 * rows and the combo button use it. A Local organization gets the local workspace icon and a
 * single line showing DisplayName. Any other organization gets an icon chosen by type, with
 * OrganizationName in semibold above DisplayName in the label color. Both long texts are trimmed
 * with an ellipsis and carry a tooltip with the full text. SetSelected later switches only the
 * weight of the name line.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Theme;
using PlasticGui.WorkspaceWindow.Home;

namespace PlasticAvalonia.Home.Repositories.Organizations
{
    internal class OrganizationItemPanel : Border
    {
        internal OrganizationItemPanel(OrganizationInfo organizationInfo)
        {
            BuildComponents(organizationInfo, out mOrganizationNameTextBlock);
        }

        /// <summary>
        /// For non-Local items the name starts semibold, so until this is called with false they
        /// already look selected. The copy OrganizationsComboBox puts on its button never receives
        /// this call.
        /// </summary>
        public void SetSelected(bool isSelected)
        {
            mOrganizationNameTextBlock.FontWeight =
                isSelected ? FontWeight.SemiBold : FontWeight.Normal;
        }

        void BuildComponents(
            OrganizationInfo organizationInfo,
            out TextBlock organizationNameTextBlock)
        {
            // The layout is chosen once, from the type at construction. Nothing rebuilds it
            // afterwards.
            Child =
                organizationInfo.Type == OrganizationInfo.OrganizationType.Local ?
                CreateLocalServerItem(organizationInfo,
                    out organizationNameTextBlock) :
                CreateOrganizationItem(organizationInfo,
                    out organizationNameTextBlock);
        }

        static Panel CreateOrganizationItem(
            OrganizationInfo organization,
            out TextBlock organizationNameTextBlock)
        {
            // Only Enterprise gets the enterprise icon. Every other type that reaches this method
            // gets the cloud icon.
            PlasticImages.Name organizationIconName =
                organization.Type == OrganizationInfo.OrganizationType.Enterprise ?
                PlasticImages.Name.EnterpriseDefaultIcon :
                PlasticImages.Name.CloudDefaultIcon;

            Image organizationIconImage = Images.CreateImage(
                PlasticImages.GetImage(organizationIconName),
                ORGANIZATION_ICON_SIZE);

            organizationIconImage.Margin = new Avalonia.Thickness(5, 0);

            // This is the block SetSelected changes, so it is returned through the out parameter.
            organizationNameTextBlock = TextBlocks.CreateTextBlock(organization.OrganizationName);
            organizationNameTextBlock.VerticalAlignment = VerticalAlignment.Center;
            organizationNameTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            organizationNameTextBlock.FontWeight = FontWeight.SemiBold;

            TextBlock organizationDisplayNameTextBlock =
                TextBlocks.CreateLabelTextBlock(organization.DisplayName);
            organizationDisplayNameTextBlock.VerticalAlignment = VerticalAlignment.Center;
            organizationDisplayNameTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            organizationDisplayNameTextBlock.Foreground =
                ThemeBrushes.GetBrush(ThemeBrushes.Name.LabelForeground);

            StackPanel organizationTextPanel = new StackPanel()
            {
                Orientation = Orientation.Vertical,
                Margin = new Avalonia.Thickness(5, 0, 0, 0)
            };

            // Because both lines may be cut by ellipsis trimming, each tooltip carries its full
            // text.
            ToolTip.SetTip(organizationNameTextBlock, organization.OrganizationName);
            ToolTip.SetTip(organizationDisplayNameTextBlock, organization.DisplayName);
            organizationTextPanel.Children.Add(organizationNameTextBlock);
            organizationTextPanel.Children.Add(organizationDisplayNameTextBlock);

            DockPanel dockPanel = new DockPanel();
            dockPanel.AddChildren(
                null,
                organizationIconImage,
                organizationTextPanel,
                null, null);

            return dockPanel;
        }

        static Panel CreateLocalServerItem(
            OrganizationInfo organization, out TextBlock organizationNameTextBlock)
        {
            Image localServerIconImge = Images.CreateImage(
                PlasticImages.GetImage(PlasticImages.Name.LocalWorkspaceIcon),
                ORGANIZATION_ICON_SIZE);

            localServerIconImge.Margin = new Avalonia.Thickness(5, 0);

            // A Local organization shows DisplayName as its only line. This line is also the one
            // SetSelected changes.
            organizationNameTextBlock = TextBlocks.CreateTextBlock(organization.DisplayName);
            organizationNameTextBlock.VerticalAlignment = VerticalAlignment.Center;
            organizationNameTextBlock.Margin = new Avalonia.Thickness(5, 0, 0, 0);
            organizationNameTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;

            ToolTip.SetTip(organizationNameTextBlock, organization.DisplayName);

            DockPanel dockPanel = new DockPanel();
            dockPanel.AddChildren(
                null, localServerIconImge, organizationNameTextBlock, null, null);

            return dockPanel;
        }

        readonly TextBlock mOrganizationNameTextBlock;

        /// <summary>
        /// The icon size is shared by both layouts.
        /// </summary>
        const double ORGANIZATION_ICON_SIZE = 21;
    }
}
