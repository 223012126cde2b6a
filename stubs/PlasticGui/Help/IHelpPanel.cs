// Stand-in for PlasticGui's contextual help: the panel a view's help is shown in.
namespace PlasticGui.Help
{
    public interface IHelpPanel
    {
        void Show(ViewType viewType, string title, string text);
    }
}
