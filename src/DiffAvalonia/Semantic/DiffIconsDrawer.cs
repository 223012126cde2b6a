/*
 * Paints one diff icon: a rounded rectangle in the icon's colour with centred monospaced text and,
 * when the icon has actions, a small downward triangle beside the text. DrawIcon picks the text
 * brush and the layout, then passes the work to DrawIconText and DrawActionGlyph. Both helpers
 * shift their drawing one pixel right and down while the icon is pressed, so it looks pushed in.
 */
using Avalonia;
using Avalonia.Media;

using AppUiFramework.Theme;

namespace DiffAvalonia.Semantic
{
    internal static class DiffIconsDrawer
    {
        internal static void DrawIcon(
            DrawingContext gc,
            Rect targetRectangle,
            string text,
            Color backColor,
            bool bHasActions,
            bool bIsClicked,
            bool isHighlighted)
        {
            SolidColorBrush backBrush = new SolidColorBrush(backColor, 1);
            gc.FillRectangle(backBrush, targetRectangle, CORNER_WIDTH);

            // The hover colour is used only for icons that have actions; a highlighted icon
            // without actions keeps the normal text colour.
            IBrush brush = isHighlighted && bHasActions
                ? 
                ThemeBrushes.GetBrush(ThemeBrushes.Name.DiffIconHasActionsText)
                :
                ThemeBrushes.GetBrush(ThemeBrushes.Name.DiffIconText);

            if (bHasActions)
            {
                // The text moves 3 pixels left to make room for the glyph. For example, a 20-wide
                // icon with 10-wide text puts the text at (20 - 10) / 2 - 3 = 2.
                DrawIconText(gc, text, targetRectangle, brush, BUTTON_WITH_ACTIONS_XOFFSET, bIsClicked);
                DrawActionGlyph(gc, targetRectangle, brush, bIsClicked);
                return;
            }

            // Here bHasActions is false, so the pressed flag passed on is always false and icons
            // without actions never get the pressed shift.
            DrawIconText(gc, text, targetRectangle, brush, 0, bIsClicked && bHasActions);
        }

        static void DrawIconText(
            DrawingContext gc,
            string text,
            Rect targetRectangle,
            IBrush brush,
            double xOffset,
            bool isClicked)
        {
            FormattedText formattedText = new FormattedText(
                text,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(ThemeFontFamilies.GetFontFamily(ThemeFontFamilies.Name.Monospaced)),
                GLYPH_FONT_SIZE,
                brush);

            // Centres the text inside the rectangle using offsets relative to it; the rectangle's
            // X and Y are added only when drawing.
            double xText = (targetRectangle.Width - formattedText.Width) / 2 + xOffset;
            double yText = (targetRectangle.Height - formattedText.Height) / 2;

            if (isClicked)
            {
                xText += 1;
                yText += 1;
            }

            gc.DrawText(
                formattedText,
                new Point(targetRectangle.X + xText, targetRectangle.Y + yText));
        }

        static void DrawActionGlyph(
            DrawingContext context, 
            Rect targetRectangle,
            IBrush brush,
            bool isClicked)
        {
            double x = targetRectangle.X + ACTION_GLYPH_XPOS;
            double y = targetRectangle.Y + ACTION_GLYPH_YPOS;

            if (isClicked)
            {
                x += 1;
                y += 1;
            }

            // The glyph sits at a fixed offset of 11,7 from the icon's top-left corner whatever
            // the icon width, inside a 5 by 3 box.
            Rect actionGlyphRectangle = new Rect(x, y, ACTION_GLYPH_WIDTH, ACTION_GLYPH_HEIGHT);

            // Builds a closed triangle from top-left to top-right to bottom middle, a downward
            // arrow. For an icon at 40,0 the points are (51,7), (56,7) and (53.5,10).
            PathFigure figure = new PathFigure();
            figure.StartPoint = actionGlyphRectangle.Position;
            figure.Segments.Add(new LineSegment {  Point = new Point(actionGlyphRectangle.Right, actionGlyphRectangle.Top) });
            figure.Segments.Add(new LineSegment {  Point = new Point(
                actionGlyphRectangle.X + actionGlyphRectangle.Width / 2, actionGlyphRectangle.Bottom) });
            figure.IsClosed = true;

            PathFigures figures = new PathFigures();
            figures.Add(figure);

            context.DrawGeometry(brush, null,
                new PathGeometry
                {
                    Figures = figures
                });
        }

        /// <summary>
        /// CORNER_WIDTH is the corner radius of the background in pixels. The other constants are
        /// pixel offsets and sizes for the glyph and the text.
        /// </summary>
        const float CORNER_WIDTH = 2;
        const double BUTTON_WITH_ACTIONS_XOFFSET = -3;
        const double ACTION_GLYPH_WIDTH = 5;
        const double ACTION_GLYPH_HEIGHT = 3;
        const double ACTION_GLYPH_XPOS = 11;
        const double ACTION_GLYPH_YPOS = 7;
        const double GLYPH_FONT_SIZE = 8;
    }
}
