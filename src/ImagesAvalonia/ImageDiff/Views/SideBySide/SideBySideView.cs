/*
 * Side-by-side comparison. The left and right images sit in their own scrolling canvases, in
 * columns 0 and 2, with a separator in the auto-sized middle column. Both canvases are exposed to
 * the base class, so each zoom command and fit zoom covers both. Each scroll viewer copies its
 * offset to the other, so the two panes scroll together. Dispose detaches the two scroll handlers.
 */
using Avalonia.Controls;
using Avalonia.Media;

using ImagesAvalonia.ImageDiff.ImageViewer;

namespace ImagesAvalonia.ImageDiff.Views.SideBySide
{
    internal class SideBySideView : ZoomableView
    {
        protected override ImageCanvas[] Canvases { get { return mCanvases; } }

        internal SideBySideView()
        {
            BuildComponents();
        }

        internal void SetImages(IImage leftImage, IImage rightImage)
        {
            // Each canvas gets one image and no overlay.
            mLeftCanvas.SetImages(leftImage, null);
            mRightCanvas.SetImages(rightImage, null);
        }

        internal void CleanImages()
        {
            SetImages(null, null);
        }

        internal void Dispose()
        {
            mLeftScrollViewer.ScrollChanged -= LeftScrollViewer_ScrollChanged;
            mRightScrollViewer.ScrollChanged -= RightScrollViewer_ScrollChanged;
        }

        void LeftScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Writing the offset raises ScrollChanged on the other viewer, which copies back the
            // same value.
            mRightScrollViewer.Offset = mLeftScrollViewer.Offset;
        }

        void RightScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            mLeftScrollViewer.Offset = mRightScrollViewer.Offset;
        }

        void BuildComponents()
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,*");

            mLeftCanvas = new ImageCanvas();
            mRightCanvas = new ImageCanvas();
            // Built once and returned by Canvases each time, with left before right.
            mCanvases = new ImageCanvas[] { mLeftCanvas, mRightCanvas };

            mLeftScrollViewer = CreateScrollViewer(mLeftCanvas);
            mRightScrollViewer = CreateScrollViewer(mRightCanvas);
            mLeftScrollViewer.ScrollChanged += LeftScrollViewer_ScrollChanged;
            mRightScrollViewer.ScrollChanged += RightScrollViewer_ScrollChanged;

            Panel separator = ControlBuilder.Separators.CreateVerticalSeparator();

            Grid.SetColumn(separator, 1);
            Grid.SetColumn(mRightScrollViewer, 2);

            // The left viewer has no column set, so it sits in column 0.
            Children.Add(mLeftScrollViewer);
            Children.Add(separator);
            Children.Add(mRightScrollViewer);
        }

        ImageCanvas mLeftCanvas;
        ImageCanvas mRightCanvas;
        ImageCanvas[] mCanvases;
        ScrollViewer mLeftScrollViewer;
        ScrollViewer mRightScrollViewer;
    }
}
