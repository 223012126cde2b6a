/*
 * Declares a go-to-line callback used for scrolling, plus callbacks for the progress and the end
 * of a text-position animation.
 */
namespace SemanticMergeAvalonia.Scroll
{
    internal interface IScrollNavigator
    {
        void GoToLine(int line);
    }

    public interface ITextPositionAnimationListener
    {
        void OnAnimationUpdated();
        void OnAnimationFinished();
    }
}
