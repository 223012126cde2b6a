// Stand-in for PlasticGui's pending changes: the check state of the pending changes view's items, kept across refreshes.
using System.Collections.Generic;

using Codice.Client.BaseCommands;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public class PendingChangesViewCheckedStateManager
    {
        public bool IsChecked(string path, bool defaultValue)
        {
            bool result;
            return mCheckedPaths.TryGetValue(path, out result) ? result : defaultValue;
        }

        public void SetChecked(string path, bool isChecked)
        {
            mCheckedPaths[path] = isChecked;
        }

        public void ResetStateForCheckedOutChanges(List<string> paths)
        {
            foreach (string path in paths)
                mCheckedPaths[path] = true;
        }

        public void ResetStateForCheckedOutChanges(List<ChangeInfo> changes)
        {
            foreach (ChangeInfo change in changes)
                mCheckedPaths[change.Path] = true;
        }

        readonly Dictionary<string, bool> mCheckedPaths = new Dictionary<string, bool>();
    }
}
