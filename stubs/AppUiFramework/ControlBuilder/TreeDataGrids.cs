// Stand-in for the AppUiFramework UI toolkit: builds the tree data grids of the UI and their template columns (the
// item search results' one too), and lights up the row under the pointer.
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

        public static TemplateColumn<T> CreateTemplateColumn<T>(Func<Control> buildCell)
        {
            return new TemplateColumn<T>(
                null, new FuncDataTemplate<T>((node, scope) => buildCell()), null, GridLength.Star);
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

        public static void AddRowHoverHighlight(TreeDataGridRow row)
        {
            if (row == null || row.Classes.Contains(HOVER_HIGHLIGHT))
                return;

            row.Classes.Add(HOVER_HIGHLIGHT);
            row.PointerEntered += (sender, args) =>
                row.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.HighlightListItem);
            row.PointerExited += (sender, args) => row.ClearValue(TemplatedControl.BackgroundProperty);
        }

        const string HOVER_HIGHLIGHT = "hoverHighlight";
    }
}
