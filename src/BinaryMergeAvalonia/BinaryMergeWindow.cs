/*
 * Resolves a binary merge by letting the user keep one whole contributor as the result.
 * Construction builds a three-row grid for source, base and destination. Each row has a colored
 * tag, a name with size and modification date, and a keep button whose Tag holds that
 * contributor's path. A keep click asks for a result path if none is set, copies the chosen file
 * there through ContributorSaver, and closes the window. Any failure leaves the window open, and
 * Cancel just closes it.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Exceptions;

using Codice.Client.Common.Threading;
using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Client.Differences.Merge;

using ImagesGui.ItemPreview.Readers;
using MergetoolGui;
using MergetoolGui.Merge;
using PlasticGui;

using XMergeAvalonia;

namespace BinaryMergeAvalonia
{
    internal class BinaryMergeWindow : PlasticWindowBase
    {
        /// <summary>
        /// These three are assigned by BuildComponents during construction, so they are set once
        /// the constructor returns.
        /// </summary>
        internal Button KeepSourceButton { get { return mKeepSourceButton; } }
        internal Button KeepBaseButton { get { return mKeepBaseButton; } }
        internal Button KeepDestinationButton { get { return mKeepDestinationButton; } }

        internal BinaryMergeWindow(MergeToolInfo toolInfo)
            : base(PlasticWindowBase.ZoomResizeBehaviour.Disabled)
        {
            mToolInfo = toolInfo;

            Icon = PlasticImages.GetApplicationWindowIcon();
            Title = string.Format("{0} - {1}",
                MergetoolLocalization.GetString(MergetoolLocalization.Name.BinaryMergeWindowTitle),
                MergeWindowTitle.GetWindowTitle(toolInfo));
            // The window sizes itself around the grid but never gets narrower than MIN_WIDTH.
            SizeToContent = SizeToContent.WidthAndHeight;
            MinWidth = MIN_WIDTH;

            BuildComponents();
        }

        /// <summary>
        /// In an async void handler, exceptions thrown after an await cannot reach the caller, so
        /// this catch is what handles them.
        /// </summary>
        async void KeepButton_Click(object sender, EventArgs e)
        {
            try
            {
                // A cancelled save dialog returns here, and the window stays open for another
                // choice.
                if (!await AskForResultFileIfNotSet())
                    return;

                // The sender's Tag is the contributor path stored in AddContributor. When saving
                // reports false, the window stays open.
                if (!ContributorSaver.SaveFileAs((string)((Button)sender).Tag, mToolInfo.ResultFile))
                    return;

                Close();
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        void CancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Returns true when ResultFile is already set or the user picks one now. The picked path
        /// is stored on mToolInfo, so later clicks don't ask again. A cancelled pick stores an
        /// empty or null path and returns false, so the next click asks again.
        /// </summary>
        async Task<bool> AskForResultFileIfNotSet()
        {
            if (!string.IsNullOrEmpty(mToolInfo.ResultFile))
                return true;

            // The destination contributor's file name, from Right, is handed to the save dialog.
            mToolInfo.ResultFile = await FileSystemOperation.GetSaveDestinationPath(this,
                MergetoolLocalization.GetString(MergetoolLocalization.Name.SaveMergetoolResultFileCaption),
                mToolInfo.Right.FileName);

            return !string.IsNullOrEmpty(mToolInfo.ResultFile);
        }

        void BuildComponents()
        {
            // Column 0 holds the tag and column 2 the button, both sized to content, while column
            // 1 (the description) takes the remaining width. Rows 0, 1 and 2 are source, base and
            // destination.
            Grid contributors = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                RowDefinitions = new RowDefinitions("Auto,Auto,Auto"),
                Margin = new Thickness(0, 10)
            };

            mKeepSourceButton = AddContributor(contributors, 0, "S", mToolInfo.Left,
                MergetoolLocalization.Name.SourceHeaderLabel, MergetoolLocalization.Name.KeepSourceButton,
                ColorConfiguration.Value.DefaultSourceColor);
            mKeepBaseButton = AddContributor(contributors, 1, "B", mToolInfo.Base,
                MergetoolLocalization.Name.BaseHeaderLabel, MergetoolLocalization.Name.KeepBaseButton,
                ColorConfiguration.Value.DefaultBaseColor);
            mKeepDestinationButton = AddContributor(contributors, 2, "D", mToolInfo.Right,
                MergetoolLocalization.Name.DstHeaderLabel, MergetoolLocalization.Name.KeepDestinationButton,
                ColorConfiguration.Value.DefatultDestinationColor);

            Button cancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            cancelButton.HorizontalAlignment = HorizontalAlignment.Right;
            mEventExceptionsCatcher.SetClickEvent(cancelButton, CancelButton_Click);

            Content = EntriesPacker.CreateVPanel(0,
                ControlBuilder.TextBlocks.CreateTextBlock(MergetoolLocalization.GetString(
                    MergetoolLocalization.Name.PickTheResultContributorLabel)),
                contributors,
                cancelButton);
            ((Panel)Content).Margin = ControlBuilder.Margin.DefaultAll;
        }

        /// <summary>
        /// Fills one grid row with a tag, a description and a keep button, and returns the button
        /// so the caller can keep it in a field.
        /// </summary>
        Button AddContributor(
            Grid grid,
            int row,
            string tag,
            MergeFileInfo fileInfo,
            MergetoolLocalization.Name header,
            MergetoolLocalization.Name keepAction,
            ArgbColor color)
        {
            ContributorColorTag colorTag = new ContributorColorTag(tag);
            colorTag.SetColor(color);
            colorTag.VerticalAlignment = VerticalAlignment.Top;

            TextBlock title = ControlBuilder.TextBlocks.CreateTextBlock(string.Format("{0}: {1}",
                MergetoolLocalization.GetString(header), GetName(fileInfo)));
            title.FontWeight = FontWeight.Bold;

            Panel description = EntriesPacker.CreateVPanel(2, title,
                ControlBuilder.TextBlocks.CreateDescriptionTextBlock(
                    mPropertiesReader.GetFileSystemEntryProperties(fileInfo.FileName, false)));
            description.Margin = new Thickness(8, 0);

            Button keepButton = ControlBuilder.Buttons.CreateButton(MergetoolLocalization.GetString(keepAction));
            keepButton.Tag = fileInfo.FileName;
            // Whether the file exists is checked only once, while the row is built; a missing file
            // leaves the button disabled for the window's lifetime.
            keepButton.IsEnabled = File.Exists(fileInfo.FileName);
            keepButton.VerticalAlignment = VerticalAlignment.Top;
            keepButton.HorizontalAlignment = HorizontalAlignment.Stretch;
            mEventExceptionsCatcher.SetClickEvent(keepButton, KeepButton_Click);

            AddToGrid(grid, colorTag, row, 0);
            AddToGrid(grid, description, row, 1);
            AddToGrid(grid, keepButton, row, 2);
            return keepButton;
        }

        /// <summary>
        /// Keeps the control's own left and right margins but sets top to 0 and bottom to
        /// ROW_SPACING. For example, the description's (8,0) margin becomes (8,0,8,10).
        /// </summary>
        static void AddToGrid(Grid grid, Control control, int row, int column)
        {
            Grid.SetRow(control, row);
            Grid.SetColumn(control, column);
            control.Margin = new Thickness(control.Margin.Left, 0, control.Margin.Right, ROW_SPACING);
            grid.Children.Add(control);
        }

        /// <summary>
        /// A non-empty symbolic name wins. Otherwise only the last path segment is shown, e.g.
        /// /tmp/x/a.png shows as a.png.
        /// </summary>
        static string GetName(MergeFileInfo fileInfo)
        {
            return string.IsNullOrEmpty(fileInfo.SymbolicName) ?
                Path.GetFileName(fileInfo.FileName) : fileInfo.SymbolicName;
        }

        Button mKeepSourceButton;
        Button mKeepBaseButton;
        Button mKeepDestinationButton;

        readonly MergeToolInfo mToolInfo;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        /// <summary>
        /// Only size and modification date are read for each contributor's description line.
        /// </summary>
        readonly FilePropertiesReader mPropertiesReader = new FilePropertiesReader(
            FileProperties.Size | FileProperties.ModificationDate);

        const double MIN_WIDTH = 480;
        const double ROW_SPACING = 10;
    }
}
