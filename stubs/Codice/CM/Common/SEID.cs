// Stand-in for the Codice model of users: a user or group id, the server's authentication mode, and credentials.
using System;
using System.Text.Json.Serialization;

namespace Codice.CM.Common
{
    public enum SEIDWorkingMode
    {
        ServerWorkingMode,
        NameWorkingMode,
        UPWorkingMode,
        SSOWorkingMode
    }

    public class SEID
    {
        public readonly string Data;
        public readonly bool IsGroup;
        public readonly string Password;

        [JsonConstructor]
        public SEID(string data, bool isGroup, string password)
        {
            Data = data;
            IsGroup = isGroup;
            Password = password;
        }

        public SEID(string data, bool isGroup)
            : this(data, isGroup, null)
        {
        }

        public override bool Equals(object obj)
        {
            SEID other = obj as SEID;
            return other != null && other.Data == Data && other.IsGroup == IsGroup;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Data, IsGroup);
        }
    }

    public class Credentials
    {
        public readonly SEID User;
        public readonly SEIDWorkingMode Mode;

        public Credentials(SEID user, SEIDWorkingMode mode)
        {
            User = user;
            Mode = mode;
        }
    }
}
