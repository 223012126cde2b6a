// Stand-in for the client library's user info: the name the local store records as owner of what this user makes
// (on a server, the user of the account signed in to it).
using System;

using PlasticGui.WorkspaceWindow.Home;

namespace Codice.Client.Common
{
    public class UserInfo
    {
        public static UserInfo Get()
        {
            return mInstance;
        }

        public string GetCurrentUserName()
        {
            return Environment.UserName;
        }

        public string GetCurrentUserName(string server)
        {
            return ProfilesConfig.Load().Find(profile => profile.Server == server)?.UserName ??
                UserAccounts.Load().FindLast(account => account.Server == server)?.UserName ?? GetCurrentUserName();
        }

        static readonly UserInfo mInstance = new UserInfo();
    }
}
