// Stand-in for the diff tool's viewer hooks: what runs once a diff viewer has shown its differences, and the usage
// event of an image diff, which goes to the log.
using Codice.CM.Client.Differences.Graphic;
using Codice.Client.Common.EventTracking;

namespace XDiffGui
{
    public interface IRunAfterSetDifferencesInfo
    {
        void Run();
    }

    public static class TrackDiffEvent
    {
        public static void ImageDiff(DiffViewerData data)
        {
            TrackFeatureUseEvent.For((string)null, "ImageDiff " + data.Extension);
        }
    }
}
