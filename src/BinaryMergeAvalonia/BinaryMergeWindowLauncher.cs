/*
 * Shows a BinaryMergeWindow over the app's foreground window, returning the task from
 * XMergeWindowLauncher.ShowAndWaitClose unchanged.
 */
using System.Threading.Tasks;

using Avalonia;

using AppUiFramework;

using Codice.CM.Client.Differences.Merge;

using XMergeAvalonia;

namespace BinaryMergeAvalonia
{
    internal static class BinaryMergeWindowLauncher
    {
        internal static Task LaunchDialogAsync(MergeToolInfo toolInfo)
        {
            return XMergeWindowLauncher.ShowAndWaitClose(
                GetForegroundWindow.ForApp(Application.Current), new BinaryMergeWindow(toolInfo));
        }
    }
}
