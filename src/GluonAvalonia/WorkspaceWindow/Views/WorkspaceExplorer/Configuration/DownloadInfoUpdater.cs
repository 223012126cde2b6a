/*
 * Keeps a TextBlock showing how many files, and how many bytes, are checked for download, using
 * text built by DownloadInfoString. The constructor sets it to zero files and zero bytes.
 */
using Avalonia.Controls;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Configuration;

namespace GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Configuration
{
    internal class DownloadInfoUpdater
    {
        internal DownloadInfoUpdater(TextBlock infoLabel)
        {
            mDownloadInfoLabel = infoLabel;
            UpdateLabel(0, 0);
        }

        internal void UpdateLabel(
            int fileCount,
            long fileSizeInBytes)
        {
            mDownloadInfoLabel.Text = DownloadInfoString.BuildString(
                fileCount, fileSizeInBytes);
        }

        readonly TextBlock mDownloadInfoLabel;
    }
}
