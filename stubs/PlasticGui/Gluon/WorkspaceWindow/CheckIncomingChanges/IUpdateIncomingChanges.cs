// Stand-in for PlasticGui's Gluon incoming changes check: who is told that a workspace has incoming changes or not.
using Codice.CM.Common;

namespace PlasticGui.Gluon.WorkspaceWindow.CheckIncomingChanges
{
    public interface IUpdateIncomingChanges
    {
        void Show(WorkspaceInfo wkInfo, string infoText, string actionText, string tooltipText, Severity severity);
        void Hide(WorkspaceInfo wkInfo);
    }

    public enum Severity
    {
        Info,
        Warning
    }
}
