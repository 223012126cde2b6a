// Stand-in for PlasticGui's side bar texts: the English words of a view's name.
namespace PlasticGui.WorkspaceWindow
{
    public static class GetSidebarButtonText
    {
        public static string ForView(ViewType viewType)
        {
            return TextFromName.Build(viewType.ToString());
        }
    }
}
