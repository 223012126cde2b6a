/*
 * Covers the standalone ImageDiffWindow and the row comparison in ImageDifferences. The window
 * test opens the window through ImageDiffWindow.Show, captures the instance from the window-opened
 * event, switches to the difference view, then turns on properties and scans the Text of every
 * descendant for each side's symbolic name and resolution. The pixel test calls DiffRow directly
 * on two rows of different length.
 */
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless.XUnit;

using Codice.CM.Client.Differences;

using ImagesAvalonia.ImageDiff;
using ImagesAvalonia.ImageDiff.Views.Differences;
using ImagesAvalonia.ImageDiff.Views.SideBySide;

using SkiaSharp;

using Xunit;

namespace Gluon.Tests
{
    public class ImageDiffTests : TempConfigDir
    {
        [AvaloniaFact]
        public void TheWindowShowsBothImagesTheirDifferenceAndEachImageSize()
        {
            ImageDiffWindow window = ShowWindow(WritePng("left.png", 16, 8), WritePng("right.png", 4, 4));
            // The side-by-side view is built first, and the test waits for it before switching
            // views.
            Ui.RunJobsUntil(() => Ui.Descendants<SideBySideView>(window).Length == 1);

            Ui.Click(Ui.ButtonWith(window, "Difference"));
            Ui.RunJobsUntil(() => Ui.Descendants<DifferencesView>(window).Length == 1);
            Assert.Single(Ui.Descendants<DifferencesView>(window));

            ToggleButton properties = (ToggleButton)Ui.ButtonWith(window, "Show properties");
            properties.IsChecked = true;
            Ui.Click(properties);

            // The properties text is gathered from all descendants rather than from one named
            // control.
            string shown = ShownText(window);
            Assert.Contains("left.png#cs:1", shown);
            Assert.Contains("Display resolution: 16 x 8", shown);
            Assert.Contains("Display resolution: 4 x 4", shown);
            window.Close();
        }

        [Fact]
        public void TheDifferenceMarksExactlyTheChangedPixels()
        {
            int[] diffRow = new int[4];
            // Left has 3 pixels and right has 4. Index 1 differs (BLUE vs RED), and index 3 exists
            // only on the right, so both are marked MAGENTA. Indexes 0 and 2 are equal, are not
            // marked, and get the same value as each other.
            ImageDifferences.DiffRow(new int[] { BLUE, BLUE, BLUE }, new int[] { BLUE, RED, BLUE, BLUE }, diffRow);

            Assert.Equal(new bool[] { false, true, false, true }, diffRow.Select(p => p == MAGENTA));
            Assert.Equal(diffRow[0], diffRow[2]);
        }

        /// <summary>
        /// The class handler is removed when the using block ends, so the window is captured only
        /// if its opened event fires while Show is running.
        /// </summary>
        static ImageDiffWindow ShowWindow(string leftFile, string rightFile)
        {
            ImageDiffWindow result = null;
            using (Window.WindowOpenedEvent.AddClassHandler<ImageDiffWindow>((w, e) => result = w))
            {
                ImageDiffWindow.Show("image.png", leftFile, rightFile,
                    "left.png#cs:1", "right.png#cs:2", ComparisonMethodTypes.AllAreSignificant);
            }

            return result;
        }

        string WritePng(string name, int width, int height)
        {
            string path = Path.Combine(TempDir, name);
            using (SKBitmap bitmap = new SKBitmap(width, height))
            using (FileStream stream = File.Create(path))
                bitmap.Encode(stream, SKEncodedImageFormat.Png, 100);

            return path;
        }

        /// <summary>
        /// Uses reflection to find a public string property named Text on each descendant. Controls
        /// without one yield null, which string.Join writes as an empty line.
        /// </summary>
        static string ShownText(Control control)
        {
            return string.Join("\n", Ui.Descendants<Control>(control).Select(c => c.GetType()
                .GetProperties().FirstOrDefault(p => p.Name == "Text" && p.PropertyType == typeof(string))
                ?.GetValue(c)));
        }

        /// <summary>
        /// Pixels are packed into ints; unchecked is needed because these literals exceed
        /// int.MaxValue.
        /// </summary>
        const int BLUE = unchecked((int)0xFFFF0000);
        const int RED = unchecked((int)0xFF0000FF);
        const int MAGENTA = unchecked((int)0xFFFF00FF);
    }
}
