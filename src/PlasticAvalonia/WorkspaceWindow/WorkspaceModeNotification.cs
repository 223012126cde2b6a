/*
 * Builds a warning-coloured strip of fixed height that shows a localized message split around one
 * link, and runs the caller's update action when the link is clicked. The two factory methods
 * choose the Plastic or Gluon message, and the constructor is private. An updater shows and hides
 * the strip through the explicitly implemented interface, which only toggles visibility. The
 * link's click handler is registered through the event catcher and removed by Dispose.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using AppUiFramework.ControlBuilder;
using System;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using PlasticGui;
using PlasticGui.WorkspaceWindow;

namespace PlasticAvalonia.WorkspaceWindow
{
    internal class WorkspaceModeNotification : WrapPanel,
        WorkspaceModeNotificationUpdater.IWorkspaceModeNotificationPanel
    {
        public interface IUpdateAction
        {
            void Launch();
        }

        internal static WorkspaceModeNotification BuildForPlastic(IUpdateAction updateAction)
        {
            return new WorkspaceModeNotification(
                updateAction,
                PlasticLocalization.GetString(PlasticLocalization.Name.PlasticNotification));
        }

        internal static WorkspaceModeNotification BuildForGluon(IUpdateAction updateAction)
        {
            return new WorkspaceModeNotification(
                updateAction,
                PlasticLocalization.GetString(PlasticLocalization.Name.GluonNotification));
        }

        void WorkspaceModeNotificationUpdater.IWorkspaceModeNotificationPanel.ShowNotification()
        {
            IsVisible = true;
        }

        void WorkspaceModeNotificationUpdater.IWorkspaceModeNotificationPanel.HideNotification()
        {
            IsVisible = false;
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mLinkButton,
                ButtonLink_Click);
        }

        WorkspaceModeNotification(IUpdateAction updateAction, string labelText)
        {
            mUpdateAction = updateAction;

            BuildComponents(labelText);
        }

        /// <summary>
        /// A click runs the update action given at construction; the link action stored in the
        /// button's Tag is not read here.
        /// </summary>
        void ButtonLink_Click(object sender, RoutedEventArgs e)
        {
            mUpdateAction.Launch();
        }

        void BuildComponents(string labelText)
        {
            // The parser gives the message without link markup, plus the link's start position and
            // length in that plain text. The message is cut into the text before the link, the
            // link itself and the text after it. For example, with plain text of length 30,
            // LinkPosition 10 and LinkLength 8, the pieces are characters 0-9, 10-17 and 18-29;
            // the last piece has length 30 - 18 = 12.
            LinkText linkText = LinkParser.ParseString(labelText);

            TextBlock firstTextBlock = BuildTextBlock(
                linkText.PlainText, 0, linkText.LinkPosition);

            firstTextBlock.Margin = new Thickness(12, 8, 3, 0);

            mLinkButton = BuildLinkButton(
                linkText.PlainText, linkText.LinkAction,
                linkText.LinkPosition, linkText.LinkLength);

            mLinkButton.Margin = new Thickness(0, 8, 3, 0);

            int trailingTextStart = linkText.LinkPosition + linkText.LinkLength;
            TextBlock trailingTextBlock = BuildTextBlock(
                linkText.PlainText,
                trailingTextStart,
                linkText.PlainText.Length - trailingTextStart);

            trailingTextBlock.Margin = new Thickness(0, 8, 3, 0);

            Children.Add(firstTextBlock);
            Children.Add(mLinkButton);
            Children.Add(trailingTextBlock);

            Height = NOTIFICATION_HEIGHT;
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.WarningBackground);
        }

        /// <summary>
        /// The endIndex argument is passed to Substring as a length, so the label covers startIndex
        /// up to startIndex + endIndex. The trimmed text becomes an underlined bold label, and the
        /// parsed link action is kept in Tag.
        /// </summary>
        Button BuildLinkButton(string text, string link, int startIndex, int endIndex)
        {
            Button result = Buttons.CreateUnderlineLinkLabel(
                text.Substring(startIndex, endIndex).Trim());

            result.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.Warning);
            result.FontWeight = FontWeight.Bold;
            result.Tag = link;

            mEventExceptionsCatcher.SetClickEvent(
                result,
                ButtonLink_Click);

            return result;
        }

        /// <summary>
        /// Each piece is trimmed, so gaps between the wrapped pieces come from the margins the
        /// caller sets rather than from spaces in the text.
        /// </summary>
        static TextBlock BuildTextBlock(string text, int startIndex, int length)
        {
            TextBlock result = TextBlocks.CreateTextBlock(
                text.Substring(startIndex, length).Trim());
            result.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.Warning);
            return result;
        }

        Button mLinkButton = new Button();

        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();
        readonly IUpdateAction mUpdateAction;

        const int NOTIFICATION_HEIGHT = 32;

        const int TEXT_RIGHT_MARGIN = 3;
        const int TEXT_TOP_MARGIN = 8;
    }
}
