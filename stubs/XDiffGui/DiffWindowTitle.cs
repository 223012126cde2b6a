// Stand-in for the XDiffGui library: the title of a diff window, the names of its two sides.
namespace XDiffGui
{
    public static class DiffWindowTitle
    {
        public static string GetWindowTitle(string leftName, string rightName)
        {
            return string.Format("{0} - {1}", leftName, rightName);
        }
    }
}
