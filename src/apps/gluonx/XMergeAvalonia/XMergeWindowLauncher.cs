using System;
using System.IO;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;

using AppUiFramework;

using Codice.CM.Client.Differences.Merge;

namespace XMergeAvalonia
{
    internal static class XMergeWindowLauncher
    {
        internal static Task LaunchDialogAsync(MergeToolInfo toolInfo, MergeInfo mergeInfo)
        {
            return ShowAsync(GetForegroundWindow.ForApp(Application.Current), toolInfo, mergeInfo);
        }

        internal static async Task<bool> LaunchWait(Window owner, MergeToolInfo toolInfo)
        {
            DateTime lastWriteBefore = GetLastWriteTime(toolInfo.ResultFile);

            await ShowAsync(owner, toolInfo, new MergeInfo(toolInfo));

            return GetLastWriteTime(toolInfo.ResultFile) > lastWriteBefore;
        }

        static Task ShowAsync(Window owner, MergeToolInfo toolInfo, MergeInfo mergeInfo)
        {
            XMergeWindow window = new XMergeWindow();
            window.Initialize(toolInfo, mergeInfo);

            if (owner != null)
                return window.ShowDialog(owner);

            TaskCompletionSource closed = new TaskCompletionSource();
            window.Closed += (sender, e) => closed.SetResult();
            window.Show();
            return closed.Task;
        }

        static DateTime GetLastWriteTime(string file)
        {
            return File.Exists(file) ? File.GetLastWriteTimeUtc(file) : DateTime.MinValue;
        }
    }
}
