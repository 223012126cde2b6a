// Stand-in for the Codice global configuration: the server-wide settings an issue tracker configuration is read against.
namespace Codice.Client.BaseCommands.Config
{
    public interface IGlobalConfig
    {
    }

    public class GlobalConfig : IGlobalConfig
    {
        public static IGlobalConfig Instance { get { return mInstance; } }

        static readonly IGlobalConfig mInstance = new GlobalConfig();
    }
}
