/*
 * Lays out a markdown source editor and a live preview side by side in a three-column grid: the
 * given TextBox, a GridSplitter and a MarkdownScrollViewer. Every text change reruns
 * MarkdownDetector on the text. Plain text hides the splitter and preview and collapses their
 * column. Markdown text renders into the preview and reopens the column. The TextBox comes from
 * the caller and is only restyled and placed here.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;

namespace PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.Attributes
{
    internal class MarkdownAttributeValueEditor : Grid
    {
        internal MarkdownAttributeValueEditor(TextBox valueBox)
        {
            valueBox.MinHeight = EDITOR_MIN_HEIGHT;
            valueBox.VerticalContentAlignment = VerticalAlignment.Top;
            valueBox.VerticalAlignment = VerticalAlignment.Stretch;
            valueBox.FontFamily = new FontFamily(MONO_FONT_FAMILY);
            valueBox.HorizontalAlignment = HorizontalAlignment.Stretch;
            ScrollViewer.SetVerticalScrollBarVisibility(valueBox, ScrollBarVisibility.Auto);

            mPreview = MarkdownPreview.Create();
            mPreview.MinHeight = EDITOR_MIN_HEIGHT;
            mPreview.IsVisible = false;
            mPreview.HorizontalAlignment = HorizontalAlignment.Stretch;
            mPreview.VerticalAlignment = VerticalAlignment.Stretch;

            mSplitter = new GridSplitter();
            mSplitter.Width = 4;
            mSplitter.HorizontalAlignment = HorizontalAlignment.Center;
            mSplitter.VerticalAlignment = VerticalAlignment.Stretch;
            mSplitter.ResizeDirection = GridResizeDirection.Columns;
            mSplitter.IsVisible = false;

            // The preview column starts at zero stars with no minimum, so the text box fills the
            // row until markdown is detected.
            ColumnDefinition col0 = new ColumnDefinition(1, GridUnitType.Star);
            col0.MinWidth = PANE_MIN_WIDTH;
            ColumnDefinition col1 = new ColumnDefinition(GridLength.Auto);
            ColumnDefinition col2 = new ColumnDefinition(0, GridUnitType.Star);
            col2.MinWidth = 0;

            ColumnDefinitions.Add(col0);
            ColumnDefinitions.Add(col1);
            ColumnDefinitions.Add(col2);

            mPreviewCol = col2;

            Grid.SetColumn(valueBox, 0);
            Grid.SetColumn(mSplitter, 1);
            Grid.SetColumn(mPreview, 2);

            Children.Add(valueBox);
            Children.Add(mSplitter);
            Children.Add(mPreview);

            mValueBox = valueBox;
            mValueBox.TextChanged += ValueBox_TextChanged;
            // Runs once for the initial text, so a value that already holds markdown opens with
            // its preview shown.
            UpdatePreview(mValueBox.Text ?? string.Empty);
        }

        void ValueBox_TextChanged(object sender, System.EventArgs e)
        {
            UpdatePreview(mValueBox.Text ?? string.Empty);
        }

        void UpdatePreview(string text)
        {
            bool isMarkdown = MarkdownDetector.IsMarkdown(text);
            if (!isMarkdown)
            {
                mPreview.IsVisible = false;
                mSplitter.IsVisible = false;
                // MinWidth is cleared before the width goes to zero; otherwise the 220 minimum
                // would keep an empty column open.
                mPreviewCol.MinWidth = 0;
                mPreviewCol.Width = new GridLength(0);
                return;
            }

            mPreview.Markdown = text;
            mPreview.IsVisible = true;
            mSplitter.IsVisible = true;
            mPreviewCol.MinWidth = PANE_MIN_WIDTH;

            // Only a zero width is replaced by 1 star, which gives text and preview equal halves
            // when the preview reappears. A width the user set by dragging the splitter is nonzero
            // and survives later edits, until plain text collapses the column again.
            if (mPreviewCol.Width.Value == 0)
                mPreviewCol.Width = new GridLength(1, GridUnitType.Star);
        }

        readonly TextBox mValueBox;
        readonly Markdown.Avalonia.MarkdownScrollViewer mPreview;
        readonly GridSplitter mSplitter;
        readonly ColumnDefinition mPreviewCol;

        const double EDITOR_MIN_HEIGHT = 260;
        const double PANE_MIN_WIDTH = 220;
        const string MONO_FONT_FAMILY = "Menlo,Consolas,Courier New,monospace";
    }
}
