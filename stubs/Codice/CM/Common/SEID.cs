// Stand-in for the Codice model of users: a user or group id, the server's authentication mode, and credentials.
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

        public SEID(string data, bool isGroup, string password)
        {
            Data = data;
            IsGroup = isGroup;
            Password = password;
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
