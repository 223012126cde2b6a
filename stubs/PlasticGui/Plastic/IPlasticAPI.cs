// Stand-in for the client library API: the repository and workspace calls that the views make.
using System.Collections.Generic;

using Codice.Client.BaseCommands.Config;
using Codice.Client.BaseCommands.IssueTracker;
using Codice.Client.Commands;
using Codice.Client.IssueTracker;
using Codice.CM.Common;

using PlasticGui.WorkspaceWindow.Home.Workspaces;

namespace PlasticGui
{
    public partial interface IPlasticAPI
    {
        RepositoryInfo CreateRepository(string server, string name);
        List<RepositoryInfo> GetAllRepositories(string server, bool includeDeleted, RepositoryType type);
        WorkspaceInfo CreateWorkspace(string wkName, string wkPath, RepositorySpec repSpec);
        List<WorkspaceGuiEntry> GetAllWorkspaces();
        WorkspaceInfo[] GetAllWorkspacesArray();
        RepositorySpec GetRepositorySpec(WorkspaceInfo wkInfo);
        WorkspaceInfo GetWorkspaceFromPath(string path);
        string ResolveServerFromUserInput(string server);
        IPlasticIssueTrackerExtensionFactory GetExtensionFactoryFromConfigLoader(
            ExtensionConfigurationLoader loader, WorkspaceInfo wkInfo);
        IssueTrackerConfiguration GetAllReposIssueTrackerConfig(
            IGlobalConfig globalConfig, string server, string issueTrackerName);
        IssueTrackerConfiguration GetSingleRepoIssueTrackerConfig(
            IGlobalConfig globalConfig, RepositorySpec repSpec, string issueTrackerName);
        List<RepObjectInfo> GetObjectsData(
            string proxy,
            string server,
            RepositoryInfo repInfo,
            long[] objIds,
            EnumDataType[] dataTypes,
            ulong[] extraData);
        string GetUserName(string server, string owner);
        string GetUserName(string server, SEID owner);
        void UpdateObjectComment(RepositorySpec repSpec, RepObjectInfo repObject, string comment);
        TreeContent GetTreeContent(RepositorySpec repSpec, string path, string branchName, bool recursive);
    }
}
