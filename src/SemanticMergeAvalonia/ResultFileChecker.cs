/*
 * Decides whether a merge still has no result. It returns false when there is nothing missing, or
 * when the user picks a result file, which is then set on the controller. It returns true when
 * running silently, when no file dialog is available, or when the user picks no path.
 */
using System.Threading.Tasks;
using Codice.CM.SemanticMerge.Gui.Controller;

namespace SemanticMergeAvalonia
{
    public static class ResultFileChecker
    {
        public interface IGetResultFileDialog
        {
            Task<string> GetFilePath();
        }

        public static async Task<bool> IsNullResult(
            MergeController controller, bool isSilent,
            IGetResultFileDialog getResultFileDialog)
        {
            if (!controller.ToolInfo.HasAnyNullResult())
                return false;

            if (isSilent)
                return true;

            if (getResultFileDialog == null)
                return true;

            string path = await getResultFileDialog.GetFilePath();
            if (string.IsNullOrEmpty(path))
                return true;

            // A chosen path becomes the result file, so the merge is no longer counted as missing
            // a result.
            controller.SetResultFile(path);
            return false;
        }
    }
}
