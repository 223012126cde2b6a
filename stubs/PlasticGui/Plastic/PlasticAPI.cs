// Stand-in for the client library API: answers every server name from the local store, no network.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.Client.BaseCommands.Config;
using Codice.Client.BaseCommands.IssueTracker;
using Codice.Client.Commands;
using Codice.Client.IssueTracker;
using Codice.CM.Common;
using Codice.LocalStore;

using PlasticGui.WorkspaceWindow.Home.Workspaces;

namespace PlasticGui
{
    public partial class PlasticAPI : IPlasticAPI
    {
        /// <summary>
        /// The server argument is ignored, and the repository goes into the local store; the real
        /// API creates it on the named server.
        /// </summary>
        RepositoryInfo IPlasticAPI.CreateRepository(string server, string name)
        {
            return Store.Open().CreateRepository(server, name);
        }

        /// <summary>
        /// Lists the local store's repositories whatever server is given, where the real API asks
        /// that server for its list.
        /// </summary>
        List<RepositoryInfo> IPlasticAPI.GetAllRepositories(
            string server, bool includeDeleted, RepositoryType type)
        {
            return Store.Open().GetRepositories()
                .Where(repInfo => type == RepositoryType.All || repInfo.Type == type)
                .Where(repInfo => includeDeleted || !repInfo.Deleted)
                .ToList();
        }

        WorkspaceInfo IPlasticAPI.CreateWorkspace(string wkName, string wkPath, RepositorySpec repSpec)
        {
            return Store.Open().CreateWorkspace(wkName, wkPath, repSpec);
        }

        List<WorkspaceGuiEntry> IPlasticAPI.GetAllWorkspaces()
        {
            Store store = Store.Open();

            return store.GetWorkspaces()
                .Select(wkInfo => new WorkspaceGuiEntry(wkInfo, store.GetRepositorySpec(wkInfo)))
                .ToList();
        }

        WorkspaceInfo[] IPlasticAPI.GetAllWorkspacesArray()
        {
            return Store.Open().GetWorkspaces().ToArray();
        }

        RepositorySpec IPlasticAPI.GetRepositorySpec(WorkspaceInfo wkInfo)
        {
            return Store.Open().GetRepositorySpec(wkInfo);
        }

        WorkspaceInfo IPlasticAPI.GetWorkspaceFromPath(string path)
        {
            return Store.Open().GetWorkspaceFromPath(path);
        }

        string IPlasticAPI.ResolveServerFromUserInput(string server)
        {
            string trimmed = (server ?? string.Empty).Trim();

            if (trimmed.Length == 0 || trimmed.Contains(":"))
                return trimmed;

            return trimmed + DEFAULT_PORT_SUFFIX;
        }

        IPlasticIssueTrackerExtensionFactory IPlasticAPI.GetExtensionFactoryFromConfigLoader(
            ExtensionConfigurationLoader loader, WorkspaceInfo wkInfo)
        {
            return loader?.CreateFactory();
        }

        IssueTrackerConfiguration IPlasticAPI.GetAllReposIssueTrackerConfig(
            IGlobalConfig globalConfig, string server, string issueTrackerName)
        {
            return IssueTrackerConfigurationWriter.Read(issueTrackerName, server, null);
        }

        IssueTrackerConfiguration IPlasticAPI.GetSingleRepoIssueTrackerConfig(
            IGlobalConfig globalConfig, RepositorySpec repSpec, string issueTrackerName)
        {
            return IssueTrackerConfigurationWriter.Read(issueTrackerName, repSpec.Server, repSpec.Name)
                ?? IssueTrackerConfigurationWriter.Read(issueTrackerName, repSpec.Server, null);
        }

        /// <summary>
        /// Only a blank server name is checked here, and the proxy and extraData arguments are
        /// ignored; objects come from the local store rather than from the server.
        /// </summary>
        List<RepObjectInfo> IPlasticAPI.GetObjectsData(
            string proxy,
            string server,
            RepositoryInfo repInfo,
            long[] objIds,
            EnumDataType[] dataTypes,
            ulong[] extraData)
        {
            if (string.IsNullOrWhiteSpace(server))
                throw new ArgumentException("No server was given.");

            Store store = Store.Open();

            if (string.IsNullOrEmpty(repInfo.Name))
                return new List<RepObjectInfo>();

            return store.GetObjects(repInfo.GetRepSpec(), objIds)
                .Where(obj => dataTypes.Contains(GetDataType(obj)))
                .ToList();
        }

        string IPlasticAPI.GetUserName(string server, string owner)
        {
            return owner;
        }

        string IPlasticAPI.GetUserName(string server, SEID owner)
        {
            return owner.Data;
        }

        void IPlasticAPI.UpdateObjectComment(RepositorySpec repSpec, RepObjectInfo repObject, string comment)
        {
            Store.Open().UpdateComment(repSpec, repObject.Id, comment);
            repObject.Comment = comment;
        }

        TreeContent IPlasticAPI.GetTreeContent(
            RepositorySpec repSpec, string path, string branchName, bool recursive)
        {
            Store store = Store.Open();
            long changesetId = store.GetBranch(repSpec, branchName).Changeset;

            return TreeContent.Build(
                store.GetChangeset(repSpec, changesetId), store.GetRevisions(repSpec, changesetId));
        }

        static EnumDataType GetDataType(RepObjectInfo obj)
        {
            if (obj is BranchInfo)
                return EnumDataType.Branch;

            if (obj is ChangesetInfo)
                return EnumDataType.Changeset;

            return EnumDataType.Revision;
        }

        const string DEFAULT_PORT_SUFFIX = ":8087";
    }
}
