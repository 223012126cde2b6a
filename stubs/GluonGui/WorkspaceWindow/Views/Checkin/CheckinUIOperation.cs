// Stand-in for GluonGui's check-in operation: the dialog it asks to confirm a check-in with conflicts, and the progress
// of the upload it reports.
using System.Collections.Generic;

using Codice.CM.Common.Checkin.Partial;
using GluonGui.Dialog;
using PlasticGui;

namespace GluonGui.WorkspaceWindow.Views.Checkin.Operations
{
    public partial class CheckinUIOperation
    {
        public interface ICheckinView
        {
            void ExpandWarningMessagePanel(string text);
            void CollapseWarningMessagePanel();
            void ClearComments();
        }

        public interface ICheckinConflictsDialog
        {
            Result Show(
                IList<CheckinConflict> conflicts,
                PlasticLocalization.Name dialogTitle,
                PlasticLocalization.Name dialogExplanation,
                PlasticLocalization.Name okButtonCaption);
        }
    }

    public class CheckinProgressData
    {
        public string ProgressText { get; set; }
        public string TotalProgressText { get; set; }
        public int TotalProgressValue { get; set; }
        public bool bShowCurrentBlock { get; set; }
        public int CurrentBlockProgressValue { get; set; }
        public string CurrentBlockText { get; set; }
    }
}
