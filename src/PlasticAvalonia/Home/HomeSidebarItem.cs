/*
 * Builds a horizontal sidebar entry that shows a single home-view icon at 22 pixels and keeps the
 * ViewType it was created for, so the sidebar can map an entry back to its view.
 */
using Avalonia.Layout;

using AppUiFramework;

using PlasticGui;

namespace PlasticAvalonia.Home
{
    internal class HomeSidebarItem : Avalonia.Controls.StackPanel
    {
        internal ViewType ViewType { get { return mViewType; } }

        internal HomeSidebarItem(ViewType viewType, AppUiFramework.PlasticImages.Name icon)
        {
            mViewType = viewType;

            BuildComponents(icon);
        }

        void BuildComponents(AppUiFramework.PlasticImages.Name imageName)
        {
            this.Orientation = Orientation.Horizontal;
            // The -2 left margin pulls the icon slightly left of its layout slot, and the top and
            // bottom margins of 7 space entries apart.
            this.Margin = new Avalonia.Thickness(-2, 7, 10, 7);

            var image = ControlBuilder.Images.CreateImage(
                AppUiFramework.PlasticImages.GetImage(imageName), HOME_VIEW_ICON_SIZE);

            this.Children.Add(image);
        }

        const int HOME_VIEW_ICON_SIZE = 22;

        readonly ViewType mViewType;
    }
}
