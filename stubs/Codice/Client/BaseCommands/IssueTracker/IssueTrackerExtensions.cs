// Stand-in for the Codice issue tracker extensions: the extension assemblies found in the extensions folder of the client
// config folder, their factories, and the configurations saved per server or repository under issuetrackers/.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

using Codice.Client.BaseCommands.Config;
using Codice.Client.Common;
using Codice.Client.IssueTracker;
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.IssueTracker
{
    public interface IPlasticIssueTrackerExtensionFactory
    {
        IssueTrackerConfiguration GetConfiguration(IssueTrackerConfiguration storedConfiguration);
        string GetIssueTrackerName();
        IPlasticIssueTrackerExtension GetIssueTrackerExtension(IssueTrackerConfiguration configuration);
    }

    public class ExtensionConfigurationLoader
    {
        public ExtensionConfigurationLoader(string dllFullPath)
        {
            mDllFullPath = dllFullPath;
        }

        public string GetExtensionDllFullPath()
        {
            return mDllFullPath;
        }

        public IPlasticIssueTrackerExtensionFactory CreateFactory()
        {
            Type factoryType = Assembly.LoadFrom(mDllFullPath).GetTypes().FirstOrDefault(
                type => typeof(IPlasticIssueTrackerExtensionFactory).IsAssignableFrom(type) && !type.IsAbstract);

            return factoryType == null ?
                null : (IPlasticIssueTrackerExtensionFactory)Activator.CreateInstance(factoryType);
        }

        public override string ToString()
        {
            return Path.GetFileNameWithoutExtension(mDllFullPath);
        }

        readonly string mDllFullPath;
    }

    public static class ExtensionConfigurationReader
    {
        public static ExtensionConfigurationLoader[] ReadExistingExtensions()
        {
            string folder = Path.Combine(ClientConfigFolder.Get(), EXTENSIONS_FOLDER);

            if (!Directory.Exists(folder))
                return null;

            return Directory.GetFiles(folder, "*.dll")
                .Select(path => new ExtensionConfigurationLoader(path))
                .ToArray();
        }

        const string EXTENSIONS_FOLDER = "extensions";
    }

    public static class IssueTrackerConfigurationWriter
    {
        public static void SaveAllRepositoriesConfig(
            RepositorySpec repSpec, string issueTrackerName, IssueTrackerConfiguration configuration)
        {
            Write(GetConfigFile(issueTrackerName, repSpec.Server, null), configuration);
        }

        public static void SaveRepositoryConfig(
            RepositorySpec repSpec, string issueTrackerName, IssueTrackerConfiguration configuration)
        {
            Write(GetConfigFile(issueTrackerName, repSpec.Server, repSpec.Name), configuration);
        }

        public static IssueTrackerConfiguration Read(string issueTrackerName, string server, string repository)
        {
            string path = GetConfigFile(issueTrackerName, server, repository);

            if (!File.Exists(path))
                return null;

            return JsonSerializer.Deserialize<IssueTrackerConfiguration>(File.ReadAllText(path));
        }

        static void Write(string path, IssueTrackerConfiguration configuration)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonSerializer.Serialize(configuration));
        }

        static string GetConfigFile(string issueTrackerName, string server, string repository)
        {
            string name = (repository ?? ALL_REPOSITORIES) + "@" + server;

            return Path.Combine(ClientConfigFolder.Get(), CONFIG_FOLDER, issueTrackerName,
                string.Concat(name.Split(Path.GetInvalidFileNameChars())) + ".conf");
        }

        const string CONFIG_FOLDER = "issuetrackers";
        const string ALL_REPOSITORIES = "_all";
    }

    public static class IssueTrackerExtensionCache
    {
        public static IssueTrackerExtension GetIssueTracker(IGlobalConfig globalConfig, WorkspaceInfo wkInfo)
        {
            ExtensionConfig[] extensions = ClientConfig.Get().GetClientConfigData().Extensions;

            if (extensions == null || extensions.Length == 0)
                return null;

            IPlasticIssueTrackerExtensionFactory factory =
                new ExtensionConfigurationLoader(extensions[0].AssemblyFile).CreateFactory();

            if (factory == null)
                return null;

            IssueTrackerConfiguration configuration = factory.GetConfiguration(null);
            IssueTrackerExtension result = new IssueTrackerExtension(
                factory.GetIssueTrackerExtension(configuration));
            result.Configuration = configuration;
            return result;
        }
    }
}
