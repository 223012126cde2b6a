/*
 * Turns a path description with colored column ranges into Avalonia inline runs, one run per
 * region, with a background brush on each region that carries a color. Brushes are built once per
 * ArgbColor and then reused from a static cache.
 */
using System.Collections.Generic;

using Avalonia.Controls.Documents;
using Avalonia.Media;

using Codice.CM.Client.Differences.Graphic;

namespace PlasticAvalonia.WorkspaceWindow.Views
{
    internal static class GetInlines
    {
        internal static InlineCollection ForMovedItem(
            string pathDescription,
            List<ColorInsideLineTextRegion> movedColors)
        {
            InlineCollection result = new InlineCollection();
            foreach (ColorInsideLineTextRegion region in movedColors)
            {
                result.Add(BuildRunForRegion(pathDescription, region));
            }

            return result;
        }

        internal static Run BuildRunForRegion(
            string path,
            ColorInsideLineTextRegion region)
        {
            // Each region covers the columns from InitialColumn up to, but not including,
            // EndColumn. Example: InitialColumn 4 and EndColumn 9 give the five characters at
            // indexes 4 to 8.
            Run result = new Run(
                path.Substring(
                    region.InitialColumn,
                    region.EndColumn - region.InitialColumn));

            if (region.Color != null)
                result.Background = GetBackgroundBrush(region.Color);

            return result;
        }

        static IBrush GetBackgroundBrush(ArgbColor argbColor)
        {
            IBrush brush;

            if (mBrushes.TryGetValue(argbColor, out brush))
                return brush;

            // Each channel is cast to byte, which keeps only the low eight bits of a larger value.
            Color color = Color.FromArgb(
                (byte)argbColor.A,
                (byte)argbColor.R,
                (byte)argbColor.G,
                (byte)argbColor.B);

            brush = new SolidColorBrush(color, 1);

            mBrushes.Add(argbColor, brush);

            return brush;
        }

        /// <summary>
        /// Shared by all callers: a color is added the first time it is seen and returned from the
        /// cache after that.
        /// </summary>
        static Dictionary<ArgbColor, IBrush> mBrushes = new Dictionary<ArgbColor, IBrush>();
    }
}
