/*
 * Extends Math.Max and Math.Min to three and four arguments by nesting the two-argument calls; int
 * overloads exist only for Max.
 */
using System;

namespace XMergeAvalonia
{
    class MathExtensions
    {
        public static double Max(double w, double x, double y)
        {
            // Nesting gives the same result as a left-to-right scan; for doubles, a NaN in any
            // argument yields NaN, as with Math.Max.
            return Math.Max(w, Math.Max(x, y));
        }

        public static double Max(double w, double x, double y, double z)
        {
            return Math.Max(w, Math.Max(x, Math.Max(y, z)));
        }

        public static int Max(int w, int x, int y)
        {
            return Math.Max(w, Math.Max(x, y));
        }

        public static int Max(int w, int x, int y, int z)
        {
            return Math.Max(w, Math.Max(x, Math.Max(y, z)));
        }

        /// <summary>
        /// Min(5, 2, 9) evaluates Math.Min(2, 9) = 2 first, then Math.Min(5, 2) = 2.
        /// </summary>
        public static double Min(double w, double x, double y)
        {
            return Math.Min(w, Math.Min(x, y));
        }

        public static double Min(double w, double x, double y, double z)
        {
            return Math.Min(w, Math.Min(x, Math.Min(y, z)));
        }
    }
}
