// Stand-in for Gluon's update report: the errors of an update shown for the user to update forced, and the text of a report.
using System.Collections.Generic;

using Codice.CM.Common;
using GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;

namespace PlasticGui.Gluon
{
    public interface IUpdateReport
    {
        UpdateReportResult ShowUpdateReport(WorkspaceInfo wkInfo, List<ErrorMessage> errors);
        void AppendReport(string updateReport);
    }
}
