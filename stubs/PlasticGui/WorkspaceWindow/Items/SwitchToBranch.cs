// Stand-in for PlasticGui's switch operation: the workspace switched to the head of another branch through switch and
// shelve, its questions asked in message boxes.
using Codice.CM.Common;

using PlasticGui.SwitchAndShelve;

namespace PlasticGui.WorkspaceWindow.Items
{
    public static class SwitchToBranch
    {
        public static void Run(WorkspaceInfo wkInfo, BranchInfo branch)
        {
            SwitchQuestions questions = new SwitchQuestions();
            SwitchAndShelveOperation.SwitchToBranch(wkInfo, branch.Name, questions, questions, questions);
        }
    }
}
