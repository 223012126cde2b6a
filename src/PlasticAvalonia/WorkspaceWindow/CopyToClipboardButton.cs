/*
 * Provides a small copy icon that is hidden until the pointer enters a separate control passed to
 * the constructor, and is hidden again when the pointer leaves. Clicking the icon writes the
 * latest text given to SetTextToCopy to the window's clipboard. A tooltip with a two-second
 * transient time and a copied message is attached to the button. The pointer handlers on the
 * external control and the click handler on the button are registered through one event catcher;
 * Dispose unregisters all three and disposes the tooltip.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow
{
    internal class CopyToClipboardButton : Panel
    {
        /// <summary>
        /// The pointer handlers go on the given control, not on this panel, so hovering anywhere
        /// over that control shows the icon.
        /// </summary>
        internal CopyToClipboardButton(InputElement pointerEnteredControl)
        {
            mPointerEnteredControl = pointerEnteredControl;

            BuildComponents(
                out mCopyToClipboardButton,
                out mCopyToClipboardTooltip);

            mEventExceptionsCatcher.SetPointerEnteredEvent(
                pointerEnteredControl,
                OnPointerEntered);

            mEventExceptionsCatcher.SetPointerExitedEvent(
                pointerEnteredControl,
                OnPointerExited);
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mCopyToClipboardButton,
                CopyToClipboardButton_Click);

            mEventExceptionsCatcher.UnsetPointerEnteredEvent(
                mPointerEnteredControl,
                OnPointerEntered);

            mEventExceptionsCatcher.UnsetPointerExitedEvent(
                mPointerEnteredControl,
                OnPointerExited);

            mCopyToClipboardTooltip.Dispose();
        }

        internal void SetTextToCopy(string text)
        {
            mTextToCopy = text;
        }

        /// <summary>
        /// Looks up the top-level that hosts this panel and starts a clipboard write without
        /// awaiting it. If the panel is not attached or the top-level has no clipboard, nothing
        /// happens. The text stays null until SetTextToCopy has been called.
        /// </summary>
        void CopyToClipboardButton_Click(object sender, RoutedEventArgs e)
        {
            var topLevel = TopLevel.GetTopLevel(this);
            topLevel?.Clipboard?.SetTextAsync(mTextToCopy);
        }

        void OnPointerEntered(object sender, PointerEventArgs e)
        {
            mCopyToClipboardButton.IsVisible = true;
        }

        void OnPointerExited(object sender, PointerEventArgs e)
        {
            mCopyToClipboardButton.IsVisible = false;
        }

        void BuildComponents(
            out Button copyToClipboardButton,
            out ButtonTransientTooltip copyToClipboardTooltip)
        {
            // The panel has a fixed 15-unit width, so showing or hiding the button does not change
            // the panel's own size.
            Margin = new Thickness(3, 0, 0, 0);
            Width = 15;

            var copyImage = PlasticImages.GetImage(
                PlasticImages.Name.CopyIcon, ThemeBrushes.Name.Highlight);

            // The button is made compact with zero minimum height and zero padding. It starts
            // hidden until the pointer enters the watched control.
            copyToClipboardButton = Buttons.CreateSmallLinkButton(copyImage, null);
            copyToClipboardButton.MinHeight = 0;
            copyToClipboardButton.Margin = new Thickness(0, 2, 0, 0);
            copyToClipboardButton.Padding = new Thickness(0);
            copyToClipboardButton.Cursor = Cursors.Hand;
            copyToClipboardButton.IsVisible = false;

            copyToClipboardTooltip = BuildCopyToClipboardTooltip(copyToClipboardButton);

            mEventExceptionsCatcher.SetClickEvent(
                copyToClipboardButton,
                CopyToClipboardButton_Click);

            Children.Add(copyToClipboardButton);
        }

        /// <summary>
        /// The popup sits to the right of the button, shifted 5 units right and 5 up, and shows its
        /// content inside a themed box with a one-unit border.
        /// </summary>
        static ButtonTransientTooltip BuildCopyToClipboardTooltip(Button copyToClipboardButton)
        {
            var result = new ButtonTransientTooltip(copyToClipboardButton);
            result.TransientTime = TimeSpan.FromSeconds(2);

            result.Popup.Placement = PlacementMode.Right;
            result.Popup.HorizontalOffset = 5;
            result.Popup.VerticalOffset = -5;

            result.Popup.Child = new Border()
            {
                Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.TooltipBackground),
                BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.Border),
                BorderThickness = new Thickness(1),
                CornerRadius = ThemeCornerRadius.GetCornerRadius(
                    ThemeCornerRadius.Name.Small),
                Padding = ThemePaddings.GetPadding(ThemePaddings.Name.TooltipMargin),
                Child = BuildPopupContent()
            };

            return result;
        }

        /// <summary>
        /// Lays out an 8-unit info icon followed by the localized copied label, with 5 units
        /// between them.
        /// </summary>
        static Panel BuildPopupContent()
        {
            Panel result = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 5
            };

            var infoImage = Images.CreateImage(
                PlasticImages.GetImage(PlasticImages.Name.Info16,
                    ThemeBrushes.Name.Info), 8);

            var copiedToLabel = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.Copied));

            result.Children.Add(infoImage);
            result.Children.Add(copiedToLabel);

            return result;
        }

        Button mCopyToClipboardButton;
        ButtonTransientTooltip mCopyToClipboardTooltip;

        string mTextToCopy;

        readonly InputElement mPointerEnteredControl;

        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();
    }
}
