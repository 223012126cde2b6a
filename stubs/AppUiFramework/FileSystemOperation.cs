// Stand-in for the AppUiFramework UI toolkit: asks the user where to save a file, which program or which folder, with the system's dialogs.
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Platform.Storage;

namespace AppUiFramework
{
    public static class FileSystemOperation
    {
        public static void OpenInExplorer(string path)
        {
            string folder = Directory.Exists(path) ? path : Path.GetDirectoryName(path);
            System.Diagnostics.Process.Start(
                new System.Diagnostics.ProcessStartInfo(folder) { UseShellExecute = true });
        }

        public static string GetFullPath(System.Uri uri)
        {
            return uri.IsAbsoluteUri && uri.IsFile ? uri.LocalPath : uri.OriginalString;
        }

        public static async Task<string> GetSaveDestinationPath(Window parent, string title, string defaultFile)
        {
            IStorageFile file = await parent.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = title,
                SuggestedFileName = Path.GetFileName(defaultFile)
            });

            return file?.TryGetLocalPath();
        }

        public static async Task<string> GetSaveDestinationPath(
            Window parent, string title, string defaultFile, string initialDirectory)
        {
            IStorageFile file = await parent.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = title,
                SuggestedFileName = defaultFile,
                SuggestedStartLocation = await parent.StorageProvider.TryGetFolderFromPathAsync(initialDirectory)
            });

            return file?.TryGetLocalPath();
        }

        public static async Task<string> GetExePath(Window parent)
        {
            IReadOnlyList<IStorageFile> files = await parent.StorageProvider.OpenFilePickerAsync(
                new FilePickerOpenOptions { AllowMultiple = false });

            return files.Count == 0 ? null : files[0].TryGetLocalPath();
        }

        public static async Task<string> GetExePath(
            Window parent, string title, string initialDirectory, bool bAllowMultiple)
        {
            IReadOnlyList<IStorageFile> files = await parent.StorageProvider.OpenFilePickerAsync(
                new FilePickerOpenOptions { Title = title, AllowMultiple = bAllowMultiple });

            return files.Count == 0 ? null : files[0].TryGetLocalPath();
        }

        public static async Task<string> GetDirectory(Window parent, string initialDirectory)
        {
            IReadOnlyList<IStorageFolder> folders = await parent.StorageProvider.OpenFolderPickerAsync(
                new FolderPickerOpenOptions
                {
                    AllowMultiple = false,
                    SuggestedStartLocation = string.IsNullOrEmpty(initialDirectory) ?
                        null : await parent.StorageProvider.TryGetFolderFromPathAsync(initialDirectory)
                });

            return folders.Count == 0 ? null : folders[0].TryGetLocalPath();
        }
    }
}
