/*
 * Checks the image diff controls under headless Avalonia. Each test writes blank PNG files into
 * the temporary directory with SkiaSharp and wraps their paths in a DiffViewerData whose symbolic
 * names end in "#cs:1" and "#cs:2". It then shows a control inside a window from Ui.ShowOwner and
 * pumps the dispatcher until a canvas or viewer has an image loaded. The big-file test first grows
 * one file so the control shows a message before any viewer, and the purged test marks the left
 * side as purged.
 */
using System.IO;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;

using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Common;

using DiffAvalonia;
using ImagesAvalonia.ImageDiff;
using ImagesAvalonia.ImageDiff.ImageViewer;
using ImagesAvalonia.ItemPreview.Factories;
using PlasticAvalonia.Diff;
using PlasticGui;

using SkiaSharp;

using Xunit;

namespace Gluon.Tests
{
    public class ImageDiffControlsTests : TempConfigDir
    {
        [AvaloniaFact]
        public void TheContentControlShowsTheImageOfAnAddedFile()
        {
            Window window = Ui.ShowOwner();
            ImageContentControl control = new ImageContentControl(window, CreateWorkspace(),
                PreviewGeneratorFactory.Get(), new BigFileDownloader(), new BigFileChecker());
            window.Content = control;

            // A null right file gives a single-sided entry, the case of an added file, and the
            // control still has to show the left image.
            control.ShowData(Data(WritePng("added.png", 16, 8), null));

            // Images load through queued jobs, so the dispatcher is pumped until some canvas
            // reports a non-default size; the assertion then repeats the same check.
            Ui.RunJobsUntil(() => HasImage(control));
            Assert.True(HasImage(control));
        }

        [AvaloniaFact]
        public void TheDiffControlShowsBothImages()
        {
            // The two sides get different sizes, 16 x 8 and 4 x 4, so two separate images are
            // decoded.
            ImageDiffControl control = ShowDiffControl(Data(WritePng("left.png", 16, 8), WritePng("right.png", 4, 4)));

            ImageDiffViewer viewer = Ui.Descendants<ImageDiffViewer>(control).Single();
            // Only the right image is waited for, and the left one is asserted as well.
            Ui.RunJobsUntil(() => viewer.RightImage != null);
            Assert.NotNull(viewer.LeftImage);
            Assert.NotNull(viewer.RightImage);
        }

        [AvaloniaFact]
        public void ABigFileShowsTheMessageAndItsButtonShowsTheDiff()
        {
            string right = WritePng("right.png", 4, 4);
            // SetLength on a stream opened for writing keeps the PNG bytes and pads the file to 10
            // * 1024 * 1024 + 1 = 10485761 bytes, just over 10 MiB, so the size check treats it as
            // big while the file still decodes once the diff is requested.
            using (FileStream stream = File.OpenWrite(right))
                stream.SetLength(10 * 1024 * 1024 + 1);

            ImageDiffControl control = ShowDiffControl(Data(WritePng("left.png", 16, 8), right));

            BigFileMessagePanel panel = Ui.Descendants<BigFileMessagePanel>(control).Single();
            // The message quotes the side's symbolic name from Data and the size rounded to whole
            // megabytes, here "10 MB".
            Assert.Contains("right.png#cs:2 (10 MB)", Ui.Descendants<TextBlock>(panel).First().Text);
            // No viewer exists until the user asks for the diff from the panel.
            Assert.Empty(Ui.Descendants<ImageDiffViewer>(control));

            Ui.Click(Ui.ButtonWith(panel, "Calculate diffs"));
            Ui.RunJobsUntil(() => Ui.Descendants<ImageDiffViewer>(control).Any(v => v.RightImage != null));
            Assert.NotNull(Ui.Descendants<ImageDiffViewer>(control).Single().LeftImage);
        }

        [AvaloniaFact]
        public void APurgedSideShowsThePurgedRevisionAndTheOtherSide()
        {
            DiffViewerData data = Data(WritePng("left.png", 16, 8), WritePng("right.png", 4, 4));
            // Marking the left side purged swaps it for a PurgedRevisionControl whose message
            // carries the symbolic name and the repository spec. HasImage is then run on that
            // control itself, so the loaded canvas the test waits for lies inside it.
            data.Left.IsPurged = true;

            ImageDiffControl control = ShowDiffControl(data);

            PurgedRevisionControl purged = Ui.Descendants<PurgedRevisionControl>(control).Single();
            Assert.Contains("left.png#cs:1, game@localhost:8087",
                Ui.Descendants<MessagePanel>(purged).First().Message);
            Ui.RunJobsUntil(() => HasImage(purged));
            Assert.True(HasImage(purged));
        }

        /// <summary>
        /// The control is built with every comparison difference counted as significant, and it
        /// becomes the window's content before ShowData so it is already in the visual tree when
        /// loading starts.
        /// </summary>
        ImageDiffControl ShowDiffControl(DiffViewerData data)
        {
            Window window = Ui.ShowOwner();
            ImageDiffControl result = new ImageDiffControl(window, CreateWorkspace(),
                new BigFileDownloader(), new BigFileChecker(), ComparisonMethodTypes.AllAreSignificant);
            window.Content = result;

            result.ShowData(data);
            return result;
        }

        /// <summary>
        /// Registers repository "game" and a workspace under TempDir that the controls receive;
        /// each test calls it once.
        /// </summary>
        WorkspaceInfo CreateWorkspace()
        {
            RepositorySpec repSpec = Plastic.API.CreateRepository("localhost:8087", "game").GetRepSpec();
            return Plastic.API.CreateWorkspace("game_wk", Path.Combine(TempDir, "game_wk"), repSpec);
        }

        /// <summary>
        /// Symbolic names are the file name plus a changeset suffix. With a null file,
        /// Path.GetFileName returns null and the name is just "#cs:2".
        /// </summary>
        static DiffViewerData Data(string leftFile, string rightFile)
        {
            DiffViewerData result = new DiffViewerData();
            result.Left = new EntryData { File = leftFile, SymbolicName = Path.GetFileName(leftFile) + "#cs:1" };
            result.Right = new EntryData { File = rightFile, SymbolicName = Path.GetFileName(rightFile) + "#cs:2" };
            return result;
        }

        /// <summary>
        /// default(Size) is 0 x 0, which a canvas reports until an image has been loaded into it.
        /// </summary>
        static bool HasImage(Control control)
        {
            return Ui.Descendants<ImageCanvas>(control).Any(c => c.ImagesSize != default(Size));
        }

        /// <summary>
        /// Encodes a blank bitmap of the given size as PNG at quality 100 to TempDir/name,
        /// overwriting any earlier file, and returns the full path.
        /// </summary>
        string WritePng(string name, int width, int height)
        {
            string path = Path.Combine(TempDir, name);
            using (SKBitmap bitmap = new SKBitmap(width, height))
            using (FileStream stream = File.Create(path))
                bitmap.Encode(stream, SKEncodedImageFormat.Png, 100);

            return path;
        }
    }
}
