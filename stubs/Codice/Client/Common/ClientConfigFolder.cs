// Stand-in for the client config folder: where the client keeps its settings and local data.
using System;
using System.IO;

namespace Codice.Client.Common
{
    public static class ClientConfigFolder
    {
        public static string Get()
        {
            string folder = Environment.GetEnvironmentVariable(CONFIG_DIR_VARIABLE);

            if (!string.IsNullOrEmpty(folder))
                return folder;

            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "gluon");
        }

        const string CONFIG_DIR_VARIABLE = "GLUON_CONFIG_DIR";
    }
}
