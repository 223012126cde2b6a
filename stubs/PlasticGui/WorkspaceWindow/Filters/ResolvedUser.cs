// Stand-in for the client library's users: a user or group id with the name it resolves to.
using Codice.CM.Common;

namespace Codice.Client.Common
{
    public class ResolvedUser
    {
        public SEID User { get; }
        public string Name { get; }

        public ResolvedUser(SEID user, string name)
        {
            User = user;
            Name = name;
        }
    }
}
