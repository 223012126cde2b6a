/*
 * Supplies the result-file path for ResultFileChecker by showing the platform save picker over the
 * owner window, and defines the three exit choices of ExitResultTypes.
 */
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Platform.Storage;

namespace SemanticMergeAvalonia.Merge
{
    internal enum ExitResultTypes
    {
        SaveAndExit,
        ExitWithoutSaving,
        CancelExit
    }

    internal class GetResultFileDialog : ResultFileChecker.IGetResultFileDialog
    {
        internal GetResultFileDialog(Window owner)
        {
            mOwner = owner;
        }

        async Task<string> ResultFileChecker.IGetResultFileDialog.GetFilePath()
        {
            IStorageFile file = await mOwner.StorageProvider.SaveFilePickerAsync(
                new FilePickerSaveOptions());

            // A cancelled picker gives null, and so does a picked file that has no local path.
            return file?.TryGetLocalPath();
        }

        readonly Window mOwner;
    }
}
