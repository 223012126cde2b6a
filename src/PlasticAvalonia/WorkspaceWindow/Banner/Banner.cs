/*
 * Shows a workspace-specific HTML banner above a separator, hidden until there is something to
 * show. ShowForWorkspace hides the banner and hands itself to GetBannerContent as the update
 * target, and content comes back through ForContent. ForContent sizes the HTML panel to that
 * content and makes the banner visible. If building the HTML panel throws, the error is logged and
 * ShowForWorkspace then does nothing, so the banner stays hidden.
 */
using System;

using Avalonia;
using Avalonia.Layout;
using Avalonia.Controls;

using Codice.CM.Common;
using Codice.LogWrapper;

using TheArtOfDev.HtmlRenderer.Avalonia;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Theme;

using PlasticGui.Banner;

namespace PlasticAvalonia.WorkspaceWindow.Banner
{
    internal class Banner : DockPanel, GetBannerContent.IUpdateBanner
    {
        internal string HtmlText { get { return mHtmlPanel.Text; } }

        internal Banner()
        {
            IsVisible = false;
            BuildComponents();
        }

        internal void ShowForWorkspace(WorkspaceInfo wkInfo)
        {
            if (mHtmlPanel == null)
                return;

            // Hides the previous workspace's banner first; it reappears only if the new content is
            // non-empty.
            IsVisible = false;

            GetBannerContent.ForWorkspace(wkInfo, this);
        }

        void GetBannerContent.IUpdateBanner.ForContent(string bannerContent)
        {
            LoadBannerContent(bannerContent);
        }

        void LoadBannerContent(string bannerRawContent)
        {
            // Empty content leaves the banner hidden, as ShowForWorkspace left it.
            if (string.IsNullOrEmpty(bannerRawContent))
                return;

            mHtmlPanel.Text = bannerRawContent;
            // Measuring with unlimited space gives the panel's natural height for the new HTML,
            // and that height is then fixed as Height so the whole banner shows.
            mHtmlPanel.Measure(Size.Infinity);
            Size desiredSize = mHtmlPanel.DesiredSize;
            mHtmlPanel.Height = desiredSize.Height;

            IsVisible = true;
        }

        void BuildComponents()
        {
            Panel separator = Separators.CreateHorizontalSeparator();
            separator.Background = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.MainSeparatorDarker);

            try
            {
                mHtmlPanel = HtmlPanelFactory();
                this.AddChildren(separator, null, mHtmlPanel);
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat("Error initializing the HtmlPanel control: {0}", ex.Message);
                mLog.DebugFormat("Stack trace: {0}", ex.StackTrace);

                if (ex.InnerException != null)
                {
                    mLog.ErrorFormat("Inner exception: {0}", ex.InnerException.Message);
                    mLog.DebugFormat("Inner exception stack trace: {0}", ex.InnerException.StackTrace);
                }
            }
        }

        internal static Func<HtmlPanel> HtmlPanelFactory = () =>
        {
            HtmlPanel result = new HtmlPanel();
            result.MinHeight = 0;
            result.HorizontalAlignment = HorizontalAlignment.Left;
            result.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.BannerBackground);
            return result;
        };

        HtmlPanel mHtmlPanel;

        static readonly ILog mLog = LogManager.GetLogger("Banner");
    }
}
