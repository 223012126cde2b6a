// Stand-in for the AppUiFramework UI toolkit: shows and hides the side parts of a grid and side panels (sizes set at
// once, no animation).
using System;

using Avalonia.Controls;

namespace AppUiFramework
{
    public static class ControlAnimation
    {
        public static void RestoreHorizontally(this Control control)
        {
            control.Width = double.NaN;
        }

        public static void MinimizeHorizontally(this Control control)
        {
            control.Width = 0;
        }

        public static class ForPanel
        {
            public static void RestoreVertically(Control control, double height)
            {
                control.Height = height;
                control.IsVisible = true;
            }

            public static void MinimizeVertically(Control control)
            {
                control.Height = 0;
                control.IsVisible = false;
            }
        }

        public static class ForGrid
        {
            public static void ExpandColumn(
                ColumnDefinition column, double size, double minSize,
                GridSplitter splitter, ColumnDefinition splitterColumn, Grid grid)
            {
                column.MinWidth = minSize;
                column.Width = new GridLength(size, GridUnitType.Pixel);
                splitterColumn.Width = GridLength.Auto;
                splitter.IsVisible = true;
            }

            public static void ResizeColumn(
                ColumnDefinition column, double fromSize, double toSize, double minSize,
                Control container, Action onStarted, Action onCompleted)
            {
                column.MinWidth = Math.Min(minSize, toSize);
                column.Width = new GridLength(toSize, GridUnitType.Pixel);
            }

            public static void ExpandRow(
                RowDefinition row, double size, double minSize,
                Grid grid, GridSplitter splitter, RowDefinition splitterRow)
            {
                row.MinHeight = minSize;
                row.Height = new GridLength(size, GridUnitType.Pixel);
                splitterRow.Height = GridLength.Auto;
                splitter.IsVisible = true;
            }

            public static void ExpandRow(
                RowDefinition row, double size, double minSize, Control container)
            {
                row.MinHeight = minSize;
                row.Height = new GridLength(size, GridUnitType.Pixel);
            }

            public static void MinimizeColumn(
                ColumnDefinition column, GridSplitter splitter,
                ColumnDefinition splitterColumn, Grid grid)
            {
                column.MinWidth = 0;
                column.Width = new GridLength(0, GridUnitType.Pixel);
                splitterColumn.Width = new GridLength(0);
                splitter.IsVisible = false;
            }

            public static void MinimizeRow(
                RowDefinition row, Grid grid,
                GridSplitter splitter, RowDefinition splitterRow)
            {
                row.MinHeight = 0;
                row.Height = new GridLength(0, GridUnitType.Pixel);
                splitterRow.Height = new GridLength(0);
                splitter.IsVisible = false;
            }

            public static void MinimizeRow(RowDefinition row, Control container)
            {
                row.MinHeight = 0;
                row.Height = new GridLength(0, GridUnitType.Pixel);
            }

            public static void SetColumnMaxWidth(ColumnDefinition column, double maxWidth)
            {
                column.MaxWidth = maxWidth;
            }

            public static void SetRowMaxHeight(RowDefinition row, double maxHeight)
            {
                row.MaxHeight = maxHeight;
            }
        }
    }
}
