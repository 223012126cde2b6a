// Stand-in for the usage-tracking service, which is not rebuilt: a tracked event goes to the log.
using Codice.CM.Common;
using Codice.LogWrapper;

namespace Codice.Client.Common.EventTracking
{
    public static class TrackFeatureUseEvent
    {
        public static void For(string cloudOrganization, string featureName)
        {
            mLog.InfoFormat("Feature used: {0} ({1})", featureName, cloudOrganization);
        }

        public static void For(RepositorySpec repSpec, string featureName)
        {
            For(repSpec?.Server, featureName);
        }

        static readonly ILog mLog = LogManager.GetLogger("TrackFeatureUseEvent");
    }
}
