/*
 * Shows a markdown value in a popup tooltip that appears when the pointer hovers a target control.
 * The constructor builds a bordered MarkdownScrollViewer as the popup child and hooks pointer
 * enter and exit on both the target and that border. The handlers only flip two flags and start a
 * delayed runner. When a delay elapses, DelayedOpenTooltip or DelayedCloseTooltip rereads the
 * flags, so the popup opens only if the pointer is still over the target or tooltip, and closes
 * only when it is over neither. Dispose closes the popup, stops the runners and removes all four
 * hooks.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;

using AppUiFramework;
using AppUiFramework.Theme;
using AppUiFramework.Exceptions;

using Markdown.Avalonia;

using Codice.Client.Common.Threading;

namespace PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.Attributes
{
    internal class MarkdownAttributeTooltipPopup : Popup
    {
        internal MarkdownScrollViewer MarkdownViewer { get { return mMarkdownViewer; } }
        internal Border TooltipBorder { get { return mTooltipBorder; } }

        /// <summary>
        /// Field initializers run before this body, so mEventExceptionsCatcher already exists when
        /// BuildComponents hooks the border events. The readonly viewer and border are assigned
        /// through out parameters because readonly fields can only be set in the constructor.
        /// </summary>
        internal MarkdownAttributeTooltipPopup(
            Control target, string markdownText)
        {
            mTarget = target;

            BuildComponents(markdownText,
                out mMarkdownViewer, out mTooltipBorder);

            mEventExceptionsCatcher.SetPointerEnteredEvent(
                mTarget, OnTargetPointerEntered);

            mEventExceptionsCatcher.SetPointerExitedEvent(
                mTarget, OnTargetPointerExited);

            mDelayedShowActionRunner = new DelayedActionRunner(TOOLTIP_SHOW_DELAY_MS,
                DelayedOpenTooltip);

            mDelayedCloseActionRunner = new DelayedActionRunner(TOOLTIP_CLOSE_DELAY_MS,
                DelayedCloseTooltip);
        }

        internal void UpdateMarkdown(string markdownText)
        {
            mMarkdownViewer.Markdown = markdownText;
        }

        /// <summary>
        /// Closes the popup first, then stops both runners so a pending delayed call cannot reopen
        /// it, and removes the same four handlers that the constructor and BuildComponents added.
        /// </summary>
        internal void Dispose()
        {
            IsOpen = false;

            mDelayedShowActionRunner.Stop();
            mDelayedCloseActionRunner.Stop();

            mEventExceptionsCatcher.UnsetPointerEnteredEvent(
                mTarget, OnTargetPointerEntered);

            mEventExceptionsCatcher.UnsetPointerExitedEvent(
                mTarget, OnTargetPointerExited);

            mEventExceptionsCatcher.UnsetPointerEnteredEvent(
                mTooltipBorder, OnTooltipPointerEntered);

            mEventExceptionsCatcher.UnsetPointerExitedEvent(
                mTooltipBorder, OnTooltipPointerExited);
        }

        void OnTargetPointerEntered(object sender, PointerEventArgs e)
        {
            mIsPointerInTarget = true;
            mDelayedShowActionRunner.Run();
        }

        /// <summary>
        /// Leaving the target does not close the popup at once. With the 150 ms close delay, a
        /// pointer that moves from the target into the tooltip sets mIsPointerInTooltip before
        /// DelayedCloseTooltip runs, so the tooltip stays open and can be scrolled.
        /// </summary>
        void OnTargetPointerExited(object sender, PointerEventArgs e)
        {
            mIsPointerInTarget = false;
            mDelayedCloseActionRunner.Run();
        }

        /// <summary>
        /// Entering the tooltip starts no runner; it only stops a pending close from taking effect.
        /// </summary>
        void OnTooltipPointerEntered(object sender, PointerEventArgs e)
        {
            mIsPointerInTooltip = true;
        }

        void OnTooltipPointerExited(object sender, PointerEventArgs e)
        {
            mIsPointerInTooltip = false;
            mDelayedCloseActionRunner.Run();
        }

        /// <summary>
        /// Runs 400 ms after the pointer entered the target. If the pointer has already left by
        /// then, both flags are false and nothing opens.
        /// </summary>
        void DelayedOpenTooltip()
        {
            if (!mIsPointerInTarget && !mIsPointerInTooltip)
                return;

            IsOpen = true;
        }

        void DelayedCloseTooltip()
        {
            if (mIsPointerInTarget || mIsPointerInTooltip)
                return;

            IsOpen = false;
        }

        void BuildComponents(
            string markdownText,
            out MarkdownScrollViewer markdownViewer,
            out Border tooltipBorder)
        {
            // Pointer placement with a 20 unit vertical offset shifts the popup down from the
            // cursor instead of covering it.
            Placement = PlacementMode.Pointer;
            VerticalOffset = VERTICAL_OFFSET;

            markdownViewer = MarkdownPreview.Create();
            markdownViewer.Markdown = markdownText;
            // Caps the viewer at 480 by 360 so that long values scroll inside it instead of
            // enlarging the popup.
            markdownViewer.MaxWidth = MAX_CONTENT_WIDTH;
            markdownViewer.MaxHeight = MAX_CONTENT_HEIGHT;

            tooltipBorder = new Border();
            tooltipBorder.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.PopupTooltipBackground);
            tooltipBorder.BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.PopupTooltipBorder);
            tooltipBorder.BorderThickness = new Avalonia.Thickness(1);
            tooltipBorder.CornerRadius = ThemeCornerRadius.GetCornerRadius(ThemeCornerRadius.Name.Primary);
            tooltipBorder.BoxShadow = ThemeBoxShadows.GetBoxShadows(ThemeBoxShadows.Name.Primary);
            tooltipBorder.Margin = ThemeMargins.GetMargin(ThemeMargins.Name.Primary);
            tooltipBorder.Padding = new Avalonia.Thickness(12);
            tooltipBorder.Child = markdownViewer;

            mEventExceptionsCatcher.SetPointerEnteredEvent(
                tooltipBorder, OnTooltipPointerEntered);

            mEventExceptionsCatcher.SetPointerExitedEvent(
                tooltipBorder, OnTooltipPointerExited);

            Child = tooltipBorder;
        }

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        bool mIsPointerInTarget;
        bool mIsPointerInTooltip;

        readonly MarkdownScrollViewer mMarkdownViewer;
        readonly Border mTooltipBorder;

        readonly Control mTarget;
        readonly DelayedActionRunner mDelayedShowActionRunner;
        readonly DelayedActionRunner mDelayedCloseActionRunner;

        const double MAX_CONTENT_WIDTH = 480;
        const double MAX_CONTENT_HEIGHT = 360;
        const double VERTICAL_OFFSET = 20;
        const int TOOLTIP_SHOW_DELAY_MS = 400;
        const int TOOLTIP_CLOSE_DELAY_MS = 150;
    }
}
