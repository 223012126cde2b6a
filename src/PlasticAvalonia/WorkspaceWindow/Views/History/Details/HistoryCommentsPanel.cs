/*
 * Shows a commit comment as a bold first line with an expand button, and puts the rest in a
 * selectable, wrapped text block inside a height-limited scroll viewer. The expand button appears
 * only for multi-line comments and toggles the rest. The expanded state carries over between
 * SetComment calls until CollapseComments or a click changes it. Dispose removes the click
 * handler.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.History.Details
{
    internal class HistoryCommentsPanel : DockPanel
    {
        internal TextBlock FirstLineCommentLabel { get { return mFirstLineCommentLabel; } }

        internal HistoryCommentsPanel()
            : this(DEFAULT_MAX_HEIGHT, new Thickness(0))
        {
        }

        internal HistoryCommentsPanel(double maxHeight, Thickness textMargin)
        {
            BuildComponents(maxHeight, textMargin);
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mExpandButton, ExpandButton_Click);
        }

        internal void SetComment(string comment, bool isShelve)
        {
            // Trims the comment and splits it once at the first newline. Example: "Fix
            // bug\r\nDetails" gives "Fix bug\r" and "Details". A null or blank comment becomes a
            // single empty part.
            string[] lines = (comment ?? string.Empty).Trim().Split('\n', 2);

            // The trailing carriage return left by Windows line endings is removed. An empty first
            // line shows the shelve hint or the no-comment text instead.
            mFirstLineCommentLabel.Text = lines[0].Length > 0 ?
                lines[0].TrimEnd('\r') : GetEmptyCommentText(isShelve);
            mRestOfCommentLabel.Text = lines.Length > 1 ? lines[1] : string.Empty;

            mExpandButton.IsVisible = lines.Length > 1;
            // The rest is shown only when it exists and the panel is currently expanded.
            mRestOfCommentScroll.IsVisible = lines.Length > 1 && mIsExpanded;
        }

        internal void CollapseComments()
        {
            // The flag is cleared as well, so the next SetComment keeps the rest hidden.
            mIsExpanded = false;
            mRestOfCommentScroll.IsVisible = false;
        }

        void ExpandButton_Click(object sender, RoutedEventArgs e)
        {
            mIsExpanded = !mIsExpanded;
            mRestOfCommentScroll.IsVisible = mIsExpanded;
        }

        static string GetEmptyCommentText(bool isShelve)
        {
            return PlasticLocalization.GetString(isShelve ?
                PlasticLocalization.Name.WriteShelveCommentHint :
                PlasticLocalization.Name.NoComment);
        }

        void BuildComponents(double maxHeight, Thickness textMargin)
        {
            mFirstLineCommentLabel = TextBlocks.CreateTextBlock();
            mFirstLineCommentLabel.FontWeight = Avalonia.Media.FontWeight.SemiBold;
            mFirstLineCommentLabel.TextWrapping = Avalonia.Media.TextWrapping.Wrap;
            mFirstLineCommentLabel.VerticalAlignment = VerticalAlignment.Center;
            mFirstLineCommentLabel.Margin = textMargin;

            mExpandButton = Buttons.CreateSmallFlatButton(
                PlasticImages.GetImage(PlasticImages.Name.ArrowDown));
            mExpandButton.VerticalAlignment = VerticalAlignment.Top;
            mExpandButton.IsVisible = false;
            mEventExceptionsCatcher.SetClickEvent(mExpandButton, ExpandButton_Click);

            mRestOfCommentLabel = TextBlocks.CreateSelectableTextBlock();
            mRestOfCommentLabel.TextWrapping = Avalonia.Media.TextWrapping.Wrap;
            mRestOfCommentLabel.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.Text_Description);
            mRestOfCommentLabel.Margin = textMargin;

            mRestOfCommentScroll = new ScrollViewer();
            mRestOfCommentScroll.MaxHeight = maxHeight;
            mRestOfCommentScroll.Content = mRestOfCommentLabel;
            mRestOfCommentScroll.IsVisible = false;

            DockPanel firstLinePanel = new DockPanel();
            firstLinePanel.AddChildren(null, null, mFirstLineCommentLabel, mExpandButton);

            this.AddChildren(firstLinePanel, null, mRestOfCommentScroll);
        }

        TextBlock mFirstLineCommentLabel;
        SelectableTextBlock mRestOfCommentLabel;
        ScrollViewer mRestOfCommentScroll;
        Button mExpandButton;
        /// <summary>
        /// Starts expanded, so the first multi-line comment shows in full.
        /// </summary>
        bool mIsExpanded = true;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// Used with a zero text margin by the parameterless constructor.
        /// </summary>
        const double DEFAULT_MAX_HEIGHT = 120;
    }
}
