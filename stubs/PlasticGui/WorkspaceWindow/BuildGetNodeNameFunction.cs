// Stand-in for PlasticGui: the name of a report's item, by which its ".meta" pair is found.
using System;
using System.IO;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow
{
    public static class BuildGetNodeNameFunction
    {
        public static Func<ErrorMessage, string> ForErrorMessage()
        {
            return message => Path.GetFileName(message.Path);
        }

        public static Func<IPlasticTreeNode, string> ForIncomingChangeInfo()
        {
            return node => node is Gluon.WorkspaceWindow.Views.IncomingChanges.IncomingChangeInfo change ?
                Path.GetFileName(change.GetPath()) : string.Empty;
        }

        public static Func<IPlasticTreeNode, string> ForPendingChangeInfo()
        {
            return node => node is PendingChanges.PendingChangeInfo change && change.ChangeInfo != null ?
                Path.GetFileName(change.ChangeInfo.Path) : string.Empty;
        }

        public static Func<Codice.Client.Commands.ReportLine, string> ForReportLine()
        {
            return reportLine => Path.GetFileName(reportLine.ItemPath);
        }
    }
}
