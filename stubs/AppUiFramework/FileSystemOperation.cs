// Stand-in for the AppUiFramework UI toolkit: asks the user where to save a file, with the system's save dialog.
using System.IO;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Platform.Storage;

namespace AppUiFramework
{
    public static class FileSystemOperation
    {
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
    }
}
