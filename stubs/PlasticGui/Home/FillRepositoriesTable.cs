// Stand-in for PlasticGui's repositories list logic: the servers the user knows and the repositories a server holds, from the local store.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Common;
using Codice.Client.Common.Servers;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Servers
{
    public static class KnownServersListOperations
    {
        public interface IKnownServersList
        {
            void FillValues(List<string> values);
        }

        public static void GetCombinedServers(
            bool bIncludeConfiguredServer,
            List<string> extraServers,
            IProgressControls progressControls,
            IKnownServersList knownServersList,
            IPlasticWebRestApi restApi,
            ProfileManager profileManager)
        {
            List<string> servers = null;

            progressControls.ShowProgress(string.Empty);

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                () => servers = extraServers.Concat(KnownServers.Get(restApi, profileManager))
                    .Where(server => !string.IsNullOrEmpty(server)).Distinct().ToList(),
                () =>
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        progressControls.ShowError(waiter.Exception.Message);
                        return;
                    }

                    knownServersList.FillValues(servers);
                });
        }
    }
}

namespace PlasticGui.WorkspaceWindow.Home.Repositories
{
    public class LocalRepositoriesProvider
    {
        internal List<RepositoryInfo> GetRepositories(string server, bool bIncludeDeleted)
        {
            return Plastic.API.GetAllRepositories(server, bIncludeDeleted, RepositoryType.Plastic);
        }
    }

    public class FillRepositoriesTable
    {
        public interface IGetFilterText
        {
            string Get();
        }

        public class SaveLastUsedServer
        {
            public SaveLastUsedServer(bool bSave)
            {
                mbSave = bSave;
            }

            internal void Save(string server)
            {
                if (!mbSave)
                    return;

                PlasticGuiConfig.Get().Configuration.LastUsedRepServer = server;
                PlasticGuiConfig.Get().Save();
            }

            readonly bool mbSave;
        }

        public FillRepositoriesTable(LocalRepositoriesProvider provider)
        {
            mProvider = provider;
        }

        public void FillTable(
            IPlasticTable<RepositoryInfo> table,
            RepositoryInfo repositoryToSelect,
            IProgressControls progressControls,
            Action afterFill,
            SaveLastUsedServer saveLastUsedServer,
            GuiMessage.IGuiMessage guiMessage,
            string project,
            RepositoryInfo[] repositoriesToExclude,
            IGetFilterText getFilterText,
            string server,
            bool bIncludeDeleted,
            bool bAskForCredentials,
            bool bSelectFirst)
        {
            List<RepositoryInfo> repositories = null;

            progressControls.ShowProgress(string.Empty);

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                () => repositories = mProvider.GetRepositories(server, bIncludeDeleted),
                () =>
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        guiMessage.ShowError(waiter.Exception.Message);
                        return;
                    }

                    saveLastUsedServer.Save(server);

                    List<RepositoryInfo> toSelect = new List<RepositoryInfo>();
                    RepositoryInfo first = repositoryToSelect ?? (bSelectFirst ? repositories.FirstOrDefault() : null);
                    if (first != null)
                        toSelect.Add(first);

                    table.FillEntriesAndSelectRows(repositories, toSelect, getFilterText.Get());
                    afterFill?.Invoke();
                });
        }

        readonly LocalRepositoriesProvider mProvider;
    }
}

namespace PlasticGui.WorkspaceWindow.Home.Repositories
{
    public static class RepositoryInfoView
    {
        public static string GetColumnText(string columnName, RepositoryInfo repInfo)
        {
            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.ServerHeader))
                return ResolveServer.ToDisplayString(repInfo.Server);

            return repInfo.Name;
        }
    }
}
