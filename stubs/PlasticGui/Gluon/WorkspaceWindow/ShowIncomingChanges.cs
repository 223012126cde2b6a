// Stand-in for PlasticGui's Gluon incoming changes launcher: the incoming changes view opened from the top bar.
using Codice.CM.Common;
using Codice.Client.Common.EventTracking;

namespace PlasticGui.Gluon.WorkspaceWindow
{
    public static class ShowIncomingChanges
    {
        public static void FromNotificationBar(WorkspaceInfo wkInfo, IGluonViewSwitcher switcher)
        {
            TrackFeatureUseEvent.For(
                Plastic.API.GetRepositorySpec(wkInfo), "show incoming changes from notification bar");

            switcher.ShowIncomingChangesView();
        }
    }
}
