// Stand-in for PlasticGui's new secured path dialog logic: the repository path to secure, typed or picked in the
// repository browser on the main branch, written as a server path ("/dir/file").
using Codice.CM.Common;
using Codice.LocalStore;

using static Codice.Client.Common.GuiMessage;

namespace PlasticGui.WorkspaceWindow.Security
{
    public class NewSecuredPathDialogLogic
    {
        public interface INewSecuredPathDialog
        {
            void SetPathText(string text);
            string GetPathText();
            string SelectPathUsingPathExplorer(BranchInfo mainBranch, RepositoryInfo repInfo, WorkspaceInfo wkInfo);
        }

        public NewSecuredPathDialogLogic(
            INewSecuredPathDialog dialog, RepositoryInfo repInfo, WorkspaceInfo wkInfo, IGuiMessage guiMessage)
        {
            mDialog = dialog;
            mRepInfo = repInfo;
            mWkInfo = wkInfo;
            mGuiMessage = guiMessage;
        }

        public void OnPathExploreButtonClick()
        {
            BranchInfo mainBranch = Store.Open().GetBranch(mRepInfo.GetRepSpec(), BranchInfo.MAIN_BRANCH_NAME);
            string path = mDialog.SelectPathUsingPathExplorer(mainBranch, mRepInfo, mWkInfo);

            if (path != null)
                mDialog.SetPathText(path);
        }

        public void OnOkButtonClick()
        {
            mDialog.SetPathText(ToServerPath(mDialog.GetPathText()));
        }

        public bool OnSecurePathDialogClose()
        {
            if (mDialog.GetPathText().Length > 0)
                return false;

            mGuiMessage.ShowError("Type the repository path to secure, or browse for it.");
            return true;
        }

        static string ToServerPath(string text)
        {
            string path = (text ?? string.Empty).Trim().Replace('\\', '/');

            if (path.Length == 0)
                return path;

            return "/" + path.Trim('/');
        }

        readonly INewSecuredPathDialog mDialog;
        readonly RepositoryInfo mRepInfo;
        readonly WorkspaceInfo mWkInfo;
        readonly IGuiMessage mGuiMessage;
    }
}
