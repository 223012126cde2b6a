/*
 * Builds the title bar shown above a details side view or an update report panel. It holds a title
 * that is trimmed with an ellipsis, an optional close button, an optional info button that opens a
 * flyout, an optional extra control, a separator below and an optional separator above. The
 * constructor is private, so the two static factories are the only way in, and both lead to
 * BuildComponents. The close button exists only when a close action is passed, and Dispose
 * detaches the click handler that CreateContentPanel attached to it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;

using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.Details
{
    internal class DetailsViewHeader : DockPanel
    {
        /// <summary>
        /// Null when the header was created without a close action, because the button is built
        /// only in that case.
        /// </summary>
        internal Button CloseButton { get { return mCloseButton; } }

        /// <summary>
        /// Side-view variant: the title uses the H5 class and the content gets a 5 unit margin. It
        /// can also carry an info button and an extra control.
        /// </summary>
        internal static DetailsViewHeader CreateForSideView(
            string text,
            System.Action closeViewAction = null,
            Control infoButtonTooltipContent = null,
            Control extraControl = null,
            bool showTopSeparator = false)
        {
            return new DetailsViewHeader(
                text,
                false,
                closeViewAction,
                infoButtonTooltipContent,
                extraControl,
                showTopSeparator);
        }

        /// <summary>
        /// Update report variant: a semi-bold title with no H5 class and no outer margin, and never
        /// an info button or extra control.
        /// </summary>
        internal static DetailsViewHeader CreateForUpdateReportPanel(
            string text,
            System.Action closeViewAction = null,
            bool showTopSeparator = false)
        {
            return new DetailsViewHeader(
                text,
                true,
                closeViewAction,
                null,
                null,
                showTopSeparator);
        }

        internal void SetText(string text)
        {
            mHeaderTextBlock.Text = text;
        }

        /// <summary>
        /// Detaches the close button's click handler through the same catcher that attached it;
        /// call it when the header is discarded.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mCloseButton, CloseSubviewButton_Click);
        }

        /// <summary>
        /// Wired only when mCloseViewAction is non-null, because closability is derived from that
        /// action in the constructor.
        /// </summary>
        void CloseSubviewButton_Click(object sender, RoutedEventArgs e)
        {
            mCloseViewAction.Invoke();
        }

        void BuildComponents(
            string text,
            Control infoButtonTooltipContent,
            Control extraControl,
            bool isClosable,
            bool showTopSeparator,
            bool isForUpdateReportPanel)
        {
            DockPanel header = CreateContentPanel(
                text, infoButtonTooltipContent, extraControl, isClosable, isForUpdateReportPanel);

            Panel separator = Separators.CreateHorizontalSeparator();
            separator.SetValue(DockPanel.DockProperty, Dock.Bottom);

            // The bottom separator is always added; the top one only when showTopSeparator is
            // true.
            if (showTopSeparator)
            {
                Panel separatorTop = Separators.CreateHorizontalSeparator();
                separatorTop.SetValue(DockPanel.DockProperty, Dock.Top);
                Children.Add(separatorTop);
            }

            // Order matters: DockPanel docks children in the order they are added, so the
            // separators claim their strips first and the header, added last, fills the rest.
            Children.Add(separator);
            Children.Add(header);
        }

        DockPanel CreateContentPanel(
            string text,
            Control infoButtonTooltipContent,
            Control extraControl,
            bool isClosable,
            bool isForUpdateReportPanel)
        {
            // With LastChildFill off, the last control added (close, info or extra) keeps its own
            // size instead of stretching across the header.
            DockPanel result = new DockPanel()
            {
                LastChildFill = false
            };
            
            mHeaderTextBlock = TextBlocks.CreateTextBlock(text);

            mHeaderTextBlock.MinHeight = 0;
            mHeaderTextBlock.VerticalAlignment = VerticalAlignment.Center;
            // The 25 unit right margin leaves space between the trimmed title and whatever follows
            // it.
            mHeaderTextBlock.Margin = new Thickness(5, 5, TEXTBLOCK_RIGHT_MARGIN, 5);
            mHeaderTextBlock.HorizontalAlignment = HorizontalAlignment.Left;
            mHeaderTextBlock.TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis;

            // Update report headers rely on semi-bold text alone. Other headers get the H5 style
            // and a 5 unit margin around the whole content panel.
            if (isForUpdateReportPanel)
            {
                mHeaderTextBlock.FontWeight = Avalonia.Media.FontWeight.SemiBold;
            }
            else
            {
                TextBlocks.AddH5Class(mHeaderTextBlock);
                result.Margin = new Thickness(5);
            }
            
            result.AddChildren(null, mHeaderTextBlock);

            if (isClosable)
            {
                mCloseButton = Buttons.CreateSmallFlatButton(
                    PlasticImages.GetImage(PlasticImages.Name.ActionClose),
                    PlasticLocalization.GetString(PlasticLocalization.Name.CloseButton));
                mCloseButton.HorizontalAlignment = HorizontalAlignment.Right;
                mCloseButton.Margin = new Thickness(0, 0, 5, 0);
                mCloseButton.MinWidth = CLOSE_BUTTON_MIN_WIDTH;

                mEventExceptionsCatcher.SetClickEvent(
                    mCloseButton, CloseSubviewButton_Click);

                result.AddChildren(null, null, null, mCloseButton);
            }

            // The close button, then the info button, then the extra control are added in that
            // order, which is the order the DockPanel lays them out.
            if (infoButtonTooltipContent != null)
                result.AddChildren(null, null, null, CreateInfoButton(infoButtonTooltipContent));

            if(extraControl != null)
                result.AddChildren(null, null, null, extraControl);

            return result;
        }

        Control CreateInfoButton(Control tooltipContent)
        {
            // Wraps the tooltip content in a border at most 310 units wide with 20 by 10 padding.
            // It is shown in a flyout that opens below the button, aligned to its right edge.
            var border = Borders.CreateBorder(tooltipContent, new Thickness(0));
            border.MaxWidth = 310;
            border.Padding = new Thickness(20, 10);
            
            var flyout = new Flyout();
            flyout.Placement = PlacementMode.BottomEdgeAlignedRight;
            flyout.Content = border;
            var infoButton = Buttons.CreateFlatButton(
                PlasticImages.GetImage(PlasticImages.Name.InformationPngIcon));
            infoButton.Margin = new Thickness(0, 0, 5, 0);
            infoButton.Flyout = flyout;
            return infoButton;
        }

        DetailsViewHeader(
            string text,
            bool isForUpdateReportPanel,
            System.Action closeViewAction,
            Control infoButtonTooltipContent,
            Control extraControl,
            bool showTopSeparator)
        {
            // Stored before BuildComponents so the click handler has an action to invoke once the
            // button is wired.
            mCloseViewAction = closeViewAction;
            BuildComponents(
                text,
                infoButtonTooltipContent,
                extraControl,
                closeViewAction != null,
                showTopSeparator,
                isForUpdateReportPanel);
        }

        Button mCloseButton;
        TextBlock mHeaderTextBlock;

        readonly System.Action mCloseViewAction;
        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();

        const double TEXTBLOCK_RIGHT_MARGIN = 25;
        const int CLOSE_BUTTON_MIN_WIDTH = 20;
    }
}
