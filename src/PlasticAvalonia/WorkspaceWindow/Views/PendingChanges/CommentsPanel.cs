/*
 * Multiline comment box for pending changes, inside a border whose brushes depend on three flags:
 * empty-comment error, keyboard focus and pointer hover. Callers turn the error state on and off
 * with SetEmptyErrorState and UnsetEmptyErrorState. The pointer and focus overrides set the other
 * two flags. Every change goes through UpdateBrushes, so the frame, its background and the
 * recent-comments panel stay in step. The text box and the recent-comments panel share one dock
 * panel, and Dispose must be called to release that panel.
 */
using System;

using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Input.TextInput;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Theme;

using PlasticGui;

using DockPanel = Avalonia.Controls.DockPanel;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges
{
    internal class CommentsPanel : Border
    {
        internal TextBox TextBox { get { return mTextBox; } }
        internal RecentCommentsPanel RecentCommentsPanel { get { return mRecentCommentsPanel; } }

        internal CommentsPanel(Guid wkId, RecentCommentsMenu.IRecentComments recentComments, string viewName)
        {
            BuildComponents(wkId, recentComments, viewName);
        }

        internal void UpdateCommentsHistoryVisibility()
        {
            mRecentCommentsPanel.UpdateVisibility();
        }

        /// <summary>
        /// Switches the watermark to the shelve or checkin hint and adds the redWatermark class.
        /// The flag set here outranks focus and hover in UpdateBrushes until UnsetEmptyErrorState
        /// clears it.
        /// </summary>
        internal void SetEmptyErrorState(bool bIsShelve)
        {
            mTextBox.Watermark = PlasticLocalization.GetString(
                bIsShelve ?
                    PlasticLocalization.Name.WriteShelveCommentHint :
                    PlasticLocalization.Name.WriteCheckinCommentHint);

            mTextBox.Classes.Add("redWatermark");

            mbIsEmptyErrorMessage = true;
            UpdateBrushes();
        }

        /// <summary>
        /// Restores the plain watermark used at construction and removes the redWatermark class,
        /// then recomputes the brushes from the focus and hover flags alone.
        /// </summary>
        internal void UnsetEmptyErrorState()
        {
            mTextBox.Watermark = PlasticLocalization.GetString(
                PlasticLocalization.Name.WriteCommentLabel);

            mTextBox.Classes.Remove("redWatermark");

            mbIsEmptyErrorMessage = false;
            UpdateBrushes();
        }

        internal void Dispose()
        {
            mRecentCommentsPanel.Dispose();
        }

        protected override void OnPointerEntered(PointerEventArgs e)
        {
            base.OnPointerEntered(e);
            mIsPointerHover = true;
            UpdateBrushes();
        }

        protected override void OnPointerExited(PointerEventArgs e)
        {
            base.OnPointerExited(e);
            mIsPointerHover = false;
            UpdateBrushes();
        }

        /// <summary>
        /// Focus gained by the inner text box also reaches this override, because the focus event
        /// bubbles up to the panel.
        /// </summary>
        protected override void OnGotFocus(GotFocusEventArgs e)
        {
            base.OnGotFocus(e);
            mIsFocused = true;
            UpdateBrushes();
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            mIsFocused = false;
            UpdateBrushes();
        }

        /// <summary>
        /// Picks brushes by priority: error first, then focus, then hover. For example, a focused
        /// panel in the error state keeps the error border even while the pointer is over it.
        /// </summary>
        void UpdateBrushes()
        {
            // Only the border changes here, so the backgrounds keep whatever the last focus or
            // unfocus pass set.
            if (mbIsEmptyErrorMessage)
            {
                BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.InputErrorBorder);
            }
            else if (mIsFocused)
            {
                mRecentCommentsPanel.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.InputBgFocus);
                Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.InputBgFocus);
                BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.SelectedFrame);
            }
            else
            {
                mRecentCommentsPanel.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.Panel);
                Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.Panel);
                BorderBrush = mIsPointerHover ?
                    ThemeBrushes.GetBrush(ThemeBrushes.Name.PanelHoverBorder) :
                    ThemeBrushes.GetBrush(ThemeBrushes.Name.PanelBorder);
            }
        }

        void BuildComponents(Guid wkId, RecentCommentsMenu.IRecentComments recentComments, string viewName)
        {
            // These starting brushes match what UpdateBrushes produces for the unfocused,
            // non-hovered state.
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.Panel);
            CornerRadius = ThemeCornerRadius.GetCornerRadius(ThemeCornerRadius.Name.Zero);
            BorderThickness = new Thickness(1);
            BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.PanelBorder);
            Padding = new Thickness(7, 5, 5, 3);

            mTextBox = TextBoxes.CreateTextBoxMultiline(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.WriteCommentLabel));
            // The text box border and padding are zeroed so that the outer border and its padding
            // draw the only frame.
            mTextBox.BorderThickness = new Thickness(0);
            mTextBox.Padding = new Thickness(0);
            mTextBox.MinHeight = 0;

            mRecentCommentsPanel = new RecentCommentsPanel(wkId, recentComments, viewName);

            DockPanel commentsPanel = new DockPanel()
            {
                Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.Transparent)
            };

            commentsPanel.AddChildren(null, null, mTextBox, null, mRecentCommentsPanel);

            Child = commentsPanel;
        }

        TextBox mTextBox;
        RecentCommentsPanel mRecentCommentsPanel;
        /// <summary>
        /// Read by UpdateBrushes, and set only by the focus, pointer and error-state methods.
        /// </summary>
        bool mIsFocused;
        bool mIsPointerHover;
        bool mbIsEmptyErrorMessage;
    }

}
