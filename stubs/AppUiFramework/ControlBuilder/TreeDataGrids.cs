// Stand-in for the AppUiFramework UI toolkit: builds the tree data grids of the UI, lights up the row under the pointer,
// and builds the column of the item search results.
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;

using Codice.Client.Common;

using AppUiFramework.Theme;

namespace AppUiFramework.ControlBuilder
{
    public static class TreeDataGrids
    {
        public static TreeDataGrid CreateTreeDataGrid(Thickness borderThickness)
        {
            TreeDataGrid result = new TreeDataGrid();
            result.BorderThickness = borderThickness;
            result.BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.BorderColor);
            return result;
        }

        public static void AddRowHoverHighlight(TreeDataGridRow row)
        {
            if (row == null || row.Classes.Contains(HOVER_HIGHLIGHT))
                return;

            row.Classes.Add(HOVER_HIGHLIGHT);
            row.PointerEntered += (sender, args) =>
                row.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.HighlightListItem);
            row.PointerExited += (sender, args) => row.ClearValue(TemplatedControl.BackgroundProperty);
        }

        public static TemplateColumn<PathSearchResult> CreateTemplateColumn(
            Func<PathSearchResult, Control> buildCell, bool bCanUserResize)
        {
            TemplateColumnOptions<PathSearchResult> options = new TemplateColumnOptions<PathSearchResult>();
            options.CanUserResizeColumn = bCanUserResize;

            return new TemplateColumn<PathSearchResult>(
                null,
                new FuncDataTemplate<PathSearchResult>((item, scope) => buildCell(item)),
                null,
                new GridLength(1, GridUnitType.Star),
                options);
        }

        const string HOVER_HIGHLIGHT = "hoverHighlight";
    }
}
