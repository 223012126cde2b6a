/*
 * Holds the brushes and font sizes used to draw semantic diff trees. The setters are private, so
 * GetByDefault is the way shown to fill them in. Difference brushes are keyed by the adorner
 * captions for add, delete, change, move and rename.
 */
using System.Collections.Generic;

using Avalonia.Media;

using DiffAvalonia.Semantic.Visual.DrawingObjects;

namespace DiffAvalonia.Semantic.Visual.Drawing
{
    internal class DrawingProperties
    {
        internal IBrush NodeBackground { get; private set; }
        internal IBrush UsingsBackground { get; private set; }
        internal IBrush Foreground { get; private set; }
        internal IBrush ContainerBorder { get; private set; }
        internal IBrush SelectedBorder { get; private set; }
        internal IBrush AdornerBorder { get; private set; }
        internal IBrush AdornerHighlightedBorder { get; private set; }
        internal double CaptionFontSize { get; private set; }
        internal double AdornerFontSize { get; private set; }

        /// <summary>
        /// Captions are drawn at size 12 and adorner captions at size 9.
        /// </summary>
        internal static DrawingProperties GetByDefault()
        {
            DrawingProperties result = new DrawingProperties();
            result.NodeBackground = new SolidColorBrush(Color.FromRgb(0xE4, 0xE8, 0xEE));
            result.UsingsBackground = new SolidColorBrush(Color.FromRgb(0xF0, 0xEC, 0xE0));
            result.Foreground = Brushes.Black;
            result.ContainerBorder = Brushes.Gray;
            result.SelectedBorder = Brushes.DodgerBlue;
            result.AdornerBorder = Brushes.White;
            result.AdornerHighlightedBorder = Brushes.Black;
            result.CaptionFontSize = 12;
            result.AdornerFontSize = 9;
            return result;
        }

        /// <summary>
        /// A caption from the table gets its brush, and any other caption falls back to Gray. A
        /// null caption makes TryGetValue throw ArgumentNullException.
        /// </summary>
        internal IBrush GetDifferenceBrush(string caption)
        {
            IBrush result;
            return mDifferenceBrushes.TryGetValue(caption, out result) ? result : Brushes.Gray;
        }

        /// <summary>
        /// The collection initializer calls Add, so two equal caption constants would throw
        /// ArgumentException when DrawingProperties is constructed.
        /// </summary>
        readonly Dictionary<string, IBrush> mDifferenceBrushes = new Dictionary<string, IBrush>
        {
            { DifferenceDrawingAdorner.Captions.ADD, new SolidColorBrush(Color.FromRgb(0x3C, 0x9A, 0x4A)) },
            { DifferenceDrawingAdorner.Captions.DELETE, new SolidColorBrush(Color.FromRgb(0xD0, 0x40, 0x40)) },
            { DifferenceDrawingAdorner.Captions.CHANGE, new SolidColorBrush(Color.FromRgb(0xE0, 0x8A, 0x1E)) },
            { DifferenceDrawingAdorner.Captions.MOVE, new SolidColorBrush(Color.FromRgb(0x3A, 0x72, 0xD0)) },
            { DifferenceDrawingAdorner.Captions.RENAME, new SolidColorBrush(Color.FromRgb(0x8A, 0x4A, 0xC0)) }
        };
    }
}
