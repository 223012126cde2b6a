// Stand-in for PlasticGui's sync views: a named pair of repositories to replicate, kept in syncviews.conf in the client config folder, and the create sync view dialog's logic.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;

using PlasticGui.WorkspaceWindow.Sync;

namespace PlasticGui.WorkspaceWindow.Sync
{
    public class SyncView
    {
        public string Name { get; set; }
        public string Source { get; set; }
        public string Destination { get; set; }
    }

    public static class SyncViewDataStore
    {
        public static List<SyncView> ReadSyncViews()
        {
            string path = GetFile();

            return File.Exists(path) ?
                JsonSerializer.Deserialize<List<SyncView>>(File.ReadAllText(path)) :
                new List<SyncView>();
        }

        internal static void Add(SyncView syncView)
        {
            List<SyncView> syncViews = ReadSyncViews();
            syncViews.Add(syncView);

            Directory.CreateDirectory(ClientConfigFolder.Get());
            File.WriteAllText(GetFile(), JsonSerializer.Serialize(syncViews));
        }

        static string GetFile()
        {
            return Path.Combine(ClientConfigFolder.Get(), SYNC_VIEWS_FILE);
        }

        const string SYNC_VIEWS_FILE = "syncviews.conf";
    }
}

namespace PlasticGui.CreateSyncViewDialog
{
    public class SyncViewCreationData
    {
        public string SyncViewName;
        public string SourceRepSpec;
        public string DestinationRepSpec;
        public bool Result;
    }

    public class CreateSyncViewRepositoryOperations
    {
        public void CreateRepository(string repSpec)
        {
            RepositorySpec spec = Parse(repSpec);
            Plastic.API.CreateRepository(spec.Server, spec.Name);
        }

        internal bool Exists(string repSpec)
        {
            RepositorySpec spec = Parse(repSpec);
            return spec != null && Plastic.API.GetAllRepositories(spec.Server, false, RepositoryType.All)
                .Exists(repInfo => repInfo.Name == spec.Name);
        }

        internal static RepositorySpec Parse(string repSpec)
        {
            return Codice.Client.Common.Specs.Generators.RepositorySpecGenerator.Parse(false, repSpec);
        }
    }

    public class CreateSyncViewDialogUserAssistant
    {
        public CreateSyncViewDialogUserAssistant(
            List<SyncView> syncViews, string localServer, string cloudServer,
            CreateSyncViewRepositoryOperations operations, string userRepSpec)
        {
            mSyncViews = syncViews;
            mOperations = operations;
            mSource = userRepSpec;

            RepositorySpec source = CreateSyncViewRepositoryOperations.Parse(userRepSpec);
            string destinationServer = string.IsNullOrEmpty(cloudServer) ? localServer : cloudServer;
            mDestination = source == null ? string.Empty : new RepositorySpec(source.Name, destinationServer).ToString();
        }

        public string GetSourceRepSpec()
        {
            return mSource;
        }

        public string GetDestinationRepSpec()
        {
            return mDestination;
        }

        public string GetSourceServer()
        {
            return CreateSyncViewRepositoryOperations.Parse(mSource)?.Server;
        }

        public string GetDestinationServer()
        {
            return CreateSyncViewRepositoryOperations.Parse(mDestination)?.Server;
        }

        public string GetProposedSyncViewName()
        {
            string name = CreateSyncViewRepositoryOperations.Parse(mSource)?.Name ?? SYNC_VIEW;
            string result = name;

            for (int i = 1; mSyncViews.Exists(syncView => syncView.Name == result); i++)
                result = string.Format("{0}_{1}", name, i);

            return result;
        }

        public void CalculateData()
        {
            mbSourceExists = mOperations.Exists(mSource);
            mbDestinationExists = mOperations.Exists(mDestination);
        }

        public bool NeedToCreateSourceRepository()
        {
            return !string.IsNullOrEmpty(mSource) && !mbSourceExists;
        }

        public bool NeedToCreateDestinationRepository()
        {
            return !string.IsNullOrEmpty(mDestination) && !mbDestinationExists;
        }

        public string GetSourceRepSpecToBeCreated()
        {
            return mSource;
        }

        public string GetDestinationRepSpecToBeCreated()
        {
            return mDestination;
        }

        public string GetRepSpecToBeCreated()
        {
            return NeedToCreateSourceRepository() ? mSource : mDestination;
        }

        bool mbSourceExists;
        bool mbDestinationExists;

        readonly List<SyncView> mSyncViews;
        readonly CreateSyncViewRepositoryOperations mOperations;
        readonly string mSource;
        readonly string mDestination;

        const string SYNC_VIEW = "sync";
    }

    public class CreateSyncViewValidationResult
    {
        internal CreateSyncViewValidationResult(string error)
        {
            mError = error;
        }

        public bool IsOk { get { return mError == null; } }

        public string GetErrorString()
        {
            return mError;
        }

        readonly string mError;
    }

    public static class CreateSyncViewValidation
    {
        public static CreateSyncViewValidationResult ValidateInput(
            SyncViewCreationData data, CreateSyncViewRepositoryOperations operations)
        {
            return new CreateSyncViewValidationResult(GetInputError(data));
        }

        public static void AsyncValidate(
            SyncViewCreationData data, IPlasticDialogCloser closer, IProgressControls progressControls)
        {
            CreateSyncViewRepositoryOperations operations = new CreateSyncViewRepositoryOperations();

            WorkspaceWindow.Home.Repositories.Validate.Run(
                () => GetStoreError(data, operations), closer, progressControls);
        }

        static string GetInputError(SyncViewCreationData data)
        {
            if (string.IsNullOrWhiteSpace(data.SyncViewName))
                return EMPTY_NAME;

            if (string.IsNullOrWhiteSpace(data.SourceRepSpec) || string.IsNullOrWhiteSpace(data.DestinationRepSpec))
                return EMPTY_REPOSITORY;

            return null;
        }

        static string GetStoreError(SyncViewCreationData data, CreateSyncViewRepositoryOperations operations)
        {
            if (SyncViewDataStore.ReadSyncViews().Exists(syncView => syncView.Name == data.SyncViewName))
                return string.Format(NAME_IN_USE, data.SyncViewName);

            if (!operations.Exists(data.SourceRepSpec))
                return string.Format(NO_REPOSITORY, data.SourceRepSpec);

            return operations.Exists(data.DestinationRepSpec) ?
                null : string.Format(NO_REPOSITORY, data.DestinationRepSpec);
        }

        const string EMPTY_NAME = "The sync view name cannot be empty.";
        const string EMPTY_REPOSITORY = "Both the source and the destination repositories are needed.";
        const string NAME_IN_USE = "There is already a sync view named '{0}'.";
        const string NO_REPOSITORY = "The repository '{0}' does not exist.";
    }
}

namespace PlasticGui.WorkspaceWindow.Home.Repositories
{
    public partial class RepositoryOperations
    {
        public void CreateSyncView(CreateSyncViewDialog.SyncViewCreationData data, Action afterCreation)
        {
            if (!data.Result)
                return;

            Run(() => SyncViewDataStore.Add(new SyncView
                {
                    Name = data.SyncViewName,
                    Source = data.SourceRepSpec,
                    Destination = data.DestinationRepSpec
                }),
                afterCreation);
        }
    }
}
