/*
 * Draws a narrow overview strip on the right edge of a diff. Each change appears as a colored mark
 * placed in proportion to its line among all lines. A click is reported to the listener as a line
 * number.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;

using AppUiFramework.Theme;

using Codice.CM.Client.Differences.Graphic;

using ColorConverter = AppUiFramework.ColorConverter;

namespace XMergeAvalonia
{
    internal interface IDiffSummaryListener
    {
        void Clicked(int line);
    }

    internal class ScrollSummaryView : Control
    {
        internal ScrollSummaryView(IDiffSummaryListener listener)
        {
            mListener = listener;
            Width = WIDTH;
            Cursor = new Cursor(StandardCursorType.Hand);
            DockPanel.SetDock(this, Dock.Right);
        }

        internal void UpdateDrawingInfo(List<DiffSummaryDraw> draws, int totalLines)
        {
            mDraws = draws;
            mTotalLines = totalLines;
            InvalidateVisual();
        }

        public override void Render(DrawingContext context)
        {
            context.FillRectangle(ThemeBrushes.GetBrush(ThemeBrushes.Name.LineDifferencesMargin), new Rect(Bounds.Size));

            if (mTotalLines == 0)
                return;

            double lineHeight = Bounds.Height / mTotalLines;

            foreach (DiffSummaryDraw draw in mDraws)
            {
                ArgbColor color = draw.Color;
                IBrush brush = new SolidColorBrush(ColorConverter.GetColor(new ArgbColor(0xFF, color.R, color.G, color.B)));
                double height = Math.Max(draw.NumLines * lineHeight, MIN_MARK_HEIGHT);

                context.FillRectangle(brush, new Rect(MARGIN, draw.InitialLine * lineHeight, WIDTH - 2 * MARGIN, height));
            }
        }

        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            base.OnPointerPressed(e);

            if (mTotalLines == 0 || Bounds.Height == 0)
                return;

            mListener.Clicked((int)(e.GetPosition(this).Y / Bounds.Height * mTotalLines));
        }

        /// <summary>
        /// Starts empty so that Render and the first update always have a list to work with.
        /// </summary>
        List<DiffSummaryDraw> mDraws = new List<DiffSummaryDraw>();
        int mTotalLines;

        readonly IDiffSummaryListener mListener;

        const double WIDTH = 14;
        const double MARGIN = 2;
        const double MIN_MARK_HEIGHT = 3;
    }
}
