// Stand-in for PlasticGui's diff view logic: the path a deleted item is restored to, and its check before the restore
// dialog closes (a path is given and nothing is there yet).
using System.IO;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public class GetRestorePathData
    {
        public string Path { get; }
        public ResultType Result { get; set; }

        public GetRestorePathData(string path)
        {
            Path = path;
        }

        public enum ResultType
        {
            Selected,
            Skipped,
            Cancelled
        }
    }

    public static class GetRestorePathValidation
    {
        public static void Validation(
            string wkPath,
            GetRestorePathData data,
            IPlasticDialogCloser closer,
            IProgressControls progressControls)
        {
            string error = GetError(wkPath, data.Path);

            if (error != null)
            {
                progressControls.ShowError(error);
                return;
            }

            closer.CloseDialog();
        }

        static string GetError(string wkPath, string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return "The destination path is empty.";

            string fullPath = System.IO.Path.GetFullPath(path, wkPath ?? Directory.GetCurrentDirectory());

            if (File.Exists(fullPath) || Directory.Exists(fullPath))
                return string.Format("{0} already exists.", fullPath);

            return null;
        }
    }
}
