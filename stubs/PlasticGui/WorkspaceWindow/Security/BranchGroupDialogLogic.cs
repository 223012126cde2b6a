// Stand-in for PlasticGui's branch group dialogs logic: the branches of a secured path's branch group, all of them or
// the ones picked in the branches explorer under a tag, and their edition.
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Security
{
    public class NewBranchGroupDialogLogic
    {
        public interface INewBranchGroupDialog
        {
            bool GetAllBranchesRadioButtonState();
            bool GetBranchesRadioButtonState();
            string GetBranchesText();
            string GetTagText();
            void SetBranchesText(string text);
            void ShowWarning(string warningText);
        }

        public NewBranchGroupDialogLogic(INewBranchGroupDialog dialog)
        {
            mDialog = dialog;
        }

        public void SelectBranches(List<BranchInfo> branches)
        {
            mBranches = branches;
            mDialog.SetBranchesText(string.Join(", ", branches.Select(branch => branch.Name)));
        }

        public bool ValidateDialog()
        {
            if (mDialog.GetAllBranchesRadioButtonState())
                return true;

            if (mBranches.Count == 0)
            {
                mDialog.ShowWarning("Browse for the branches of the group.");
                return false;
            }

            if (string.IsNullOrWhiteSpace(mDialog.GetTagText()))
            {
                mDialog.ShowWarning("Type a tag that names the branch group.");
                return false;
            }

            return true;
        }

        public long[] GetBranchIds()
        {
            if (!mDialog.GetBranchesRadioButtonState())
                return new long[0];

            return mBranches.Select(branch => branch.Id).ToArray();
        }

        List<BranchInfo> mBranches = new List<BranchInfo>();

        readonly INewBranchGroupDialog mDialog;
    }

    public class EditBranchGroupDialogLogic
    {
        public interface IEditBranchGroupDialog
        {
            void SetupBranchesView(List<long> branches);
            List<long> ShowBranchSelectionDialog();
            List<long> GetSelectedBranches();
        }

        public EditBranchGroupDialogLogic(IEditBranchGroupDialog dialog, SecuredPathsViewLogic securedPathsViewLogic)
        {
            mDialog = dialog;
        }

        public void SetBranchGroup(SecuredPathInfo branchGroup)
        {
            mBranchIds = branchGroup.BranchIds.ToList();
            mDialog.SetupBranchesView(mBranchIds);
        }

        public void OnAddBranchButtonClick()
        {
            List<long> branchIds = mDialog.ShowBranchSelectionDialog();

            if (branchIds == null)
                return;

            mBranchIds = mBranchIds.Union(branchIds).ToList();
            mDialog.SetupBranchesView(mBranchIds);
        }

        public void OnDeleteBranchButtonClick()
        {
            mBranchIds = mBranchIds.Except(mDialog.GetSelectedBranches()).ToList();
            mDialog.SetupBranchesView(mBranchIds);
        }

        public void OnOkButtonClick()
        {
            mbAccepted = true;
        }

        public void OnBranchGroupDialogClose()
        {
            if (!mbAccepted)
                mBranchIds.Clear();
        }

        public long[] GetBranchIds()
        {
            return mBranchIds.ToArray();
        }

        List<long> mBranchIds = new List<long>();
        bool mbAccepted;

        readonly IEditBranchGroupDialog mDialog;
    }
}
