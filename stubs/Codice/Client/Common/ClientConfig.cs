// Stand-in for the Codice client configuration: the server and sign-in settings and the client settings (workspace, merge,
// tools, extensions), kept in client.conf in the client config folder.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

using Codice.CM.Common;

namespace Codice.Client.Common
{
    public class ClientConfig
    {
        public string WorkspaceServer { get; set; } = DEFAULT_SERVER;
        public SEIDWorkingMode WorkingMode { get; set; } = SEIDWorkingMode.ServerWorkingMode;
        public string CacheServer { get; set; } = string.Empty;
        public List<string> CloudOrganizations { get; set; } = new List<string>();
        public WebApi.Responses.NewVersionResponse NewVersion { get; set; }
        public ClientConfigData Data { get; set; } = new ClientConfigData();

        public static ClientConfig Get()
        {
            string path = GetConfigFile();

            if (!File.Exists(path))
                return new ClientConfig();

            return JsonSerializer.Deserialize<ClientConfig>(File.ReadAllText(path));
        }

        public void Save()
        {
            string path = GetConfigFile();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonSerializer.Serialize(this, mJsonOptions));
        }

        public ClientConfigData GetClientConfigData()
        {
            Data.WorkspaceServer = WorkspaceServer;
            return Data;
        }

        public void Save(ClientConfigData data)
        {
            Data = data;
            Save();
        }

        public bool MergeWithPendingChanges()
        {
            return Data.MergeWithPendingChanges;
        }

        public UserAction GetPendingChangesOnSwitchAction()
        {
            return Data.PendingChangesOnSwitchAction;
        }

        static string GetConfigFile()
        {
            return Path.Combine(ClientConfigFolder.Get(), CONFIG_FILE);
        }

        static readonly JsonSerializerOptions mJsonOptions = new JsonSerializerOptions { WriteIndented = true };

        const string CONFIG_FILE = "client.conf";
        const string DEFAULT_SERVER = "localhost:8087";
    }
}
