/*
 * Decides whether a semantic merge can finish without showing the merge window, and performs the
 * merge when it can. Handle first tries an automatic merge when the source has no errors, then
 * returns true for any silent run, and otherwise tries the automatic merge again only for
 * error-free sources. The automatic path computes the merge once, writes a summary to the
 * merge-info output, and saves only when no conflicts remain and the result is not rejected as
 * null.
 */
using System.Threading.Tasks;

using Codice.CM.SemanticMerge.Gui.Controller;
using Codice.CM.SemanticMerge.Gui.Model;

namespace SemanticMergeAvalonia
{
    public static class AutomaticOrSilentMerge
    {
        public static async Task<bool> Handle(
            SemanticToolInfo info,
            MergeController mergeController,
            ResultFileChecker.IGetResultFileDialog getResultFileDialog)
        {
            if (await IsSilentAutomaticMerge(info, mergeController, getResultFileDialog))
                return true;

            if (info.IsSilent)
                return true;

            if (mergeController.MergeSource.HasErrors)
                return false;

            if (await IsAutomaticMerge(info, mergeController, getResultFileDialog))
                return true;

            return false;
        }

        private static async Task<bool> IsSilentAutomaticMerge(
            SemanticToolInfo info,
            MergeController mergeController,
            ResultFileChecker.IGetResultFileDialog getResultFileDialog)
        {
            // A source with errors never merges automatically here, so a silent run with errors
            // falls through to the IsSilent check in Handle.
            if (mergeController.MergeSource.HasErrors)
                return false;

            return await IsAutomaticMerge(info, mergeController, getResultFileDialog);
        }

        private static async Task<bool> IsAutomaticMerge(
            SemanticToolInfo info,
            MergeController mergeController,
            ResultFileChecker.IGetResultFileDialog getResultFileDialog)
        {
            if (!info.IsAutomatic)
                return false;

            // The merge is calculated only once; a later call from Handle reuses the stored
            // MergeResult.
            if (mergeController.MergeResult == null)
                mergeController.CalculateMerge();

            PrintSemanticMergeResult.ToFile(info.MergeInfoOutput, mergeController.MergeResult);

            if (mergeController.NumUnsolvedConflicts != 0)
                return false;

            if (await ResultFileChecker.IsNullResult(
                    mergeController, info.IsSilent, getResultFileDialog))
                return false;

            mergeController.BuildResultTree();
            mergeController.SaveResult();
            return true;
        }
    }
}
