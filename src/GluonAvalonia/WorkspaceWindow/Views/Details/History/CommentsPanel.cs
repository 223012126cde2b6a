/*
 * A read-only panel that shows a bold, localized title docked at the top and a wrapping multi-line
 * text box for a comment below it.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using PlasticGui;

namespace GluonAvalonia.WorkspaceWindow.Views.Details.History
{
    internal class CommentsPanel : DockPanel
    {
        internal CommentsPanel()
        {
            BuildComponents();
        }

        internal void SetComment(string comment)
        {
            // A null comment shows as an empty box.
            mCommentTextBox.Text = comment ?? string.Empty;
        }

        void BuildComponents()
        {
            TextBlock title = new TextBlock();
            title.Text = PlasticLocalization.GetString(PlasticLocalization.Name.Comments);
            title.FontWeight = FontWeight.Bold;
            title.Margin = new Avalonia.Thickness(5);
            DockPanel.SetDock(title, Dock.Top);

            mCommentTextBox = new TextBox();
            mCommentTextBox.IsReadOnly = true;
            mCommentTextBox.AcceptsReturn = true;
            mCommentTextBox.TextWrapping = TextWrapping.Wrap;
            mCommentTextBox.VerticalAlignment = VerticalAlignment.Stretch;

            Children.Add(title);
            // Added last so the DockPanel's last-child fill gives the text box all space below the
            // title.
            Children.Add(mCommentTextBox);
        }

        TextBox mCommentTextBox;
    }
}
