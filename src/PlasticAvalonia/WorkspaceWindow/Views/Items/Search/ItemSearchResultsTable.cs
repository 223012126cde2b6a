/*
 * Builds a header-less, single-select TreeDataGrid that lists path search results. Each row is a
 * custom panel showing a file or directory icon, the item name with the parts that match the
 * search text in bold, and a formatted path underneath. The search text is pulled through a
 * callback each time a cell is built, so rows always highlight against the current query. Update
 * swaps the whole item list in the flat data source.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Selection;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.Client.Common;

using AppUiFramework;

using PlasticGui.WorkspaceWindow.Items;

namespace PlasticAvalonia.WorkspaceWindow.Views.Items.Search
{
    internal class ItemSearchResultsTable
    {
        internal TreeDataGrid Table { get { return mTable; } }

        internal ItemSearchResultsTable(
            ISearchResultPathFormatter pathFormatter,
            System.Func<string> fetchSearchText)
        {
            mPathFormatter = pathFormatter;
            mFetchSearchText = fetchSearchText;

            BuildComponents();
        }

        /// <summary>
        /// Replaces the data source's items in one step. Callers that need to keep the selection
        /// must restore it afterwards, as ItemSearchViewController.Update does.
        /// </summary>
        internal void Update(System.Collections.Generic.List<PathSearchResult> results)
        {
            mSource.Items = results;
        }

        void BuildComponents()
        {
            mTable = ControlBuilder.TreeDataGrids.CreateTreeDataGrid(new Thickness(0));
            mTable.ShowColumnHeaders = false;

            mSource = BuildTableSource();

            ((ITreeSelectionModel)mSource.Selection).SingleSelect = true;

            // The source is assigned between BeginInit and EndInit so the grid applies it as part
            // of one initialization pass.
            mTable.BeginInit();
            mTable.Source = mSource;
            mTable.EndInit();
        }

        /// <summary>
        /// The source starts with no items and gets a single template column, so each row is drawn
        /// entirely by BuildCellControl.
        /// </summary>
        FlatTreeDataGridSource<PathSearchResult> BuildTableSource()
        {
            FlatTreeDataGridSource<PathSearchResult> result =
                new FlatTreeDataGridSource<PathSearchResult>(null);

            result.Columns.Add(AppUiFramework.ControlBuilder.TreeDataGrids.CreateTemplateColumn(
                BuildCellControl,
                false));

            return result;
        }

        Control BuildCellControl(PathSearchResult searchResult)
        {
            // A null result yields no cell content instead of throwing on the property accesses
            // below.
            if (searchResult == null)
                return null;

            return CreatePathSearchResultPanel(searchResult, mPathFormatter, mFetchSearchText);
        }

        static Panel CreatePathSearchResultPanel(
            PathSearchResult searchResult,
            ISearchResultPathFormatter pathFormatter,
            System.Func<string> fetchSearchText)
        {
            Image img = ControlBuilder.Images.CreateImage(
                searchResult.IsDirectory ? PlasticImages.GetDirectoryIcon() : PlasticImages.GetFileIcon(searchResult.FullPath),
                16);
            img.Margin = ControlBuilder.Margin.DefaultRight;
            img.VerticalAlignment = VerticalAlignment.Center;

            StackPanel topItemData = new StackPanel { Orientation = Orientation.Horizontal };

            TextBlock resultNameTextBlock = ControlBuilder.TextBlocks.CreateTextBlock();

            // TextMatches returns consecutive segments of the name. Each one becomes its own Run,
            // bold when it matches the search text, so the segments together still spell out the
            // full name.
            foreach (TextMatches.TextMatch textMatch in TextMatches.Get(searchResult.Name, fetchSearchText.Invoke()))
            {
                FontWeight fontWeight = textMatch.Matches
                    ? FontWeight.Bold
                    : FontWeight.Normal;

                var resultNameInlines = resultNameTextBlock.Inlines;

                // If the text block has no inline collection, the segment is skipped and the name
                // is not highlighted.
                if (resultNameInlines == null)
                    continue;

                resultNameInlines.Add(new Avalonia.Controls.Documents.Run(textMatch.Text)
                {
                    FontWeight = fontWeight
                });
            }

            topItemData.Children.Add(resultNameTextBlock);
            topItemData.Margin = new Thickness(0, 0, 0, 3);

            TextBlock resultPathTextBlock = ControlBuilder.TextBlocks.CreateDescriptionTextBlock(
                pathFormatter.GetPath(searchResult));

            DockPanel infoPanel = new DockPanel { Margin = new Thickness(5) };

            infoPanel.AddChildren(
                new Control[] { topItemData, resultPathTextBlock },
                new Control[] {img});

            // A transparent background, unlike no background, makes the whole panel respond to hit
            // tests, so hovering or clicking anywhere in the row reaches the table handlers.
            return new Panel {
                Background = Avalonia.Media.Brushes.Transparent,
                Cursor = Cursors.Hand,
                Children = { infoPanel }
            };
        }

        FlatTreeDataGridSource<PathSearchResult> mSource;
        readonly ISearchResultPathFormatter mPathFormatter;
        readonly System.Func<string> mFetchSearchText;

        TreeDataGrid mTable;
    }
}
