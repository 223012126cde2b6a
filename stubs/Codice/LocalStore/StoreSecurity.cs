// Stand-in for the version-control server's security: the access lists of the server (owned by the system user), of
// each repository and of each secured path (a repository path with a branch group; owned by the user who created the
// repository), and the secured paths of a repository.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;

namespace Codice.LocalStore
{
    public partial class Store
    {
        public AclData GetAcl(RepositorySpec repSpec, SecuredPathInfo securedPath)
        {
            AclData result = repSpec == null ? mData.ServerAcl :
                securedPath == null ? GetRepository(repSpec).Acl :
                GetSecuredPath(GetRepository(repSpec), securedPath)?.Acl;

            return result ?? new AclData()
            {
                Owner = repSpec == null ? Environment.UserName : GetRepository(repSpec).Changesets[0].Owner
            };
        }

        public void SaveAcl(RepositorySpec repSpec, SecuredPathInfo securedPath, AclData acl)
        {
            if (repSpec == null)
                mData.ServerAcl = acl;
            else if (securedPath == null)
                GetRepository(repSpec).Acl = acl;
            else
                GetSecuredPath(GetRepository(repSpec), securedPath).Acl = acl;

            Save();
        }

        public List<SecuredPathInfo> GetSecuredPaths(RepositorySpec repSpec)
        {
            return GetRepository(repSpec).SecuredPaths.Select(securedPath => securedPath.Info).ToList();
        }

        public void UpdateSecuredPaths(
            RepositorySpec repSpec,
            List<SecuredPathInfo> toAdd,
            Dictionary<SecuredPathInfo, long[]> toEdit,
            List<SecuredPathInfo> toRemove)
        {
            RepositoryData rep = GetRepository(repSpec);

            rep.SecuredPaths.RemoveAll(securedPath => toRemove.Contains(securedPath.Info));

            foreach (SecuredPathInfo securedPath in toAdd)
            {
                if (GetSecuredPath(rep, securedPath) != null)
                    throw new InvalidOperationException(string.Format(
                        "The path '{0}' is already secured for the branch group '{1}'.",
                        securedPath.Path, securedPath.Tag));

                rep.SecuredPaths.Add(new SecuredPathData() { Info = securedPath });
            }

            foreach (KeyValuePair<SecuredPathInfo, long[]> edited in toEdit)
                GetSecuredPath(rep, edited.Key).Info.BranchIds = edited.Value;

            Save();
        }

        static SecuredPathData GetSecuredPath(RepositoryData rep, SecuredPathInfo securedPath)
        {
            return rep.SecuredPaths.FirstOrDefault(data => data.Info.Equals(securedPath));
        }
    }
}
