// Stand-in for PlasticGui's user and group chooser: lists the users and groups of the server (the local store's
// users.conf, the group of all users and, when asked, the owner of the object) and checks the name typed: with no
// users listed the server trusts any user name.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using Codice.LocalStore;

namespace PlasticGui.WorkspaceWindow.Security
{
    public enum EnumSecurityMembers
    {
        Users,
        Groups,
        UsersGroups
    }

    public interface ISelectUserGroupDialog
    {
        void FillUsers(List<SecurityMember> users);
        void SetShouldFilterOnServer();
    }

    public class SecurityMember
    {
        public readonly string Name;
        public readonly bool IsGroup;

        public SecurityMember(string name, bool bIsGroup)
        {
            Name = name;
            IsGroup = bIsGroup;
        }

        public SEID ToSeid()
        {
            return new SEID(Name, IsGroup, null);
        }

        public override string ToString()
        {
            return Name;
        }

        public override bool Equals(object obj)
        {
            SecurityMember other = obj as SecurityMember;
            return other != null && other.Name == Name && other.IsGroup == IsGroup;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Name, IsGroup);
        }
    }

    public static class SecurityMemberView
    {
        public static string GetColumnText(string columnName, SecurityMember securityMember)
        {
            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.SecurityMembersName))
                return securityMember.Name;

            return securityMember.IsGroup ? GROUP : USER;
        }

        const string USER = "User";
        const string GROUP = "Group";
    }

    public class UserGroupData
    {
        public SEID User { get; set; }
        public bool Result { get; set; }

        public UserGroupData(SEID user)
        {
            User = user;
        }
    }

    public static class SelectUserGroupDialogOperations
    {
        public static void LoadSecurityMembers(
            string server,
            string projectGuid,
            EnumSecurityMembers securityMembers,
            string filter,
            bool bAddOwner,
            bool bShouldFilterOnServer,
            IProgressControls progressControls,
            ISelectUserGroupDialog dialog)
        {
            dialog.FillUsers(GetMembers(server, bAddOwner)
                .Where(member => securityMembers == EnumSecurityMembers.UsersGroups ||
                    member.IsGroup == (securityMembers == EnumSecurityMembers.Groups))
                .ToList());
        }

        public static class ValidateUserGroup
        {
            public static void Async(
                string server,
                string name,
                UserGroupData userGroupData,
                IProgressControls progressControls,
                IPlasticDialogCloser dialog)
            {
                SecurityMember member = FindMember(server, (name ?? string.Empty).Trim());

                if (member == null)
                {
                    progressControls.ShowError(string.Format(
                        "'{0}' is not a user or group of {1}.", name, server));
                    return;
                }

                userGroupData.User = member.ToSeid();
                dialog.CloseDialog();
            }
        }

        static SecurityMember FindMember(string server, string name)
        {
            SecurityMember result = GetMembers(server, true).FirstOrDefault(member => member.Name == name);

            if (result != null || name.Length == 0)
                return result;

            return ServerUsers.GetUsers(server).Count == 0 ? new SecurityMember(name, false) : null;
        }

        static List<SecurityMember> GetMembers(string server, bool bAddOwner)
        {
            List<SecurityMember> result = new List<SecurityMember>();

            if (bAddOwner)
                result.Add(new SecurityMember(SEIDConsts.OWNER_SEID_NAME, false));

            result.AddRange(ServerUsers.GetUsers(server).Select(user => new SecurityMember(user, false)));
            result.Add(new SecurityMember(SEIDConsts.EVERYBODY_SEID_NAME, true));
            result.AddRange(ServerUsers.GetGroups(server).Select(group => new SecurityMember(group, true)));
            return result;
        }
    }
}
