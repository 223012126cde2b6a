// Stand-in for PlasticGui's Home logic: the server's repositories with their workspaces from the local store (a user/password server lists them only for a saved account whose credentials pass), and the cloud organizations of the client configuration.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Common;
using Codice.Client.Common.WebApi;
using Codice.CM.Common;
using Codice.LocalStore;
using Codice.Utils;

using PlasticGui.WorkspaceWindow.Home.Workspaces;

namespace PlasticGui.WorkspaceWindow.Home
{
    public class RepositoryWithWorkspaces
    {
        public RepositoryWithWorkspaces(RepositoryInfo repInfo, List<WorkspaceGuiEntry> workspaces)
        {
            RepInfo = repInfo;
            Workspaces = workspaces;
        }

        public RepositoryInfo RepInfo { get; }
        public List<WorkspaceGuiEntry> Workspaces { get; }

        public bool MatchesFilter(string filter)
        {
            return RepInfo.Name.Contains(filter, StringComparison.OrdinalIgnoreCase) ||
                Workspaces.Any(wk => wk.MatchesFilter(filter));
        }
    }

    public class ProjectInfo
    {
        public static readonly ProjectInfo AllProjects = new ProjectInfo(
            new RepositoryInfo(new RepId(-1), ALL_PROJECTS, null, Guid.Empty, RepositoryType.Cloud),
            new List<RepositoryWithWorkspaces>(),
            false);

        public ProjectInfo(
            RepositoryInfo projectRepository,
            List<RepositoryWithWorkspaces> repositories,
            bool bIsDefaultProject)
        {
            ProjectRepository = projectRepository;
            Repositories = repositories;
            IsDefaultProject = bIsDefaultProject;
        }

        public RepositoryInfo ProjectRepository { get; }
        public List<RepositoryWithWorkspaces> Repositories { get; }
        public bool IsDefaultProject { get; }

        const string ALL_PROJECTS = "All projects";
    }

    public class OrganizationInfo
    {
        public enum OrganizationType
        {
            Cloud,
            Enterprise,
            Local,
            OnPremise
        }

        public OrganizationInfo(string organizationName, string server, OrganizationType type)
        {
            OrganizationName = organizationName;
            Server = server;
            Type = type;
        }

        public string OrganizationName { get; }
        public string DisplayName { get { return OrganizationName; } }
        public string GenesisOrganizationId { get { return OrganizationName; } }
        public string Server { get; }
        public OrganizationType Type { get; }

        public override bool Equals(object obj)
        {
            OrganizationInfo other = obj as OrganizationInfo;
            return other != null && other.Server == Server;
        }

        public override int GetHashCode()
        {
            return Server?.GetHashCode() ?? 0;
        }
    }

    public static class GetProjectsAndRepositories
    {
        public static List<ProjectInfo> ForServer(string server, bool askForCredentials, bool filterDeleted)
        {
            CheckUser(server);

            List<WorkspaceGuiEntry> workspaces = Plastic.API.GetAllWorkspaces();

            List<RepositoryWithWorkspaces> repositories = Plastic.API
                .GetAllRepositories(server, !filterDeleted, RepositoryType.Plastic)
                .OrderBy(repInfo => repInfo.Name, StringComparer.OrdinalIgnoreCase)
                .Select(repInfo => new RepositoryWithWorkspaces(
                    repInfo,
                    workspaces.Where(wk => repInfo.GetRepSpec().Name == wk.RepSpec?.Name).ToList()))
                .ToList();

            RepositoryInfo defaultProject = new RepositoryInfo(
                new RepId(0), null, server, Guid.Empty, RepositoryType.Cloud);

            return new List<ProjectInfo> { new ProjectInfo(defaultProject, repositories, true) };
        }

        static void CheckUser(string server)
        {
            if (ServerUsers.GetWorkingMode(server) != SEIDWorkingMode.UPWorkingMode)
                return;

            if (UserAccounts.Load().Any(account => account.Server == server && PassesCredentials(account)))
                return;

            throw new UnauthorizedAccessException(string.Format(SIGN_IN_NEEDED, server));
        }

        static bool PassesCredentials(UserAccount account)
        {
            try
            {
                ServerUsers.CheckCredentials(
                    account.Server, account.UserName,
                    CryptoServices.GetDecryptedPassword(account.EncryptedPassword));
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        const string SIGN_IN_NEEDED = "Sign in to {0} with a user and password of the server.";
    }

    public static class GetOrganizations
    {
        public static List<OrganizationInfo> ForAccount(UserAccount account, IPlasticWebRestApi restApi)
        {
            return restApi.GetCloudOrganizations(account.UserName, null)
                .Select(name => new OrganizationInfo(
                    name, name + CLOUD_SUFFIX, OrganizationInfo.OrganizationType.Cloud))
                .ToList();
        }

        const string CLOUD_SUFFIX = "@cloud";
    }

    public static class SaveCloudServer
    {
        public static void ToPlasticGuiConfig(string server)
        {
            PlasticGuiConfig.Get().Configuration.LastUsedCloudServer = server;
            PlasticGuiConfig.Get().Save();
        }
    }
}

namespace PlasticGui.WorkspaceWindow.Home
{
    public static class ProjectIconColor
    {
        public static CodiceApp.ColorRGB FromProjectId(string projectId)
        {
            int hash = 0;

            foreach (char c in projectId ?? string.Empty)
                hash = unchecked(hash * 31 + c);

            double hue = (uint)hash % 360 / 60.0;
            double x = 1 - System.Math.Abs(hue % 2 - 1);

            switch ((int)hue)
            {
                case 0: return new CodiceApp.ColorRGB(1, x, 0);
                case 1: return new CodiceApp.ColorRGB(x, 1, 0);
                case 2: return new CodiceApp.ColorRGB(0, 1, x);
                case 3: return new CodiceApp.ColorRGB(0, x, 1);
                case 4: return new CodiceApp.ColorRGB(x, 0, 1);
                default: return new CodiceApp.ColorRGB(1, 0, x);
            }
        }
    }
}
