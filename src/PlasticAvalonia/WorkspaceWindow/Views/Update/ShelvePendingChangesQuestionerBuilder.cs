/*
 * Answers the shelve-pending-changes question for callers of the IShelvePendingChangesQuestioner
 * interfaces by showing ShelvePendingChangesDialog over a fixed window. Each Get call creates a
 * new questioner bound to the builder's window.
 */
using Avalonia.Controls;

using Codice.Client.Commands;

using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.Update
{
    internal class ShelvePendingChangesQuestionerBuilder : IShelvePendingChangesQuestionerBuilder
    {
        internal ShelvePendingChangesQuestionerBuilder(Window window)
        {
            mWindow = window;
        }

        public IShelvePendingChangesQuestioner Get()
        {
            return new ShelvePendingChangesQuestioner(mWindow);
        }

        readonly Window mWindow;
    }

    internal class ShelvePendingChangesQuestioner: IShelvePendingChangesQuestioner
    {
        internal ShelvePendingChangesQuestioner(Window window)
        {
            mWindow = window;
        }

        ShelvePendingChangesAction IShelvePendingChangesQuestioner.
            ShelvePendingChanges(
                string srcObject,
                string dstObject,
                bool canBringPendingChanges,
                bool warnOverwriteExistingShelves)
        {
            // Cancel is the answer returned if the delegate never assigns result. The dialog call
            // runs inside GUIActionRunner.RunGuiAction, and its value reaches result through the
            // closure.
            ShelvePendingChangesAction result = ShelvePendingChangesAction.Cancel;

            AppUiFramework.GUIActionRunner.RunGuiAction(delegate
            {
                result = ShelvePendingChangesDialog.ConfirmContinue(
                    mWindow, srcObject, dstObject,
                    canBringPendingChanges,
                    warnOverwriteExistingShelves);
            });

            return result;
        }

        readonly Window mWindow;
    }
}
