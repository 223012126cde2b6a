/*
 * Shows a repository object's text either as a clickable link or as plain selectable text, inside
 * a Border. The constructor builds a SelectableTextBlock and a link-styled Button, and Enable or
 * Disable swaps which one is the Border's child. In link mode the text block sits inside the
 * button, and a context menu offers Copy, Copy link, an optional Copy spec, and Open. The caller's
 * click handler is attached to both the button and the Open item. A pointer-release handler raises
 * the button's Click for a plain left click on the text, and the copy commands write to the
 * clipboard of the window holding the label.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;
using AppUiFramework.Theme;
using AppUiFramework.ControlBuilder;
using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views
{
    internal class RepObjectLinkLabel : Border
    {
        internal SelectableTextBlock TextBlock { get { return mTextBlock; } }

        internal Button LinkButton { get { return mLinkButton; } }

        internal MenuItem CopyLinkMenuItem { get { return mCopyLinkMenuItem; } }

        internal MenuItem CopySpecMenuItem { get { return mCopySpecMenuItem; } }

        /// <summary>
        /// mText keeps the plain text for the Copy fallback when nothing is selected.
        /// </summary>
        internal string Text
        {
            set
            {
                mText = value;
                mTextBlock.Text = value;
            }
        }

        /// <summary>
        /// True while the button is the child, that is, after building enabled or after Enable.
        /// </summary>
        internal bool IsClickable { get { return Child == mLinkButton; } }

        /// <summary>
        /// A null getObjectSpec leaves out the Copy spec item. With bEnabled false, no context menu
        /// is built, so all menu item fields stay null.
        /// </summary>
        internal RepObjectLinkLabel(
            EventHandler<RoutedEventArgs> linkClickEventHandler,
            Func<string> getPlasticLink,
            Func<string> getObjectSpec,
            bool bEnabled = true)
        {
            mLinkClickEventHandler = linkClickEventHandler;
            mGetPlasticLink = getPlasticLink;
            mGetObjectSpec = getObjectSpec;

            BuildComponents(
                linkClickEventHandler,
                bEnabled,
                out mCopyMenuItem,
                out mCopyLinkMenuItem,
                out mCopySpecMenuItem,
                out mSeparator,
                out mOpenMenuItem,
                out mTextBlock,
                out mLinkButton);
        }

        /// <summary>
        /// Detaches the handlers attached in BuildComponents and BuildContextMenu; the Open item
        /// shares the caller's link handler with the button.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mLinkButton, mLinkClickEventHandler);

            ((Control)mLinkButton).RemoveHandler(
                PointerReleasedEvent, OnLinkLabelPointerReleased);

            mEventExceptionsCatcher.UnsetClickEvent(
                mCopyMenuItem, CopyMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCopyLinkMenuItem, CopyLinkMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCopySpecMenuItem, CopySpecMenuItem_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mOpenMenuItem, mLinkClickEventHandler);
        }

        /// <summary>
        /// Only text is stored in mText, so the Copy fallback leaves out the prefix: prefix
        /// "Branch" and text "/main" display "Branch /main" but copy "/main".
        /// </summary>
        internal void SetTextWithPrefix(string prefix, string text)
        {
            mText = text;
            mTextBlock.Inlines.Clear();

            mTextBlock.Inlines.Add(new Run(prefix + " ")
            {
                Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.FgDetails)
            });

            mTextBlock.Inlines.Add(new Run(text));
        }

        /// <summary>
        /// Child is cleared first so the text block leaves the Border before it becomes the
        /// button's content.
        /// </summary>
        internal void Enable()
        {
            if (Child == mLinkButton)
                return;

            mTextBlock.Cursor = new Cursor(StandardCursorType.Hand);

            Child = null;

            mLinkButton.Content = mTextBlock;
            Child = mLinkButton;


            // These items are null when the label was built disabled; that label never gets a
            // context menu, so Enable shows none.
            if (mCopyLinkMenuItem != null)
                mCopyLinkMenuItem.IsVisible = true;

            if (mCopySpecMenuItem != null)
                mCopySpecMenuItem.IsVisible = true;

            if (mSeparator != null)
                mSeparator.IsVisible = true;

            if (mOpenMenuItem != null)
                mOpenMenuItem.IsVisible = true;
        }

        /// <summary>
        /// Clearing the cursor value, rather than setting one, lets the text block fall back to its
        /// default cursor.
        /// </summary>
        internal void Disable()
        {
            if (Child == mTextBlock)
                return;

            mTextBlock.ClearValue(Avalonia.Input.InputElement.CursorProperty);

            Child = null;

            // Emptying the button releases the text block so it can become the Border's child
            // again.
            mLinkButton.Content = null;
            Child = mTextBlock;

            if (mCopyLinkMenuItem != null)
                mCopyLinkMenuItem.IsVisible = false;

            if (mCopySpecMenuItem != null)
                mCopySpecMenuItem.IsVisible = false;

            if (mSeparator != null)
                mSeparator.IsVisible = false;

            if (mOpenMenuItem != null)
                mOpenMenuItem.IsVisible = false;
        }

        /// <summary>
        /// Copies the current selection when there is one; otherwise it clears the clipboard and
        /// puts the whole mText on it, without awaiting either call.
        /// </summary>
        void CopyMenuItem_Click(object sender, RoutedEventArgs args)
        {
            if (mTextBlock.CanCopy)
            {
                mTextBlock.Copy();
                return;
            }

            TopLevel.GetTopLevel(this)?.Clipboard?.ClearAsync();
            TopLevel.GetTopLevel(this)?.Clipboard?.SetTextAsync(mText);
        }

        void CopyLinkMenuItem_Click(object sender, RoutedEventArgs args)
        {
            TopLevel.GetTopLevel(this)?.Clipboard?.ClearAsync();
            TopLevel.GetTopLevel(this)?.Clipboard?.SetTextAsync(mGetPlasticLink());
        }

        void CopySpecMenuItem_Click(object sender, RoutedEventArgs args)
        {
            TopLevel.GetTopLevel(this)?.Clipboard?.ClearAsync();
            TopLevel.GetTopLevel(this)?.Clipboard?.SetTextAsync(
                mGetObjectSpec());
        }

        /// <summary>
        /// Out values start as null so a disabled build returns no menu items. The button gets its
        /// click handler even when disabled, so a later Enable only has to move the text block.
        /// </summary>
        void BuildComponents(
            EventHandler<RoutedEventArgs> linkClickEventHandler,
            bool bEnabled,
            out MenuItem copyMenuItem,
            out MenuItem copyLinkMenuItem,
            out MenuItem copySpecMenuItem,
            out Separator separator,
            out MenuItem openMenuItem,
            out SelectableTextBlock textBlock,
            out Button linkButton)
        {
            copyMenuItem = null;
            copyLinkMenuItem = null;
            copySpecMenuItem = null;
            separator = null;
            openMenuItem = null;

            textBlock = TextBlocks.CreateSelectableTextBlockAutoTooltip();

            if (bEnabled)
            {
                textBlock.Cursor = new Cursor(StandardCursorType.Hand);

                textBlock.ContextMenu = BuildContextMenu(
                    linkClickEventHandler,
                    out copyMenuItem,
                    out copyLinkMenuItem,
                    out copySpecMenuItem,
                    out separator,
                    out openMenuItem);
            }

            linkButton = new Button();
            linkButton.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
            Buttons.SetLinkLabelStyle(linkButton);

            if (bEnabled)
                linkButton.Content = textBlock;

            ((Control)linkButton).AddHandler(
                PointerReleasedEvent,
                OnLinkLabelPointerReleased,
                RoutingStrategies.Bubble,
                handledEventsToo:true);

            // mEventExceptionsCatcher comes from a field initializer, which runs before the
            // constructor body calls this method.
            mEventExceptionsCatcher.SetClickEvent(linkButton, linkClickEventHandler);

            Child = bEnabled ? linkButton : textBlock;
        }

        /// <summary>
        /// The menu opens below the label, with the separator set apart so Open stays separate from
        /// the copy commands.
        /// </summary>
        ContextMenu BuildContextMenu(
            EventHandler<RoutedEventArgs> linkClickEventHandler,
            out MenuItem copyMenuItem,
            out MenuItem copyLinkMenuItem,
            out MenuItem copySpecMenuItem,
            out Separator separator,
            out MenuItem openMenuItem)
        {
            ContextMenu result = new Avalonia.Controls.ContextMenu();
            result.Placement = PlacementMode.Bottom;

            List<Control> items = new List<Control>();

            copyMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.ContextMenuCopy));

            mEventExceptionsCatcher.SetClickEvent(
                copyMenuItem, CopyMenuItem_Click);

            copyLinkMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.ContextMenuCopyLink));

            mEventExceptionsCatcher.SetClickEvent(
                copyLinkMenuItem, CopyLinkMenuItem_Click);

            copySpecMenuItem = null;
            // The Copy spec item exists only when a spec getter was supplied; Enable and Disable
            // skip it while it is null.
            if (mGetObjectSpec != null)
            {
                copySpecMenuItem = MenuBuilder.BuildMenuItem(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ContextMenuCopySpec));

                mEventExceptionsCatcher.SetClickEvent(
                    copySpecMenuItem, CopySpecMenuItem_Click);
            }

            separator = new Separator();

            openMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.ContextMenuOpen));

            mEventExceptionsCatcher.SetClickEvent(
                openMenuItem, linkClickEventHandler);

            items.Add(copyMenuItem);
            items.Add(copyLinkMenuItem);

            if (copySpecMenuItem != null)
                items.Add(copySpecMenuItem);

            items.Add(separator);
            items.Add(openMenuItem);

            result.ItemsSource = items;

            return result;
        }

        /// <summary>
        /// Turns a release into a Click only for an unhandled left-button release on an enabled
        /// button that holds the text block, with no text selected and the pointer still inside. A
        /// drag that selects text therefore never navigates.
        /// </summary>
        static void OnLinkLabelPointerReleased(object sender, PointerReleasedEventArgs e)
        {
                if (e.Handled)
                    return;

                if (e.InitialPressMouseButton != MouseButton.Left)
                    return;

                if (!(sender is Button button) || !button.IsEffectivelyEnabled)
                    return;

                SelectableTextBlock textBlock = button.Content as SelectableTextBlock;

                if (textBlock == null)
                    return;

                if (textBlock.SelectionStart != textBlock.SelectionEnd)
                    return;

                Point position = e.GetPosition(button);

                // Bounds are in the parent's coordinates, so they are rebuilt at the origin to
                // match the position measured relative to the button; in a 120x20 button, a
                // release at (130, 5) is outside and raises no click.
                Rect bounds = button.Bounds;
                bounds = new Rect(bounds.Size);

                if (!bounds.Contains(position))
                    return;

                // Marking the release handled stops later handlers from processing it again.
                button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                e.Handled = true;
        }

        /// <summary>
        /// Last plain text set through Text or SetTextWithPrefix, used when copying without a
        /// selection.
        /// </summary>
        string mText;

        MenuItem mCopyMenuItem;
        MenuItem mCopyLinkMenuItem;
        MenuItem mCopySpecMenuItem;
        Separator mSeparator;
        MenuItem mOpenMenuItem;
        SelectableTextBlock mTextBlock;
        Button mLinkButton;

        EventHandler<RoutedEventArgs> mLinkClickEventHandler;
        Func<string> mGetPlasticLink;
        private Func<string> mGetObjectSpec;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
