// Stand-in for PlasticGui's Home server helpers: cloud names, proposed servers, repository links, temporary workspaces and the account of a server profile.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

using PlasticGui.WorkspaceWindow.Home;

namespace PlasticGui
{
    public static class CloudServer
    {
        public static bool IsGenesisOrgId(string server)
        {
            return server != null && server.EndsWith(CLOUD_SUFFIX, StringComparison.OrdinalIgnoreCase);
        }

        internal const string CLOUD_SUFFIX = "@cloud";
    }

    public static class PlasticUrl
    {
        public static class Dashboard
        {
            public static class Cloud
            {
                public static string GetManageCloudOrganizationsUrl()
                {
                    return DASHBOARD_URL + "organizations";
                }
            }

            const string DASHBOARD_URL = "https://dashboard.unity3d.com/devops/";
        }
    }

    public static class CloudProjectRepository
    {
        public static string BuildFullyQualifiedName(string project, string repository)
        {
            return string.IsNullOrEmpty(project) ? repository : project + "/" + repository;
        }
    }

    public static class GetRepositoryPlasticLink
    {
        public static string FromRepositorySpec(RepositorySpec repSpec, bool bIsGluon)
        {
            return string.Format("{0}://{1}", bIsGluon ? "gluon" : "plastic", repSpec);
        }
    }

    public static class RepositoryListBuilder
    {
        public static List<RepositorySpec> GetRepositories(IList repositories, RepositorySpec proposedRepository)
        {
            List<RepositorySpec> result = repositories.Cast<RepositoryInfo>()
                .Select(repInfo => repInfo.GetRepSpec())
                .ToList();

            if (proposedRepository != null && !result.Contains(proposedRepository))
                result.Add(proposedRepository);

            return result.OrderBy(repSpec => repSpec.ToString(), StringComparer.Ordinal).ToList();
        }
    }

    public partial class PlasticAPI
    {
        WorkspaceInfo IPlasticAPI.CreateTemporaryWorkspace(RepositorySpec repSpec)
        {
            string path = Path.Combine(Path.GetTempPath(), TEMPORARY_WORKSPACE_PREFIX + Guid.NewGuid().ToString("N"));
            return Plastic.API.CreateWorkspace(Path.GetFileName(path), path, repSpec);
        }

        WorkspaceInfo IPlasticAPI.AddExistingWorkspace(string wkPath)
        {
            return Codice.LocalStore.Store.Open().GetWorkspaceFromPath(wkPath);
        }

        BranchInfo IPlasticAPI.GetMainBranch(RepositorySpec repSpec)
        {
            return Codice.LocalStore.Store.Open().GetBranch(repSpec, BranchInfo.MAIN_BRANCH_NAME);
        }

        ChangesetInfo IPlasticAPI.GetChangesetInfo(RepositorySpec repSpec, Guid changesetGuid)
        {
            return Codice.LocalStore.Store.Open().GetChangeset(repSpec, changesetGuid);
        }

        TreeContent IPlasticAPI.GetTreeContent(
            RepositorySpec repSpec, string path, long changesetId, bool recursive)
        {
            Codice.LocalStore.Store store = Codice.LocalStore.Store.Open();

            return TreeContent.Build(
                store.GetChangeset(repSpec, changesetId), store.GetRevisions(repSpec, changesetId));
        }

        const string TEMPORARY_WORKSPACE_PREFIX = "gluon-tmp-";
    }

    public partial interface IPlasticAPI
    {
        WorkspaceInfo CreateTemporaryWorkspace(RepositorySpec repSpec);
        WorkspaceInfo AddExistingWorkspace(string wkPath);
        BranchInfo GetMainBranch(RepositorySpec repSpec);
        ChangesetInfo GetChangesetInfo(RepositorySpec repSpec, Guid changesetGuid);
        TreeContent GetTreeContent(RepositorySpec repSpec, string path, long changesetId, bool recursive);
    }
}

namespace PlasticGui.WorkspaceWindow.Home.Repositories
{
    public static class CreateRepositoryDialogUserAssistant
    {
        public static string GetProposedServer(string proposedServer, string lastUsedRepServer, string clientConfServer)
        {
            if (!string.IsNullOrEmpty(proposedServer))
                return proposedServer;

            return string.IsNullOrEmpty(lastUsedRepServer) ? clientConfServer : lastUsedRepServer;
        }
    }
}

namespace PlasticGui.WorkspaceWindow.Home
{
    public static class FindUserAccount
    {
        public static UserAccount ForServerProfile(ServerProfile profile, List<UserAccount> accounts)
        {
            if (profile == null)
                return null;

            return accounts.FirstOrDefault(account =>
                account.UserName == profile.UserName &&
                (account.Server == profile.Server || account.Profiles.Exists(p => p.Server == profile.Server)));
        }
    }
}

namespace Codice.Client.Common.Connection
{
    public static class HandleCredsAliasAndServerCert
    {
        public static bool IsAuthenticationException(Exception exception)
        {
            return exception is UnauthorizedAccessException;
        }
    }
}
