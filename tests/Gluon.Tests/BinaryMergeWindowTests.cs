/*
 * Checks that picking the destination contributor in the binary merge window writes that file's
 * bytes to the result file. The base, source and destination files differ in content and length,
 * so the result shows which one was picked. A class handler on WindowOpenedEvent captures the
 * window, and jobs are pumped until the launch task completes.
 */
using System.IO;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;

using BinaryMergeAvalonia;
using Codice.CM.Client.Differences.Merge;

using Xunit;

namespace Gluon.Tests
{
    public class BinaryMergeWindowTests : TempConfigDir
    {
        [AvaloniaFact]
        public void TheResultIsThePickedContributor()
        {
            MergeToolInfo toolInfo = new MergeToolInfo();
            toolInfo.Base.FileName = WriteFile("base.bin", new byte[] { 0, 1 });
            toolInfo.Left.FileName = WriteFile("src.bin", new byte[] { 0, 2 });
            toolInfo.Right.FileName = WriteFile("dst.bin", new byte[] { 0, 3, 4 });
            toolInfo.ResultFile = Path.Combine(TempDir, "result.bin");

            BinaryMergeWindow window = null;
            Task merge;

            // Disposing the subscription once the window is captured stops later windows from
            // replacing it.
            using (Window.WindowOpenedEvent.AddClassHandler<BinaryMergeWindow>((opened, e) => window = opened))
            {
                merge = BinaryMergeWindowLauncher.LaunchDialogAsync(toolInfo);
                Ui.RunJobsUntil(() => window != null);
            }

            Ui.Click(window.KeepDestinationButton);
            Ui.RunJobsUntil(() => merge.IsCompleted);

            // The destination file (Right) held { 0, 3, 4 }, so the result must equal it byte for
            // byte.
            Assert.Equal(new byte[] { 0, 3, 4 }, File.ReadAllBytes(toolInfo.ResultFile));
        }

        string WriteFile(string name, byte[] content)
        {
            string result = Path.Combine(TempDir, name);
            File.WriteAllBytes(result, content);
            return result;
        }
    }
}
