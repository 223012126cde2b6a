/*
 * Shows, through GUIActionRunner, the dialog that offers to enable the switch-and-shelve feature
 * for the stored workspace inside the given DialogHost, and reports the dialog's answer as a bool.
 */
using AppUiFramework.Controls.DialogHostAvalonia;
using AppUiFramework;

using Codice.CM.Common;

using PlasticGui.SwitchAndShelve;

namespace PlasticAvalonia.WorkspaceWindow.Views.Update
{
    internal class EnableSwitchAndShelveFeature :
        IEnableSwitchAndShelveFeatureDialog
    {
        private readonly DialogHost mDialogHost;
        private readonly WorkspaceInfo mWkInfo;

        internal EnableSwitchAndShelveFeature(WorkspaceInfo wkInfo, DialogHost dialogHost)
        {
            mWkInfo = wkInfo;
            mDialogHost = dialogHost;
        }

        /// <summary>
        /// Defaults to false, so false is returned unless the dialog call inside the lambda assigns
        /// its result.
        /// </summary>
        bool IEnableSwitchAndShelveFeatureDialog.Show()
        {
            bool result = false;

            GUIActionRunner.RunGuiAction(() => {
                result = EnableSwitchAndShelveFeatureDialog.Show(mWkInfo, mDialogHost);
            });

            return result;
        }
    }
}
