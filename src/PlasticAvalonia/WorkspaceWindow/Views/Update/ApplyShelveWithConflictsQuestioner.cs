/*
 * Asks the user, in a modal message box on the given window, whether to apply a shelve onto a
 * destination that has conflicts, and returns Apply or Cancel. The builder only stores the window
 * and creates a new questioner on each Get call.
 */
using Avalonia.Controls;

using AppUiFramework;
using AppUiFramework.Controls;

using PlasticGui;

using Codice.Client.Commands;

namespace PlasticAvalonia.WorkspaceWindow.Views.Update
{
    internal class ApplyShelveWithConflictsQuestionerBuilder :
        IApplyShelveWithConflictsQuestionerBuilder
    {
        private readonly Window mWindow;

        internal ApplyShelveWithConflictsQuestionerBuilder(Window window)
        {
            mWindow = window;
        }

        public IApplyShelveWithConflictsQuestioner Get()
        {
            return new ApplyShelveWithConflictsQuestioner(mWindow);
        }
    }

    internal class ApplyShelveWithConflictsQuestioner :
        IApplyShelveWithConflictsQuestioner
    {
        private readonly Window mWindow;

        internal ApplyShelveWithConflictsQuestioner(Window window)
        {
            mWindow = window;
        }

        /// <summary>
        /// result starts as Cancel and is overwritten only inside the lambda passed to
        /// GUIActionRunner.RunGuiAction, which shows the dialog. Cancel is returned whenever that
        /// lambda does not set it.
        /// </summary>
        ApplyShelveWithConflictsAction IApplyShelveWithConflictsQuestioner.ApplyShelveWithConflicts(
            string dstObject,
            long shelvesetId)
        {
            ApplyShelveWithConflictsAction result = ApplyShelveWithConflictsAction.Cancel;

            GUIActionRunner.RunGuiAction(() => {
                result = ConfirmContinue(dstObject, mWindow);
            });

            return result;
        }

        static ApplyShelveWithConflictsAction ConfirmContinue(string dstObject, Window window)
        {
            DialogResult dialogResult = MessageBox.ShowCustomMessage(
                window,
                PlasticLocalization.GetString(PlasticLocalization.Name.ApplyShelveConflictsTitle),
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ApplyShelveConflictsMessage, dstObject),
                PlasticLocalization.GetString(PlasticLocalization.Name.ApplyShelveConflictsAsk),
                null,
                PlasticLocalization.GetString(PlasticLocalization.Name.ApplyShelveConflictsButton),
                MessageBoxIcon.Question, DialogResult.OK);

            // Only an OK result means Apply; closing the box or any other result counts as Cancel.
            return dialogResult == DialogResult.OK ? ApplyShelveWithConflictsAction.Apply :
                ApplyShelveWithConflictsAction.Cancel;
        }
    }
}
