// Stand-in for the Codice security model: the server as an object with permissions, the special users and groups of
// an access list, and the secured paths of a repository with their branch groups.
using System;

namespace Codice.CM.Common
{
    public class RepositoryServerInfo : ObjectInfo
    {
        public RepositoryServerInfo(string server)
        {
            Name = server;
        }
    }

    public static class SEIDConsts
    {
        public const string OWNER_SEID_NAME = "OWNER";
        public const string EVERYBODY_SEID_NAME = "ALL USERS";

        public static readonly SEID OWNER_SEID = new SEID(OWNER_SEID_NAME, false, null);
        public static readonly SEID EVERYBODY_SEID = new SEID(EVERYBODY_SEID_NAME, true, null);
    }

    public class SecuredPathInfo
    {
        public string Path { get; set; }
        public string Tag { get; set; }
        public long[] BranchIds { get; set; } = Array.Empty<long>();

        public bool IsForAllBranches()
        {
            return BranchIds.Length == 0;
        }

        public override bool Equals(object obj)
        {
            SecuredPathInfo other = obj as SecuredPathInfo;
            return other != null && other.Path == Path && other.Tag == Tag;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Path, Tag);
        }
    }
}
