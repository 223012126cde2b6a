// Stand-in for the Codice client: server names as the user sees them, the client's edition, the server connection
// and the meaning of some server errors.
using System;

namespace Codice.Client.Common
{
    public static class ResolveServer
    {
        public static string ToDisplayString(string server)
        {
            if (server != null && server.StartsWith(SSL_PREFIX, StringComparison.OrdinalIgnoreCase))
                return server.Substring(SSL_PREFIX.Length);

            return server;
        }

        const string SSL_PREFIX = "ssl://";
    }

    public static class EditionToken
    {
        public static bool IsCloudEdition()
        {
            return ClientConfig.Get().WorkspaceServer.EndsWith(CLOUD_SUFFIX, StringComparison.OrdinalIgnoreCase);
        }

        const string CLOUD_SUFFIX = "@cloud";
    }

    public class CmConnection
    {
        public static CmConnection Get()
        {
            return mInstance;
        }

        public ProfileManager GetProfileManager()
        {
            return mProfileManager;
        }

        public BuildPlasticServer GetBuildPlasticServer()
        {
            return mBuildPlasticServer;
        }

        readonly BuildPlasticServer mBuildPlasticServer = new BuildPlasticServer();

        readonly ProfileManager mProfileManager = new ProfileManager();

        static readonly CmConnection mInstance = new CmConnection();
    }

    public class BuildPlasticServer
    {
        public PlasticServer FromString(string server)
        {
            return new PlasticServer(server);
        }
    }

    public class PlasticServer
    {
        public PlasticServer(string server)
        {
            IsCloud = server != null && server.EndsWith(CLOUD_SUFFIX, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsCloud { get; }

        const string CLOUD_SUFFIX = "@cloud";
    }

    public static class NotSupportedMethod
    {
        public static bool IsNotSupportedMethodError(Exception ex)
        {
            return ex is NotSupportedException;
        }
    }

    public static class Localization
    {
        public static string GetCorrectExceptionMessage(string message)
        {
            int lineEnd = message.IndexOf('\n');
            return lineEnd < 0 ? message : message.Substring(0, lineEnd).TrimEnd();
        }
    }
}
