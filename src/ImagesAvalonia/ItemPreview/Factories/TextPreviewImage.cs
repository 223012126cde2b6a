using System.Globalization;

using Avalonia;
using Avalonia.Media;

using AppUiFramework.Theme;

namespace ImagesAvalonia.ItemPreview.Factories
{
    /// <summary>
    /// IImage that renders text in a monospace font with a 6-unit margin on every side. Its size is
    /// the width of the text, including trailing whitespace, and its height, each plus both
    /// margins. Draw maps the requested source rectangle of that area onto the destination
    /// rectangle. The formatted text is built once and reused by both the size calculation and
    /// Draw.
    /// </summary>
    internal class TextPreviewImage : IImage
    {
        internal string Text { get { return mText; } }

        internal TextPreviewImage(string text)
        {
            mText = text;
        }

        Size IImage.Size
        {
            get
            {
                FormattedText text = GetFormattedText();
                return new Size(text.WidthIncludingTrailingWhitespace + 2 * MARGIN, text.Height + 2 * MARGIN);
            }
        }

        void IImage.Draw(DrawingContext context, Rect sourceRect, Rect destRect)
        {
            // An empty source rectangle would make the scale below divide by zero.
            if (sourceRect.Width <= 0 || sourceRect.Height <= 0)
                return;

            // The source origin is moved to 0,0, then scaled, then moved to the destination. With
            // source 0,0,100,50 and dest 10,10,200,100 the scale is 2, so the text origin 6,6
            // lands at 22,22.
            Matrix transform =
                Matrix.CreateTranslation(-sourceRect.X, -sourceRect.Y) *
                Matrix.CreateScale(destRect.Width / sourceRect.Width, destRect.Height / sourceRect.Height) *
                Matrix.CreateTranslation(destRect.X, destRect.Y);

            using (context.PushClip(destRect))
            using (context.PushTransform(transform))
                context.DrawText(GetFormattedText(), new Point(MARGIN, MARGIN));
        }

        FormattedText GetFormattedText()
        {
            if (mFormattedText == null)
            {
                // The current culture and the theme's foreground brush are read once, when the
                // text is first built.
                mFormattedText = new FormattedText(
                    mText,
                    CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    new Typeface(FontFamily.Parse("monospace")),
                    FONT_SIZE,
                    ThemeBrushes.GetBrush(ThemeBrushes.Name.ColorTextForeground));
            }

            return mFormattedText;
        }

        FormattedText mFormattedText;

        readonly string mText;

        const double FONT_SIZE = 12;
        const double MARGIN = 6;
    }
}
