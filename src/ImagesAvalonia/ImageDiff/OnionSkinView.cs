/*
 * Onion-skin comparison. One canvas shows the left image with the right image layered on top, and
 * a slider below it sets the overlay's opacity from 0 to 1, starting at 0.5. The grid gives the
 * scrolling canvas the stretching first row and the slider panel the auto-sized second row.
 * Dispose detaches the slider handler that BuildComponents attached.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;

using ImagesAvalonia.ImageDiff.ImageViewer;
using ImagesGui;

namespace ImagesAvalonia.ImageDiff
{
    internal class OnionSkinView : ZoomableView
    {
        protected override ImageCanvas[] Canvases { get { return new ImageCanvas[] { mCanvas }; } }

        internal OnionSkinView()
        {
            BuildComponents();
        }

        /// <summary>
        /// Left is the base image and right is the overlay whose opacity the slider controls.
        /// </summary>
        internal void SetImages(IImage leftImage, IImage rightImage)
        {
            mCanvas.SetImages(leftImage, rightImage);
        }

        internal void CleanImages()
        {
            SetImages(null, null);
        }

        internal void Dispose()
        {
            mOpacitySlider.ValueChanged -= OpacitySlider_ValueChanged;
        }

        /// <summary>
        /// The slider's range is 0..1, so its value is passed straight through as the opacity.
        /// </summary>
        void OpacitySlider_ValueChanged(object sender, RangeBaseValueChangedEventArgs e)
        {
            mCanvas.SetOverlayOpacity(e.NewValue);
        }

        void BuildComponents()
        {
            RowDefinitions = new RowDefinitions("*,Auto");

            mCanvas = new ImageCanvas();
            // The slider value is set before its handler is attached, so no change event carries
            // this starting value; the canvas has to be given it directly.
            mCanvas.SetOverlayOpacity(INITIAL_OPACITY);

            mOpacitySlider = new Slider();
            mOpacitySlider.Minimum = 0;
            mOpacitySlider.Maximum = 1;
            mOpacitySlider.Value = INITIAL_OPACITY;
            mOpacitySlider.Width = SLIDER_WIDTH;
            mOpacitySlider.ValueChanged += OpacitySlider_ValueChanged;

            StackPanel sliderPanel = new StackPanel();
            sliderPanel.Orientation = Orientation.Horizontal;
            sliderPanel.HorizontalAlignment = HorizontalAlignment.Center;
            sliderPanel.Spacing = 10;
            sliderPanel.Children.Add(ControlBuilder.TextBlocks.CreateTextBlock(
                ImagesLocalization.GetString(ImagesLocalization.Name.OnionSkinOpacity)));
            sliderPanel.Children.Add(mOpacitySlider);

            Grid.SetRow(sliderPanel, 1);

            // The scroll viewer has no row set, so it goes into row 0, the one that stretches.
            Children.Add(CreateScrollViewer(mCanvas));
            Children.Add(sliderPanel);
        }

        ImageCanvas mCanvas;
        Slider mOpacitySlider;

        const double INITIAL_OPACITY = 0.5;
        const double SLIDER_WIDTH = 200;
    }
}
