// Stand-in for the client library's user info: the name the local store records as owner of what this user makes.
using System;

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

        static readonly UserInfo mInstance = new UserInfo();
    }
}
