// Stand-in for GluonGui's workspace explorer: what the user chose in the update report, the paths to update forced
// and the errors left as they are.
using System.Collections.Generic;

using Codice.CM.Common;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    public class UpdateReportResult
    {
        public bool Result { get; set; }
        public List<string> UpdateForcedPaths { get; set; }
        public List<ErrorMessage> UnaffectedErrors { get; set; }
    }
}
