// Stand-in for GluonGui's workspace configuration: the text telling how many files the ticked items download and
// their size.
namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Configuration
{
    public static class DownloadInfoString
    {
        public static string BuildString(int fileCount, long fileSizeInBytes)
        {
            return string.Format("{0} {1} to download ({2})",
                fileCount, fileCount == 1 ? "file" : "files", SizeText.Get(fileSizeInBytes));
        }
    }
}
