// Stand-in for PlasticGui's permissions panel logic: the permissions of the selected user or group, allowed, denied
// or overridden one by one or all at once. A denied permission is not allowed: deny wins over allow.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using Codice.LocalStore;

namespace PlasticGui.WorkspaceWindow.Security
{
    public class PermissionsViewLogic
    {
        public interface IPermissionsView
        {
            void FillPermissions(List<PermissionData> permissionsData);
            void ActivateInPanel();
            void DeactivateInPanel();
            void Invalidate();
            void SetupButtonsState(bool grantAllEnabled, bool denyAllEnabled);
            void UpdateGrantAllPushButtonState(bool areAllGrantedOn);
            void UpdateDenyAllPushButtonState(bool areAllDeniedOn);
        }

        public PermissionsViewLogic(IPermissionsView view)
        {
            mView = view;
        }

        public void Initialize(
            PermissionsTable permissionsTable,
            IList applicablePermissions,
            SEID owner,
            PermissionsDialogLogic permissionsDialogLogic)
        {
            mTable = permissionsTable;
            mApplicablePermissions = applicablePermissions.Cast<Permission>().ToList();

            SetSelectedSeid(null);
        }

        public void SetSelectedSeid(SEID seid)
        {
            mEntry = seid == null ? null : mTable.GetEntry(seid);

            if (mEntry == null)
            {
                mPermissions = new List<PermissionData>();
                mView.FillPermissions(mPermissions);
                mView.DeactivateInPanel();
                return;
            }

            mPermissions = mApplicablePermissions.Select(BuildPermissionData).ToList();
            mView.FillPermissions(mPermissions);
            mView.ActivateInPanel();
            Invalidate();
        }

        public void ChangeOwner(SEID seid)
        {
            if (mTable != null)
                mTable.Owner = seid;
        }

        public void ChangePermission(PermissionData data, EnumPermissionType type, bool value)
        {
            if (type == EnumPermissionType.Denied && value)
                data.GrantedChecked = false;

            if (type == EnumPermissionType.OverrideDenied && value)
                data.OverrideGrantedChecked = false;

            SaveInEntry(data);
        }

        public void UpdateAll(bool bGrant)
        {
            foreach (PermissionData data in mPermissions)
            {
                data.GrantedChecked = bGrant;
                data.DeniedChecked = !bGrant;
                SaveInEntry(data);
            }

            Invalidate();
        }

        public void Invalidate()
        {
            foreach (PermissionData data in mPermissions)
            {
                data.GrantedEnabled = !data.DeniedChecked;
                data.DeniedEnabled = true;
            }

            mView.Invalidate();

            mView.SetupButtonsState(
                mPermissions.Any(data => !data.GrantedChecked),
                mPermissions.Any(data => !data.DeniedChecked));
            mView.UpdateGrantAllPushButtonState(mPermissions.All(data => data.GrantedChecked));
            mView.UpdateDenyAllPushButtonState(mPermissions.All(data => data.DeniedChecked));
        }

        PermissionData BuildPermissionData(Permission permission)
        {
            PermissionData result = new PermissionData();
            result.Name = permission.Name;
            result.Description = permission.Description;
            result.GrantedChecked = mEntry.Allowed.Contains(permission.Name);
            result.DeniedChecked = mEntry.Denied.Contains(permission.Name);
            result.OverrideGrantedChecked = mEntry.OverrideAllowed.Contains(permission.Name);
            result.OverrideDeniedChecked = mEntry.OverrideDenied.Contains(permission.Name);
            return result;
        }

        void SaveInEntry(PermissionData data)
        {
            Set(mEntry.Allowed, data.Name, data.GrantedChecked);
            Set(mEntry.Denied, data.Name, data.DeniedChecked);
            Set(mEntry.OverrideAllowed, data.Name, data.OverrideGrantedChecked);
            Set(mEntry.OverrideDenied, data.Name, data.OverrideDeniedChecked);
        }

        static void Set(List<string> permissions, string name, bool value)
        {
            permissions.Remove(name);

            if (value)
                permissions.Add(name);
        }

        List<Permission> mApplicablePermissions = new List<Permission>();
        List<PermissionData> mPermissions = new List<PermissionData>();
        PermissionsTable mTable;
        AclEntryData mEntry;

        readonly IPermissionsView mView;
    }
}
