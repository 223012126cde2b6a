// Stand-in for PlasticGui's users and groups list logic: the users and groups of an access list, added and removed,
// and the one whose permissions the permissions panel shows. A user or group added and left without permissions is
// dropped when the dialog saves or moves to another secured path.
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common;

using static Codice.Client.Common.GuiMessage;

namespace PlasticGui.WorkspaceWindow.Security
{
    public class UsersGroupsViewLogic
    {
        public interface IPermissionsView
        {
            void SetSelectedSeid(SEID seid);
        }

        public interface IUsersGroupsView
        {
            void FillSeids(ICollection seids);
            void SelectFirstItem();
            SEID GetSelectedSeid();
        }

        public UsersGroupsViewLogic(
            IPermissionsView permissionsView, IUsersGroupsView view, IGuiMessage guiMessage)
        {
            mPermissionsView = permissionsView;
            mView = view;
        }

        public void Initialize(PermissionsTable permissionsTable, PermissionsDialogLogic permissionsDialogLogic)
        {
            mTable = permissionsTable;
        }

        public void SetupFullDisplayInfo()
        {
            mView.FillSeids(mTable.GetSeids());
            mView.SelectFirstItem();
        }

        public SEID GetSelectedSeid()
        {
            return mSelectedSeid;
        }

        public void SetSelectedSeid(SEID seid)
        {
            mSelectedSeid = seid;
            mPermissionsView.SetSelectedSeid(seid);
        }

        public void OnSelectedSeidChanged(bool bIsMultipleSelection)
        {
            SetSelectedSeid(mView.GetSelectedSeid());
        }

        public void OnAddSeid(SEID seid)
        {
            if (mTable == null)
                return;

            if (mTable.Add(seid))
                mSeidsToAdd.Add(seid);

            mSelectedSeid = seid;
            mView.FillSeids(mTable.GetSeids());
            SetSelectedSeid(seid);
        }

        public void OnRemoveSeids(List<SEID> seids)
        {
            foreach (SEID seid in seids)
                mTable.Remove(seid);

            SetSelectedSeid(null);
            SetupFullDisplayInfo();
        }

        public void CleanSeidsToAdd()
        {
            foreach (SEID seid in mSeidsToAdd)
            {
                if (mTable.IsEmpty(seid))
                    mTable.Remove(seid);
            }

            mSeidsToAdd.Clear();
        }

        PermissionsTable mTable;
        SEID mSelectedSeid;

        readonly List<SEID> mSeidsToAdd = new List<SEID>();
        readonly IPermissionsView mPermissionsView;
        readonly IUsersGroupsView mView;
    }
}
