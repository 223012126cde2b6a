// Stand-in for Gluon's workspace explorer: the explorer tree refreshed and the given paths selected after an operation.
using System.Collections.Generic;

using PlasticGui.Help;

namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer.Explorer
{
    public interface IExplorerTreeRefreshableView
    {
        void RefreshAndSelect(
            List<string> paths, GuiHelpEvents guiHelpEvents, GuiHelp guiHelp, IHelpPanel helpPanel);
    }
}
