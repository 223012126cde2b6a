// Stand-in for the ImagesGui image diff model: the view modes, the toolbar and its listeners, the zoom of a view.
namespace ImagesGui.ImageDiff
{
    public enum ImageDiffMode
    {
        SideBySide,
        Swipe,
        OnionSkin,
        Blend
    }

    public interface IImageDiffToolbar
    {
    }

    public interface ImageDiffToolbarViewModeListener
    {
        void ViewModeSwitcherClicked(ImageDiffMode mode);
    }

    public interface IImageDiffToolbarPropertiesListener
    {
        void PropertiesButtonClicked(bool isPushed);
    }

    public interface IImageDiffView
    {
        void ZoomIn();
        void ZoomOut();
        void ZoomOneToOne();
        void ZoomToFit();
    }
}
