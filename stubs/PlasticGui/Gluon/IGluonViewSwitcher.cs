// Stand-in for PlasticGui's Gluon view switcher: the workspace window that shows its incoming changes view.
namespace PlasticGui.Gluon
{
    public interface IGluonViewSwitcher
    {
        void ShowIncomingChangesView();
    }
}
