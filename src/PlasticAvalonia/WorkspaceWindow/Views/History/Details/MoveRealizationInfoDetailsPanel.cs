/*
 * Centered panel shown for a moved item. It has a heading and two rows, labelled source and
 * destination, each with a file icon and the path. Everything is built once in the constructor.
 * SetData only updates the two FilePanel rows, so it can be called again for each new move. The
 * two row labels get equal widths so that both paths start at the same horizontal position.
 */
using Avalonia.Controls;
using Avalonia.Layout;

using Codice.CM.Common;

using PlasticGui;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Theme;

namespace PlasticAvalonia.WorkspaceWindow.Views.History.Details
{
    internal class MoveRealizationInfoDetailsPanel : StackPanel
    {
        internal MoveRealizationInfoDetailsPanel()
        {
            BuildComponents();
        }

        internal void SetData(MoveRealizationInfo moveInfo)
        {
            // Only the paths change here; each row takes its icon from its own path.
            mSrcFilePanel.SetPath(moveInfo.SrcCmPath);
            mDstFilePanel.SetPath(moveInfo.DstCmPath);
        }

        void BuildComponents()
        {
            // The whole block is centered both ways inside its container, with a fourfold default
            // margin.
            Margin = AppUiFramework.ControlBuilder.Margin.DefaultAll * 4;
            HorizontalAlignment = HorizontalAlignment.Center;
            VerticalAlignment = VerticalAlignment.Center;

            TextBlock warningLabel = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.RealizationDetailsMovedFile));
            warningLabel.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Heading1);
            warningLabel.Margin = AppUiFramework.ControlBuilder.Margin.DefaultBottom * 3;
            warningLabel.HorizontalAlignment = HorizontalAlignment.Center;

            TextBlock srcLabel = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.SrcLabel));
            srcLabel.VerticalAlignment = VerticalAlignment.Center;
            srcLabel.FontWeight = Avalonia.Media.FontWeight.SemiBold;

            TextBlock dstLabel = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.DstLabel));
            dstLabel.VerticalAlignment = VerticalAlignment.Center;
            dstLabel.FontWeight = Avalonia.Media.FontWeight.SemiBold;

            DockPanel srcPanel = new DockPanel();

            DockPanel dstPanel = new DockPanel();
            dstPanel.Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop * 2;

            // The source and destination labels are given equal widths so the paths line up,
            // whatever the length of the localized label text.
            UniformControlWidth.MakeUniformWidths(
                new TextBlock[] { srcLabel, dstLabel });

            mSrcFilePanel = new FilePanel();
            mSrcFilePanel.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;

            mDstFilePanel = new FilePanel();
            mDstFilePanel.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;

            // Each row holds its label and its FilePanel. The destination row gets extra top
            // spacing through its margin.
            srcPanel.AddChildren(null, srcLabel, mSrcFilePanel);
            dstPanel.AddChildren(null, dstLabel, mDstFilePanel);

            Children.Add(warningLabel);
            Children.Add(srcPanel);
            Children.Add(dstPanel);
        }

        FilePanel mSrcFilePanel;
        FilePanel mDstFilePanel;

        /// <summary>
        /// One row showing a file icon next to a path.
        /// </summary>
        class FilePanel : DockPanel
        {
            internal FilePanel()
            {
                BuildComponents();
            }

            internal void SetPath(string path)
            {
                // The icon is chosen from the path, and the label shows the full path, not only
                // the file name.
                mFileImage.Source = PlasticImages.GetFileIcon(path);
                mFileNameLabel.Text = path;
            }

            void BuildComponents()
            {
                mFileImage = new Image();
                // The icon has a fixed 16 by 16 size and is centered vertically against the path
                // text.
                mFileImage.Width = mFileImage.Height = 16;
                mFileImage.VerticalAlignment = VerticalAlignment.Center;

                mFileNameLabel = TextBoxes.CreateSelectableLabel();
                mFileNameLabel.FontFamily = ThemeFontFamilies.GetFontFamily(
                    ThemeFontFamilies.Name.CodeEditor);
                mFileNameLabel.Foreground = ThemeBrushes.GetBrush(
                    ThemeBrushes.Name.GroupDescriptionGlyph);
                mFileNameLabel.VerticalContentAlignment = VerticalAlignment.Center;
                mFileNameLabel.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;
                // Setting the minimum height to zero lets the text box shrink to its content
                // height, so the row is not taller than it needs to be.
                mFileNameLabel.MinHeight = 0;

                this.AddChildren(null, mFileImage, mFileNameLabel);
            }

            Image mFileImage;
            TextBox mFileNameLabel;
        }
    }
}
