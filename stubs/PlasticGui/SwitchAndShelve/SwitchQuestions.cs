// Stand-in for the GUI logic library's switch questions asked through the GUI message boxes: whether to turn the
// switch and shelve feature on, what to do with the pending changes, and whether to apply a shelve with conflicts.
using Codice.Client.Commands;
using Codice.Client.Common;

namespace PlasticGui.SwitchAndShelve
{
    public class SwitchQuestions :
        IShelvePendingChangesQuestionerBuilder, IShelvePendingChangesQuestioner,
        IApplyShelveWithConflictsQuestionerBuilder, IApplyShelveWithConflictsQuestioner,
        IEnableSwitchAndShelveFeatureDialog
    {
        IShelvePendingChangesQuestioner IShelvePendingChangesQuestionerBuilder.Get()
        {
            return this;
        }

        IApplyShelveWithConflictsQuestioner IApplyShelveWithConflictsQuestionerBuilder.Get()
        {
            return this;
        }

        bool IEnableSwitchAndShelveFeatureDialog.Show()
        {
            return GuiMessage.ShowQuestion(
                Text(PlasticLocalization.Name.EnableSwitchAndShelveTitle),
                Text(PlasticLocalization.Name.EnableSwitchAndShelveMessage) + "\n\n" +
                    Text(PlasticLocalization.Name.EnableSwitchAndShelveNewShelveExplanation),
                Text(PlasticLocalization.Name.Enable));
        }

        ShelvePendingChangesAction IShelvePendingChangesQuestioner.ShelvePendingChanges(
            string srcObject, string dstObject, bool canBringPendingChanges, bool warnOverwriteExistingShelves)
        {
            GuiMessage.GuiMessageResponseButton answer = GuiMessage.ShowQuestion(
                Text(PlasticLocalization.Name.ConfirmSwitch),
                string.Format("{0} ({1} -> {2})\n\n{3}\n{4}{5}",
                    Text(PlasticLocalization.Name.DirtyBranchchQuestion), srcObject, dstObject,
                    Text(PlasticLocalization.Name.ShelveAndSwitchExplanation),
                    Text(PlasticLocalization.Name.DoNotShelveExplanation),
                    warnOverwriteExistingShelves ? "\n\n" + Text(PlasticLocalization.Name.OverwriteShelvesLabel) : ""),
                Text(PlasticLocalization.Name.ShelveAndSwitchRadioOption),
                Text(PlasticLocalization.Name.Cancel),
                canBringPendingChanges ? Text(PlasticLocalization.Name.DoNotShelveRadioOption) : null);

            if (answer == GuiMessage.GuiMessageResponseButton.Positive)
                return ShelvePendingChangesAction.ShelveAndSwitch;

            return answer == GuiMessage.GuiMessageResponseButton.Negative ?
                ShelvePendingChangesAction.DoNotShelve : ShelvePendingChangesAction.Cancel;
        }

        ApplyShelveWithConflictsAction IApplyShelveWithConflictsQuestioner.ApplyShelveWithConflicts(
            string dstObject, long shelvesetId)
        {
            return GuiMessage.ShowQuestion(
                Text(PlasticLocalization.Name.ApplyShelveConflictsTitle),
                PlasticLocalization.GetString(PlasticLocalization.Name.ApplyShelveConflictsMessage, dstObject),
                Text(PlasticLocalization.Name.ApplyShelveConflictsButton)) ?
                    ApplyShelveWithConflictsAction.Apply : ApplyShelveWithConflictsAction.Cancel;
        }

        static string Text(PlasticLocalization.Name name)
        {
            return PlasticLocalization.GetString(name);
        }
    }
}
