// Stand-in for PlasticGui's permissions model: the access list of an object as the permissions dialog edits it (its
// owner and the allowed, denied and overriding permissions of each user or group), and the permissions of the server.
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using Codice.LocalStore;

namespace PlasticGui.WorkspaceWindow.Security
{
    public enum EnumPermissionType
    {
        Granted,
        Denied,
        OverrideGranted,
        OverrideDenied
    }

    public class PermissionData
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public bool GrantedChecked { get; set; }
        public bool GrantedEnabled { get; set; }
        public bool DeniedChecked { get; set; }
        public bool DeniedEnabled { get; set; }
        public bool OverrideGrantedChecked { get; set; }
        public bool OverrideDeniedChecked { get; set; }
    }

    public class Permission
    {
        public readonly string Name;
        public readonly string Description;

        Permission(string name, string description, bool bOnPaths, bool bOnRepositories)
        {
            Name = name;
            Description = description;
            mbOnPaths = bOnPaths;
            mbOnRepositories = bOnRepositories;
        }

        public static List<Permission> GetApplicable(bool bIsServer, bool bIsSecuredPath)
        {
            return mAll.Where(permission => bIsServer ||
                (bIsSecuredPath ? permission.mbOnPaths : permission.mbOnRepositories)).ToList();
        }

        readonly bool mbOnPaths;
        readonly bool mbOnRepositories;

        static readonly Permission[] mAll = new Permission[]
        {
            new Permission("admin", "Full control, including changing the permissions and the owner.", true, true),
            new Permission("chgperm", "Change the permissions of the object.", true, true),
            new Permission("view", "See the object and read its content.", true, true),
            new Permission("checkin", "Check in changes.", true, true),
            new Permission("lock", "Lock files so that nobody else checks them in.", true, true),
            new Permission("mkbranch", "Create branches.", false, true),
            new Permission("rmbranch", "Delete branches.", false, true),
            new Permission("mklabel", "Create and apply labels.", false, true),
            new Permission("mkattribute", "Create and apply attributes.", false, true),
            new Permission("rmrepository", "Delete the repository.", false, true),
            new Permission("mkrepository", "Create repositories on the server.", false, false),
        };
    }

    public class PermissionsTable
    {
        public SEID Owner
        {
            get { return new SEID(mAcl.Owner, mAcl.OwnerIsGroup, null); }
            set { mAcl.Owner = value.Data; mAcl.OwnerIsGroup = value.IsGroup; }
        }

        public AclData Acl { get { return mAcl; } }

        public PermissionsTable(AclData acl)
        {
            mAcl = acl;
        }

        public List<SEID> GetSeids()
        {
            return mAcl.Entries.Select(entry => new SEID(entry.Name, entry.IsGroup, null)).ToList();
        }

        public AclEntryData GetEntry(SEID seid)
        {
            return mAcl.Entries.FirstOrDefault(entry => entry.Name == seid.Data && entry.IsGroup == seid.IsGroup);
        }

        public bool Add(SEID seid)
        {
            if (GetEntry(seid) != null)
                return false;

            mAcl.Entries.Add(new AclEntryData() { Name = seid.Data, IsGroup = seid.IsGroup });
            return true;
        }

        public void Remove(SEID seid)
        {
            mAcl.Entries.Remove(GetEntry(seid));
        }

        public bool IsEmpty(SEID seid)
        {
            AclEntryData entry = GetEntry(seid);

            return entry == null || entry.Allowed.Count + entry.Denied.Count +
                entry.OverrideAllowed.Count + entry.OverrideDenied.Count == 0;
        }

        readonly AclData mAcl;
    }
}
