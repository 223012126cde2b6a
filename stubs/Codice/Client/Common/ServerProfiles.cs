// Stand-in for the Codice client's server profiles: the user and working mode to use on a server, the defaults kept in profiles.conf in the client config folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

using Codice.Client.Common;
using Codice.CM.Common;

namespace Codice.Client.Common
{
    public class ServerProfile
    {
        public ServerProfile(string server, string userName, SEIDWorkingMode workingMode)
        {
            Server = server;
            UserName = userName;
            WorkingMode = workingMode;
        }

        public string Server { get; }
        public string UserName { get; }
        public SEIDWorkingMode WorkingMode { get; }
    }

    public static class ProfilesConfig
    {
        public static void SaveProfile(ServerProfile profile)
        {
            List<ServerProfile> profiles = Load();
            profiles.RemoveAll(p => p.Server == profile.Server);
            profiles.Add(profile);

            File.WriteAllText(GetFile(), JsonSerializer.Serialize(profiles));
        }

        internal static List<ServerProfile> Load()
        {
            string path = GetFile();

            return File.Exists(path) ?
                JsonSerializer.Deserialize<List<ServerProfile>>(File.ReadAllText(path)) :
                new List<ServerProfile>();
        }

        static string GetFile()
        {
            Directory.CreateDirectory(ClientConfigFolder.Get());
            return Path.Combine(ClientConfigFolder.Get(), PROFILES_FILE);
        }

        const string PROFILES_FILE = "profiles.conf";
    }
}

namespace Codice.Client.Gui
{
    public static class BuildWellKnownServerProfile
    {
        public static ServerProfile ForClientConfigData(ClientConfigData data)
        {
            return new ServerProfile(
                data.WorkspaceServer, Environment.UserName, ClientConfig.Get().WorkingMode);
        }
    }
}
