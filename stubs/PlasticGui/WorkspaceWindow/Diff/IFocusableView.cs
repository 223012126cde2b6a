// Stand-in for PlasticGui: a view that takes the keyboard focus when it is shown.
namespace PlasticGui
{
    public interface IFocusableView
    {
        void Focus();
    }
}
