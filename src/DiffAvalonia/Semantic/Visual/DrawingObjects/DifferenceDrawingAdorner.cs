/*
 * Turns a semantic difference into the short lettered adorners shown beside a declaration. Added,
 * deleted and changed differences map to one caption each. A move is split by its flags into a
 * position adorner and a rename adorner. Clone makes a fresh adorner for a tree that must not
 * share instances with another.
 */
using System.Collections.Generic;
using Avalonia.Media;

using Codice.CM.SemanticMerge;

namespace DiffAvalonia.Semantic.Visual.DrawingObjects
{
    internal class DifferenceDrawingAdorner
    {
        internal class Captions
        {
            internal const string ADD = "A";
            internal const string DELETE = "D";
            internal const string CHANGE = "C";
            internal const string MOVE = "M";
            internal const string RENAME = "R";
        }

        /// <summary>
        /// Only the caption and the multi-file flag are copied. Brushes, rectangle, parent and
        /// highlight start at their defaults, so the copy can be laid out on its own.
        /// </summary>
        internal static DrawingAdorner Clone(DrawingAdorner adorner)
        {
            return new DrawingAdorner(adorner.Caption, adorner.IsMultifile);
        }

        /// <summary>
        /// Yields zero, one or two adorners. A difference type not handled below gives an empty
        /// list.
        /// </summary>
        internal static List<DrawingAdorner> GetDifferenceDrawingAdorners(Difference diff)
        {
            List<DrawingAdorner> drawDiffs = new List<DrawingAdorner>();

            switch(diff.Type)
            {
                case DifferenceType.ADDED:
                    drawDiffs.Add(new DrawingAdorner(Captions.ADD));
                    break;

                case DifferenceType.DELETED:
                    drawDiffs.Add(new DrawingAdorner(Captions.DELETE));
                    break;

                case DifferenceType.MOVED:
                    // A MOVED difference is expected to be a DiffMoved; the cast throws otherwise.
                    drawDiffs.AddRange(GetDiffMovedDrawingAdorners((DiffMoved)diff));
                    break;

                case DifferenceType.CHANGED:
                    drawDiffs.Add(new DrawingAdorner(Captions.CHANGE));
                    break;
            }

            return drawDiffs;
        }

        /// <summary>
        /// Both flags can be set: a move that also renamed gives ["M", "R"] in that order, and only
        /// the "M" adorner carries the multi-file flag.
        /// </summary>
        static List<DrawingAdorner> GetDiffMovedDrawingAdorners(DiffMoved moved)
        {
            List<DrawingAdorner> drawMoveds = new List<DrawingAdorner>();

            if (MovedTypesOperator.ContainsAny(moved.MovedType, MovedType.POSITION))
                drawMoveds.Add(
                    new DrawingAdorner(Captions.MOVE, moved.IsMultiFile()));

            if (MovedTypesOperator.ContainsAny(moved.MovedType, MovedType.NAME))
                drawMoveds.Add(new DrawingAdorner(Captions.RENAME));

            return drawMoveds;
        }
    }
}
