// Stand-in for the Codice client's user names: the name shown for a user or group of an access list; the owner and
// all users are the special entries of every list.
using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    public static class AclSeidName
    {
        public static string GetPrintableSeidName(string server, SEID seid)
        {
            if (seid.Equals(SEIDConsts.OWNER_SEID))
                return OWNER;

            if (seid.Equals(SEIDConsts.EVERYBODY_SEID))
                return EVERYBODY;

            return seid.Data;
        }

        const string OWNER = "Owner";
        const string EVERYBODY = "All users";
    }
}
