/*
 * Shows the details of one annotated line: an author image docked on the left and, beside it, a
 * panel with an author/date row, a branch/changeset/changed-in-merge row, and a read-only
 * multiline comment box below them. The constructor builds every control once and keeps the ones
 * holding values in fields. SetAnnotatedLine only copies values from an AnnotatedLine into those
 * fields, so it can be called again and again to show different lines in the same view.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.Client.Commands;
using Codice.CM.Common;

using PlasticGui.WorkspaceWindow.Annotate;

using AppUiFramework;

namespace PlasticAvalonia.WorkspaceWindow.Views.Annotate
{
    internal class AnnotateLinePropertiesView : DockPanel
    {
        /// <summary>
        /// BuildComponents must run here because SetAnnotatedLine writes straight into the fields
        /// that the build methods create.
        /// </summary>
        internal AnnotateLinePropertiesView()
        {
            BuildComponents();
        }

        /// <summary>
        /// Overwrites every displayed value, so nothing from a previously shown line remains. line,
        /// its AnnotateInfo and AnnotateInfo.Rev are dereferenced without checks and must not be
        /// null. The author string feeds both the image view and the author text.
        /// </summary>
        internal void SetAnnotatedLine(AnnotatedLine line)
        {
            mAuthorImageView.SetAuthor(line.Author);
            mBranchTextField.Text = line.Branch;
            mCsTextField.Text = AnnotatedLineData.GetChangesetString(line);
            mAuthorTextField.Text = line.Author;
            // The timestamp is shown through its parameterless ToString, with no explicit format.
            mDateTextField.Text = line.AnnotateInfo.Rev.LocalTimeStamp.ToString();
            mChangedInMergeTextField.Text = AnnotatedLineData.GetLineChangedInMergeString(line);
            // A null comment shows as an empty box instead of throwing; otherwise tabs are turned
            // into spaces with ReplaceTabsBySpaces before display.
            mCommentTextView.Text = (line.AnnotateInfo.Rev.Comment == null) ?
                string.Empty :
                line.AnnotateInfo.Rev.Comment.ReplaceTabsBySpaces();
        }

        /// <summary>
        /// Child order matters in a DockPanel: the image docked Left is added first, and the
        /// properties panel is added last with no dock set, so it fills the remaining width.
        /// </summary>
        void BuildComponents()
        {
            Margin = new Thickness(5);
            Panel authorImageView = CreateAuthorImageView();
            Panel propertiesTextView = CreatePropertiesTextView();

            DockPanel.SetDock(authorImageView, Dock.Left);

            Children.Add(authorImageView);
            Children.Add(propertiesTextView);
        }

        /// <summary>
        /// Kept in mAuthorImageView so SetAnnotatedLine can update it. Top alignment holds the
        /// image at the top when the properties panel is taller, and the right margin of 5
        /// separates it from the text.
        /// </summary>
        Panel CreateAuthorImageView()
        {
            mAuthorImageView = new AnnotateAuthorView();
            mAuthorImageView.VerticalAlignment = VerticalAlignment.Top;
            mAuthorImageView.Margin = new Thickness(0, 0, 5, 0);
            return mAuthorImageView;
        }

        /// <summary>
        /// Both rows are docked Top in the order added, so author/date sits above branch/changeset.
        /// The comment view is added last and takes the remaining height.
        /// </summary>
        Panel CreatePropertiesTextView()
        {
            DockPanel panel = new DockPanel();

            Panel authorDateLineView = CreateAuthorDateLineView();
            Panel branchCsetLineView = CreateBranchCsetLineView();
            Control commentView = CreateCommentView();

            DockPanel.SetDock(authorDateLineView, Dock.Top);
            DockPanel.SetDock(branchCsetLineView, Dock.Top);

            panel.Children.Add(authorDateLineView);
            panel.Children.Add(branchCsetLineView);
            panel.Children.Add(commentView);

            return panel;
        }

        /// <summary>
        /// Read-only, so the comment can be viewed but not edited. It stays empty until
        /// SetAnnotatedLine fills it.
        /// </summary>
        Control CreateCommentView()
        {
            mCommentTextView = ControlBuilder.TextBoxes.CreateTextBoxMultiline(string.Empty);
            mCommentTextView.IsReadOnly = true;
            return mCommentTextView;
        }

        /// <summary>
        /// Builds a horizontal row of label/value pairs. Every label has a right margin of 5 before
        /// its value, and the date label also has a left margin of 10 that separates it from the
        /// author value.
        /// </summary>
        Panel CreateAuthorDateLineView()
        {
            StackPanel stackPanel = new StackPanel();
            stackPanel.Orientation = Orientation.Horizontal;

            TextBlock authorLabel =
                ControlBuilder.TextBlocks.CreateTextBlock(
                    PlasticGui.PlasticLocalization.GetString(PlasticGui.PlasticLocalization.Name.AnnotateAuthor));

            authorLabel.VerticalAlignment = VerticalAlignment.Center;
            ControlBuilder.TextBlocks.AddH5Class(authorLabel);
            authorLabel.Margin = new Thickness(0, 0, 5, 0);

            mAuthorTextField = ControlBuilder.TextBoxes.CreateSelectableLabel();
            mAuthorTextField.VerticalAlignment = VerticalAlignment.Center;
            // MinHeight 0 removes any minimum height the text box would otherwise keep, so the
            // field's height follows its content next to the centered label.
            mAuthorTextField.MinHeight = 0;

            TextBlock dateLabel =
                ControlBuilder.TextBlocks.CreateTextBlock(
                    PlasticGui.PlasticLocalization.GetString(PlasticGui.PlasticLocalization.Name.AnnotateDate));

            dateLabel.VerticalAlignment = VerticalAlignment.Center;
            ControlBuilder.TextBlocks.AddH5Class(dateLabel);
            dateLabel.Margin = new Thickness(10, 0, 5, 0);

            mDateTextField = ControlBuilder.TextBoxes.CreateSelectableLabel();
            mDateTextField.VerticalAlignment = VerticalAlignment.Center;
            mDateTextField.MinHeight = 0;

            stackPanel.Children.Add(authorLabel);
            stackPanel.Children.Add(mAuthorTextField);

            stackPanel.Children.Add(dateLabel);
            stackPanel.Children.Add(mDateTextField);

            return stackPanel;
        }

        /// <summary>
        /// Follows the same pattern as the author/date row, but with three pairs. The bottom margin
        /// of 5 leaves a gap above the comment box.
        /// </summary>
        Panel CreateBranchCsetLineView()
        {
            StackPanel stackPanel = new StackPanel();
            stackPanel.Orientation = Orientation.Horizontal;
            stackPanel.Margin = new Thickness(0, 0, 0, 5);

            TextBlock branchLabel =
                ControlBuilder.TextBlocks.CreateTextBlock(
                    PlasticGui.PlasticLocalization.GetString(PlasticGui.PlasticLocalization.Name.AnnotateBranch));

            branchLabel.VerticalAlignment = VerticalAlignment.Center;
            ControlBuilder.TextBlocks.AddH5Class(branchLabel);
            branchLabel.Margin = new Thickness(0, 0, 5, 0);

            mBranchTextField = ControlBuilder.TextBoxes.CreateSelectableLabel();
            mBranchTextField.VerticalAlignment = VerticalAlignment.Center;
            mBranchTextField.MinHeight = 0;

            TextBlock cSetLabel =
                ControlBuilder.TextBlocks.CreateTextBlock(
                    PlasticGui.PlasticLocalization.GetString(PlasticGui.PlasticLocalization.Name.AnnotateCs));

            cSetLabel.VerticalAlignment = VerticalAlignment.Center;
            ControlBuilder.TextBlocks.AddH5Class(cSetLabel);
            cSetLabel.Margin = new Thickness(10, 0, 5, 0);

            mCsTextField = ControlBuilder.TextBoxes.CreateSelectableLabel();
            mCsTextField.VerticalAlignment = VerticalAlignment.Center;
            mCsTextField.MinHeight = 0;

            TextBlock changedInMergeLabel =
                ControlBuilder.TextBlocks.CreateTextBlock(
                    PlasticGui.PlasticLocalization.GetString(PlasticGui.PlasticLocalization.Name.AnnotateChangedInMerge));

            changedInMergeLabel.VerticalAlignment = VerticalAlignment.Center;
            ControlBuilder.TextBlocks.AddH5Class(changedInMergeLabel);
            changedInMergeLabel.Margin = new Thickness(10, 0, 5, 0);

            mChangedInMergeTextField = ControlBuilder.TextBoxes.CreateSelectableLabel();
            mChangedInMergeTextField.VerticalAlignment = VerticalAlignment.Center;
            mChangedInMergeTextField.MinHeight = 0;

            stackPanel.Children.Add(branchLabel);
            stackPanel.Children.Add(mBranchTextField);

            stackPanel.Children.Add(cSetLabel);
            stackPanel.Children.Add(mCsTextField);

            stackPanel.Children.Add(changedInMergeLabel);
            stackPanel.Children.Add(mChangedInMergeTextField);
            return stackPanel;
        }

        /// <summary>
        /// Assigned by the build methods during construction and rewritten on each SetAnnotatedLine
        /// call.
        /// </summary>
        AnnotateAuthorView mAuthorImageView;

        TextBox mCsTextField;
        TextBox mBranchTextField;
        TextBox mAuthorTextField;
        TextBox mDateTextField;
        TextBox mChangedInMergeTextField;
        TextBox mCommentTextView;
    }
}
