// Stand-in for the ImagesGui window titles: the image diff window's title names the compared path.
namespace ImagesGui
{
    public static class ImageWindowTitle
    {
        public static string GetWindowTitle(string titlePath)
        {
            string title = ImagesLocalization.GetString(ImagesLocalization.Name.ImageDiffWindowTitle);

            if (string.IsNullOrEmpty(titlePath))
                return title;

            return string.Format("{0} - {1}", titlePath, title);
        }
    }
}
