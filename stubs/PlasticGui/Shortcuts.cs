// Stand-in for the keyboard shortcut texts of the PlasticGui localization resources: the key of each action and view.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PlasticGui
{
    public static class Shortcuts
    {
        public static string TryGetGesture(string resourceName)
        {
            Match name = mShortcutName.Match(resourceName);
            if (!name.Success || !mGestures.TryGetValue(name.Groups[1].Value, out string gesture))
                return null;

            return name.Groups[2].Value == MAC_SUFFIX ? gesture.Replace("Ctrl", "Cmd") : gesture;
        }

        static readonly Dictionary<string, string> mGestures = new Dictionary<string, string>
        {
            { "Copy", "Ctrl+C" },
            { "Cut", "Ctrl+X" },
            { "Paste", "Ctrl+V" },
            { "Delete", "Delete" },
            { "Undo", "Ctrl+Z" },
            { "Redo", "Ctrl+Y" },
            { "SelectAll", "Ctrl+A" },
            { "Find", "Ctrl+F" },
            { "Search", "Ctrl+F" },
            { "FindInFiles", "Ctrl+Shift+F" },
            { "AppMenuPreferences", "Ctrl+OemComma" },
            { "Replace", "Ctrl+H" },
            { "GoToLine", "Ctrl+G" },
            { "SaveAs", "Ctrl+S" },
            { "Refresh", "F5" },
            { "Rename", "F2" },
            { "ZoomIn", "Ctrl+OemPlus" },
            { "ZoomInNumPad", "Ctrl+Add" },
            { "ZoomOut", "Ctrl+OemMinus" },
            { "ZoomReset", "Ctrl+D0" },
            { "ZoomResetNumPad", "Ctrl+NumPad0" },
            { "AppMenu", "Ctrl+OemComma" },
            { "Open", "Ctrl+O" },
            { "OpenInNewWindow", "Ctrl+Shift+O" },
            { "OpenInExplorer", "Ctrl+Alt+E" },
            { "New", "Ctrl+N" },
            { "NewFile", "Ctrl+Alt+N" },
            { "NewFolder", "Ctrl+Alt+Shift+N" },
            { "NewSyncView", "Ctrl+Shift+N" },
            { "Add", "Ctrl+Alt+A" },
            { "AddRecursive", "Ctrl+Alt+Shift+A" },
            { "CheckIn", "Ctrl+Alt+C" },
            { "Checkout", "Ctrl+Alt+O" },
            { "Diff", "Ctrl+D" },
            { "Merge", "Ctrl+M" },
            { "Branch", "Ctrl+B" },
            { "Switch", "Ctrl+Alt+S" },
            { "Label", "Ctrl+L" },
            { "ApplyLabel", "Ctrl+Alt+L" },
            { "Annotate", "Ctrl+Alt+B" },
            { "History", "Ctrl+Shift+H" },
            { "Permissions", "Ctrl+Alt+P" },
            { "ExpandAll", "Ctrl+Shift+Add" },
            { "CollapseAll", "Ctrl+Shift+Subtract" },
            { "BinType", "Ctrl+Alt+D1" },
            { "TextType", "Ctrl+Alt+D2" },
            { "MoveBranchUp", "Ctrl+Shift+Up" },
            { "MoveBranchDown", "Ctrl+Shift+Down" },
            { "MoveBranchTop", "Ctrl+Shift+Home" },
            { "MoveBranchBottom", "Ctrl+Shift+End" },
            { "ClearBranchLayout", "Ctrl+Shift+Delete" },
            { "HideUnhide", "Ctrl+Alt+H" },
            { "ReviewChanges", "Ctrl+Alt+R" },
            { "ReviewConversation", "Ctrl+Alt+M" },
            { "ToggleShelves", "Ctrl+Alt+Shift+V" },
            { "ShowPendingChangesView", "Ctrl+Shift+P" },
            { "ShowChangesetsViewBinding", "Ctrl+Shift+C" },
            { "ShowChangesetDetailsViewBinding", "Ctrl+Shift+D" },
            { "ShowAnnotateViewBinding", "Ctrl+Shift+T" },
            { "ShowBranchesViewBinding", "Ctrl+Shift+B" },
            { "ShowLabelsViewBinding", "Ctrl+Shift+L" },
            { "ShowIncomingChangesViewBinding", "Ctrl+Shift+I" },
            { "ShowBrowseViewBinding", "Ctrl+Shift+R" },
            { "ShowBranchExplorerViewBinding", "Ctrl+Shift+X" },
            { "ShowShelvesViewBinding", "Ctrl+Shift+V" },
            { "ShowSearchViewBinding", "Ctrl+Shift+S" },
            { "ShowTasksViewBinding", "Ctrl+Shift+K" },
            { "ShowUpdateViewBinding", "Ctrl+Shift+U" },
            { "ShowPartialUpdateViewBinding", "Ctrl+Shift+E" },
            { "ShowGluonAnnotateViewBinding", "Ctrl+Shift+T" },
            { "ShowGluonShelvesViewBinding", "Ctrl+Shift+V" },
            { "ShowGluonSearchViewBinding", "Ctrl+Shift+S" },
            { "AppMenuWebCloudService", NO_KEY },
            { "AppMenuWebBlog", NO_KEY },
            { "AppMenuWebForums", NO_KEY },
            { "AppMenuWebHome", NO_KEY },
            { "AppMenuWebDocs", NO_KEY },
            { "AppMenuWebLicensing", NO_KEY },
            { "AppMenuManageIgnoreList", NO_KEY },
            { "AppMenuOpenCommandLine", NO_KEY },
            { "AppMenuOpenTreeVisualizer", NO_KEY },
            { "AppMenuAdminRegional", NO_KEY },
            { "AppMenuAdminSecurity", NO_KEY },
            { "AppMenuAdminTriggers", NO_KEY },
            { "AppMenuAdminUsers", NO_KEY },
            { "AppMenuAdminOrganization", NO_KEY },
            { "AppMenuAdminGarbageCollection", NO_KEY },
            { "AppMenuServerCacheClean", NO_KEY },
            { "AppMenuGetClassicPlastic", NO_KEY }
        };

        static readonly Regex mShortcutName = new Regex("^(\\w+?)Shor?tcut(\\w*)$");

        const string NO_KEY = "";
        const string MAC_SUFFIX = "MacOS";
    }
}
