/*
 * Shows a small drop-down button, tinted on hover, that lists the comments previously used in one
 * view of one workspace. Choosing an entry passes the full original comment to an IRecentComments
 * target. RecentCommentsPanel holds the button and hides itself when no recent comments are
 * stored. RecentCommentsMenu reads the comments from the GUI configuration file and builds the
 * menu items. The owner calls UpdateVisibility again after the stored comments change, and Dispose
 * to remove the hover handlers.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Controls;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Controls.DropDownButton;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using PlasticGui;
using PlasticGui.WorkspaceWindow;
using static PlasticAvalonia.WorkspaceWindow.Views.RecentCommentsMenu;

namespace PlasticAvalonia.WorkspaceWindow.Views
{
    /// <summary>
    /// A horizontal panel whose only child is the drop-down button. Its own visibility reflects
    /// whether any comment history exists.
    /// </summary>
    internal class RecentCommentsPanel : StackPanel
    {
        internal Button RecentCommentsButton
        {
            get { return mRecentCommentsButton; }
        }

        /// <summary>
        /// The constructor runs UpdateVisibility once; later changes to the history only show up
        /// when the owner calls it again.
        /// </summary>
        internal RecentCommentsPanel(Guid wkId, IRecentComments recentComments, string viewName)
        {
            BuildComponents(wkId, recentComments, viewName);
            UpdateVisibility();
        }

        internal void UpdateVisibility()
        {
            // Asks the stored count for this workspace and view without the history size limit
            // that GetItems applies, so the panel stays visible while at least one comment is
            // stored.
            IsVisible = mRecentCommentsMenu.GetRecentCommentsCount() > 0;
        }

        /// <summary>
        /// Removes the two pointer handlers through the same catcher that added them in
        /// BuildComponents.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetPointerEnteredEvent(
                mRecentCommentsButton, RecentCommentsButton_PointerEnter);
            mEventExceptionsCatcher.UnsetPointerExitedEvent(
                mRecentCommentsButton, RecentCommentsButton_PointerLeave);
        }

        void RecentCommentsButton_PointerEnter(
            object sender, PointerEventArgs e)
        {
            // Hovering redraws the icon in the Light30 tint, and PointerLeave restores the Light
            // tint used when the button is built.
            SetRecentCommentsIcon(ThemeBrushes.Name.Light30);
        }

        void RecentCommentsButton_PointerLeave(
            object sender, PointerEventArgs e)
        {
            SetRecentCommentsIcon(ThemeBrushes.Name.Light);
        }

        /// <summary>
        /// Replaces the button's whole content with a new image at the shared icon size instead of
        /// recolouring the existing one.
        /// </summary>
        void SetRecentCommentsIcon(ThemeBrushes.Name color)
        {
            mRecentCommentsButton.Content = Buttons.CreateButtonImage(
                PlasticImages.GetImage(PlasticImages.Name.CommentHistory, color), ICON_SIZE);
        }

        void BuildComponents(Guid wkId, IRecentComments recentComments, string viewName)
        {
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.ControlBackground);
            Orientation = Orientation.Horizontal;
            mRecentCommentsMenu = new RecentCommentsMenu(
                wkId, viewName, recentComments);

            // The menu object is handed to the button, which gets its items and click callbacks
            // through the IDropDownMenu members.
            mRecentCommentsButton = Buttons.CreateTextBoxEmbeddedDropDownButton(
                PlasticImages.GetImage(
                    PlasticImages.Name.CommentHistory,
                    ThemeBrushes.Name.Light), ICON_SIZE, mRecentCommentsMenu);

            mRecentCommentsButton.HorizontalAlignment = HorizontalAlignment.Left;
            // Zero minimum height, padding and border keep the button as small as the icon.
            mRecentCommentsButton.MinHeight = 0;
            mRecentCommentsButton.Padding = new Thickness(0);
            mRecentCommentsButton.BorderThickness = new Thickness(0);
            mRecentCommentsButton.Cursor = Cursors.Hand;
            ToolTip.SetTip(mRecentCommentsButton,
                PlasticLocalization.GetString(PlasticLocalization.Name.RecentCommentsTooltip));

            mEventExceptionsCatcher.SetPointerEnteredEvent(
                mRecentCommentsButton, RecentCommentsButton_PointerEnter);
            mEventExceptionsCatcher.SetPointerExitedEvent(
                mRecentCommentsButton, RecentCommentsButton_PointerLeave);

            Children.Add(mRecentCommentsButton);
        }

        Button mRecentCommentsButton;

        RecentCommentsMenu mRecentCommentsMenu;

        /// <summary>
        /// Icon size shared by the initial image and both hover images, so they stay the same size.
        /// </summary>
        const double ICON_SIZE = 15;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }

    /// <summary>
    /// Reads the recent comments for one workspace id and view name and turns each selection into a
    /// SetComments call on the given target.
    /// </summary>
    public class RecentCommentsMenu : IDropDownMenu
    {
        public interface IRecentComments
        {
            void SetComments(string comments);
        }

        public RecentCommentsMenu(Guid wkId, string viewName, IRecentComments recentComments)
        {
            mWkId = wkId;
            mViewName = viewName;
            mRecentComments = recentComments;
        }
        /// <summary>
        /// Reads the configuration file each time it is called and limits the list to the
        /// configured history size.
        /// </summary>
        List<Control> IDropDownMenu.GetItems()
        {
            return GetRecentComments(
                PlasticGuiConfig.GetConfigFile(),
                mViewName,
                mWkId,
                PlasticGuiConfig.Get().Configuration.CommentsHistorySize);
        }

        internal int GetRecentCommentsCount()
        {
            return RecentCommentsSettings.GetRecentCommentsCount(
                PlasticGuiConfig.GetConfigFile(),
                mViewName,
                mWkId);
        }

        /// <summary>
        /// The tag is the untrimmed comment stored by CreateMenuItem, so the target gets the
        /// original text with its line breaks.
        /// </summary>
        void IDropDownMenu.OnClick(string tag)
        {
            mRecentComments.SetComments(tag);
        }

        static List<Control> GetRecentComments(
            string configFile, string viewName, Guid wkId, int historySize)
        {
            List<Control> result = new List<Control>();

            System.Collections.IList comments = RecentCommentsSettings.GetRecentComments(
                configFile, viewName, wkId, historySize);

            // Each entry of the untyped list is cast to string by the foreach.
            foreach (string comment in comments)
                result.Add(CreateMenuItem(comment));

            return result;
        }

        static MenuItem CreateMenuItem(string comment)
        {
            MenuItem menu = new MenuItem();

            // The header shows a single-line version with an ellipsis when too long, while the Tag
            // keeps the full comment for OnClick.
            TextBlock header = TextBlocks.CreateTextBlock(TrimCommentForDisplay(comment));
            header.TextTrimming = TextTrimming.CharacterEllipsis;
            menu.Header = header;

            menu.Tag = comment;

            return menu;
        }

        static string TrimCommentForDisplay(string comment)
        {
            // Windows line endings are replaced first so they give one space rather than two.
            // Example: "fix\r\nbug\nnow\rend" becomes "fix bug nowend", because a lone carriage
            // return is removed rather than turned into a space.
            return comment.Replace("\r\n", " ").Replace("\n", " ").Replace("\r", "");
        }

        readonly IRecentComments mRecentComments;
        readonly string mViewName;
        readonly Guid mWkId;
    }
}
