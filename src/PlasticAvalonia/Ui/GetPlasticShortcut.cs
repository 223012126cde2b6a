/*
 * Turns per-platform shortcut text from the localization tables into Avalonia KeyGesture objects
 * for the application's commands. Each For method asks a matching private getter for a string. The
 * getter picks a localization key by platform (Windows first, then macOS, otherwise the Linux or
 * non-macOS key) and reads its text. TryBuildKeyGesture then parses that text and returns null
 * when it is empty or unparsable, so callers treat null as "no shortcut". View and main-menu
 * shortcuts are looked up in static dictionaries keyed by enum values; the zoom, shelves and
 * review gestures are built once at type initialization and cached, while each method builds a
 * fresh gesture per call.
 */
using System;
using System.Collections.Generic;

using Avalonia.Input;

using PlasticGui;
using Name = PlasticGui.PlasticLocalization.Name;
using Codice.LogWrapper;
using Codice.Utils;

namespace PlasticAvalonia.Ui
{
    /// <summary>
    /// All members are static and the class holds no per-window data; apart from the lazily created
    /// logger, its shared state is the read-only lookup tables and cached gestures declared at the
    /// end.
    /// </summary>
    internal static class GetPlasticShortcut
    {
        /// <summary>
        /// Builds the open-command gesture from the Open key family; like every For method here it
        /// yields null instead of throwing when the text is empty or unparsable, so callers must
        /// allow for a missing gesture.
        /// </summary>
        internal static KeyGesture ForOpen()
        {
            // The getter runs on every call, so the platform check and the localization lookup are
            // repeated each time and a new KeyGesture is parsed; nothing is cached for the
            // method-based shortcuts.
            return TryBuildKeyGesture(GetOpenShortcutString());
        }

        /// <summary>
        /// Same path as ForOpen, but it reads the OpenInNewWindow entries for the current platform.
        /// </summary>
        internal static KeyGesture ForOpenInNewWindow()
        {
            return TryBuildKeyGesture(GetOpenInNewWindowShortcutString());
        }

        /// <summary>
        /// Gesture for the OpenInExplorer entries; macOS and Linux each read their own entry
        /// through the same getter, so one caller covers all three systems.
        /// </summary>
        internal static KeyGesture ForOpenInExplorer()
        {
            return TryBuildKeyGesture(GetOpenInExplorerShortcutString());
        }

        /// <summary>
        /// Gesture for the New entries, resolved per call through GetNewShortcutString.
        /// </summary>
        internal static KeyGesture ForNew()
        {
            return TryBuildKeyGesture(GetNewShortcutString());
        }

        /// <summary>
        /// Copy gesture from the CopyShortcut entries chosen by the running platform.
        /// </summary>
        internal static KeyGesture ForCopy()
        {
            return TryBuildKeyGesture(GetCopyShortcutString());
        }

        /// <summary>
        /// Gesture for the NewSyncView entries; null when the current platform's text is blank.
        /// </summary>
        internal static KeyGesture ForNewSyncView()
        {
            return TryBuildKeyGesture(GetNewSyncViewShortcutString());
        }

        /// <summary>
        /// Rename gesture built from the RenameShortcut entries.
        /// </summary>
        internal static KeyGesture ForRename()
        {
            return TryBuildKeyGesture(GetRenameShortcutString());
        }

        /// <summary>
        /// Delete gesture built from the DeleteShortcut entries.
        /// </summary>
        internal static KeyGesture ForDelete()
        {
            return TryBuildKeyGesture(GetDeleteShortcutString());
        }

        /// <summary>
        /// Permissions gesture built from the PermissionsShortcut entries.
        /// </summary>
        internal static KeyGesture ForPermissions()
        {
            return TryBuildKeyGesture(GetPermissionsShortcutString());
        }

        /// <summary>
        /// ExpandAll gesture; paired with ForCollapseAll, but each reads its own key, so one can be
        /// null while the other is set.
        /// </summary>
        internal static KeyGesture ForExpandAll()
        {
            return TryBuildKeyGesture(GetExpandAllShortcutString());
        }

        /// <summary>
        /// CollapseAll gesture from the CollapseAllShortcut entries.
        /// </summary>
        internal static KeyGesture ForCollapseAll()
        {
            return TryBuildKeyGesture(GetCollapseAllShortcutString());
        }

        /// <summary>
        /// Merge gesture from the MergeShortcut entries.
        /// </summary>
        internal static KeyGesture ForMerge()
        {
            return TryBuildKeyGesture(GetMergeShortcutString());
        }

        /// <summary>
        /// Diff gesture from the DiffShortcut entries.
        /// </summary>
        internal static KeyGesture ForDiff()
        {
            return TryBuildKeyGesture(GetDiffShortcutString());
        }

        /// <summary>
        /// ApplyLabel gesture; its keys are separate from the Label keys that ForLabel reads.
        /// </summary>
        internal static KeyGesture ForApplyLabel()
        {
            return TryBuildKeyGesture(GetApplyLabelShortcutString());
        }

        /// <summary>
        /// SelectAll gesture from the SelectAllShortcut entries.
        /// </summary>
        internal static KeyGesture ForSelectAll()
        {
            return TryBuildKeyGesture(GetSelectAllShortcutString());
        }

        /// <summary>
        /// Switch gesture from the SwitchShortcut entries.
        /// </summary>
        internal static KeyGesture ForSwitch()
        {
            return TryBuildKeyGesture(GetSwitchShortcutString());
        }

        /// <summary>
        /// GoToLine gesture from the GoToLineShortcut entries.
        /// </summary>
        internal static KeyGesture ForGoToLine()
        {
            return TryBuildKeyGesture(GetGoToLineShortcutString());
        }

        /// <summary>
        /// Branch gesture from the BranchShortcut entries, not from the branch-layout keys used by
        /// the MoveBranch methods.
        /// </summary>
        internal static KeyGesture ForBranch()
        {
            return TryBuildKeyGesture(GetBranchShortcutString());
        }

        /// <summary>
        /// Find gesture; ForReplace, ForSearch and ForFindInFiles each read distinct keys, so their
        /// gestures come from separate entries.
        /// </summary>
        internal static KeyGesture ForFind()
        {
            return TryBuildKeyGesture(GetFindShortcutString());
        }

        /// <summary>
        /// Replace gesture from the ReplaceShortcut entries.
        /// </summary>
        internal static KeyGesture ForReplace()
        {
            return TryBuildKeyGesture(GetReplaceShortcutString());
        }

        /// <summary>
        /// Label gesture from the LabelShortcut entries.
        /// </summary>
        internal static KeyGesture ForLabel()
        {
            return TryBuildKeyGesture(GetLabelShortcutString());
        }

        /// <summary>
        /// Save gesture; the underlying getter reads the SaveAs entries, and it is the one getter
        /// reachable from outside the class.
        /// </summary>
        internal static KeyGesture ForSave()
        {
            return TryBuildKeyGesture(GetSaveShortcutString());
        }

        /// <summary>
        /// Annotate gesture from the AnnotateShortcut entries.
        /// </summary>
        internal static KeyGesture ForAnnotate()
        {
            return TryBuildKeyGesture(GetAnnotateShortcutString());
        }

        /// <summary>
        /// History gesture from the HistoryShortcut entries.
        /// </summary>
        internal static KeyGesture ForHistory()
        {
            return TryBuildKeyGesture(GetHistoryShortcutString());
        }

        /// <summary>
        /// Checkin gesture; the getter reads the CheckIn-spelled keys.
        /// </summary>
        public static KeyGesture ForCheckin()
        {
            return TryBuildKeyGesture(GetCheckinShortcutString());
        }

        /// <summary>
        /// Checkout gesture from the CheckoutShortcut entries.
        /// </summary>
        public static KeyGesture ForCheckout()
        {
            return TryBuildKeyGesture(GetCheckoutShortcutString());
        }

        /// <summary>
        /// Undo gesture; ForRedo reads its own key, so the two are independent.
        /// </summary>
        public static KeyGesture ForUndo()
        {
            return TryBuildKeyGesture(GetUndoShortcutString());
        }

        /// <summary>
        /// Redo gesture from the RedoShortcut entries.
        /// </summary>
        internal static KeyGesture ForRedo()
        {
            return TryBuildKeyGesture(GetRedoShortcutString());
        }

        /// <summary>
        /// Cut gesture from the CutShortcut entries.
        /// </summary>
        public static KeyGesture ForCut()
        {
            return TryBuildKeyGesture(GetCutShortcutString());
        }

        /// <summary>
        /// Paste gesture from the PasteShortcut entries.
        /// </summary>
        public static KeyGesture ForPaste()
        {
            return TryBuildKeyGesture(GetPasteShortcutString());
        }

        /// <summary>
        /// BinType gesture from the BinTypeShortcut entries.
        /// </summary>
        public static KeyGesture ForBinType()
        {
            return TryBuildKeyGesture(GetBinTypeShortcutString());
        }

        /// <summary>
        /// TxtType gesture; the getter reads the TextType-spelled keys.
        /// </summary>
        public static KeyGesture ForTxtType()
        {
            return TryBuildKeyGesture(GetTxtTypeShortcutString());
        }

        /// <summary>
        /// NewFile gesture from the NewFileShortcut entries.
        /// </summary>
        public static KeyGesture ForNewFile()
        {
            return TryBuildKeyGesture(GetNewFileShortcutString());
        }

        /// <summary>
        /// NewDirectory gesture; the getter reads the NewFolder-spelled keys.
        /// </summary>
        public static KeyGesture ForNewDirectory()
        {
            return TryBuildKeyGesture(GetNewDirectoryShortcutString());
        }

        /// <summary>
        /// Add gesture; ForAddRecursive uses a separate key family.
        /// </summary>
        public static KeyGesture ForAdd()
        {
            return TryBuildKeyGesture(GetAddShortcutString());
        }

        /// <summary>
        /// AddRecursive gesture from the AddRecursiveShortcut entries.
        /// </summary>
        public static KeyGesture ForAddRecursive()
        {
            return TryBuildKeyGesture(GetAddRecursiveShortcutString());
        }

        /// <summary>
        /// Search gesture from the SearchShortcut entries.
        /// </summary>
        public static KeyGesture ForSearch()
        {
            return TryBuildKeyGesture(GetSearchShortcutString());
        }

        /// <summary>
        /// FindInFiles gesture from the FindInFilesShortcut entries.
        /// </summary>
        public static KeyGesture ForFindInFiles()
        {
            return TryBuildKeyGesture(GetFindInFilesShortcutString());
        }

        /// <summary>
        /// Refresh gesture picked per platform; this differs from the Refresh entry in the
        /// main-menu map, which always names the macOS key.
        /// </summary>
        public static KeyGesture ForRefresh()
        {
            return TryBuildKeyGesture(GetRefreshShortcutString());
        }

        /// <summary>
        /// The four MoveBranch methods and ForClearBranchLayout share the same three-way platform
        /// pattern, each with its own key family.
        /// </summary>
        internal static KeyGesture ForMoveBranchUp()
        {
            return TryBuildKeyGesture(GetMoveBranchUpShortcutString());
        }

        /// <summary>
        /// MoveBranchDown gesture from its own platform keys.
        /// </summary>
        internal static KeyGesture ForMoveBranchDown()
        {
            return TryBuildKeyGesture(GetMoveBranchDownShortcutString());
        }

        /// <summary>
        /// MoveBranchTop gesture from its own platform keys.
        /// </summary>
        internal static KeyGesture ForMoveBranchTop()
        {
            return TryBuildKeyGesture(GetMoveBranchTopShortcutString());
        }

        /// <summary>
        /// MoveBranchBottom gesture from its own platform keys.
        /// </summary>
        internal static KeyGesture ForMoveBranchBottom()
        {
            return TryBuildKeyGesture(GetMoveBranchBottomShortcutString());
        }

        /// <summary>
        /// ClearBranchLayout gesture from its own platform keys.
        /// </summary>
        internal static KeyGesture ForClearBranchLayout()
        {
            return TryBuildKeyGesture(GetClearBranchLayoutShortcutString());
        }

        /// <summary>
        /// HideUnhide gesture; its getter splits only macOS from everything else, so Windows and
        /// Linux share one entry.
        /// </summary>
        internal static KeyGesture ForHideUnhide()
        {
            return TryBuildKeyGesture(GetHideUnhideShortcutString());
        }

        /// <summary>
        /// Returns the gesture that opens a view, chosen by both platform and product flavor. It is
        /// null when the view has no entry for that combination or when the text is empty or
        /// unparsable. Example: ViewType.BranchesView with a flavor whose IsPlastic() is false
        /// selects a Gluon map, finds no key, and returns null at the TryGetValue check.
        /// </summary>
        public static KeyGesture ForShowView(
            ViewType viewType,
            PlasticFlavor flavor)
        {
            // The map is re-selected on each call from the live platform check and the flavor
            // argument; it is one of the six shared static maps, not a copy.
            Dictionary<ViewType, PlasticLocalization.Name> keys =
                GetShowViewShortcutsDictionary(flavor);

            // TryGetValue rather than the indexer, so a view missing from the map yields null
            // instead of a KeyNotFoundException.
            if (!keys.TryGetValue(viewType, out PlasticLocalization.Name key))
                return null;

            // The localized text is read only after a key is found, so unmapped views never touch
            // the localization tables.
            return TryBuildKeyGesture(
                PlasticLocalization.GetString(key));
        }

        /// <summary>
        /// Looks up a main-menu action in a single table that has no platform split; any action not
        /// listed there gives null.
        /// </summary>
        public static KeyGesture ForMainMenuAction(
            MainMenuAction action)
        {
            // An absent action returns before any localization lookup or parsing happens.
            if (!mMainMenuActionShortcuts.TryGetValue(action,
                    out PlasticLocalization.Name key))
                return null;

            // A listed action can still yield null if its text is blank or rejected by the parser.
            return TryBuildKeyGesture(PlasticLocalization.GetString(key));
        }

        /// <summary>
        /// Reads the AppMenuShortcut pair, not the AppMenuPreferencesShortcut entry that
        /// ForMainMenuAction(MainMenuAction.Preferences) uses, so the two can produce different
        /// gestures.
        /// </summary>
        public static KeyGesture ForAppMenuPreferences()
        {
            return TryBuildKeyGesture(GetAppMenuShortcutString());
        }
        
        /// <summary>
        /// Central conversion used by every For member. Example: an empty localized string returns
        /// null at the first check without reaching the parser or the log. Text the parser rejects
        /// reaches the catch, is logged on that call, and also yields null.
        /// </summary>
        internal static KeyGesture TryBuildKeyGesture(string shortcut)
        {
            // Checking before Parse makes a blank entry mean "no shortcut" and keeps it out of the
            // error log, which only records unrecognized text.
            if (string.IsNullOrEmpty(shortcut))
                return null;

            try
            {
                // Catching here stops a bad localization entry from failing the caller, including
                // the static property initializers below, where an escaping exception would
                // surface as a type initialization failure of the whole class.
                return KeyGesture.Parse(shortcut);
            }
            catch (Exception ex)
            {
                // The catch takes any Exception type, not only parse errors; each one is logged
                // and the caller still gets null.
                LogException(shortcut, ex);
                return null;
            }
        }

        /// <summary>
        /// Three-way platform split used by ForSave: Windows, then macOS, and any other platform
        /// falls through to the Linux key, so every path ends in a localization read.
        /// </summary>
        internal static string GetSaveShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.SaveAsShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.SaveAsShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.SaveAsShortcutLinux);
        }

        /// <summary>
        /// Open key family, with the same Windows, macOS, then Linux order as the other three-way
        /// getters.
        /// </summary>
        static string GetOpenShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.OpenShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.OpenShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.OpenShortcutLinux);
        }

        /// <summary>
        /// OpenInNewWindow key family; the Linux entry also serves any platform that is neither
        /// Windows nor macOS.
        /// </summary>
        static string GetOpenInNewWindowShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.OpenInNewWindowShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.OpenInNewWindowShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.OpenInNewWindowShortcutLinux);
        }

        /// <summary>
        /// OpenInExplorer key family, three-way split.
        /// </summary>
        static string GetOpenInExplorerShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.OpenInExplorerShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.OpenInExplorerShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.OpenInExplorerShortcutLinux);
        }

        /// <summary>
        /// New key family, three-way split.
        /// </summary>
        static string GetNewShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.NewShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.NewShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.NewShortcutLinux);
        }

        /// <summary>
        /// Copy key family, three-way split.
        /// </summary>
        static string GetCopyShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.CopyShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.CopyShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.CopyShortcutLinux);
        }

        /// <summary>
        /// NewSyncView key family, three-way split.
        /// </summary>
        static string GetNewSyncViewShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.NewSyncViewShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.NewSyncViewShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.NewSyncViewShortcutLinux);
        }

        /// <summary>
        /// Rename key family, three-way split.
        /// </summary>
        static string GetRenameShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.RenameShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.RenameShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.RenameShortcutLinux);
        }

        /// <summary>
        /// Delete key family, three-way split.
        /// </summary>
        static string GetDeleteShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.DeleteShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.DeleteShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.DeleteShortcutLinux);
        }

        /// <summary>
        /// Permissions key family, three-way split.
        /// </summary>
        static string GetPermissionsShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.PermissionsShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.PermissionsShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.PermissionsShortcutLinux);
        }

        /// <summary>
        /// ExpandAll key family, three-way split.
        /// </summary>
        static string GetExpandAllShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ExpandAllShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ExpandAllShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.ExpandAllShortcutLinux);
        }

        /// <summary>
        /// CollapseAll key family, three-way split.
        /// </summary>
        static string GetCollapseAllShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.CollapseAllShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.CollapseAllShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.CollapseAllShortcutLinux);
        }

        /// <summary>
        /// Merge key family, three-way split.
        /// </summary>
        static string GetMergeShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.MergeShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.MergeShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.MergeShortcutLinux);
        }

        /// <summary>
        /// Diff key family, three-way split.
        /// </summary>
        static string GetDiffShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.DiffShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.DiffShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.DiffShortcutLinux);
        }

        /// <summary>
        /// ApplyLabel key family, three-way split.
        /// </summary>
        static string GetApplyLabelShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ApplyLabelShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ApplyLabelShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.ApplyLabelShortcutLinux);
        }

        /// <summary>
        /// SelectAll key family, three-way split.
        /// </summary>
        static string GetSelectAllShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.SelectAllShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.SelectAllShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.SelectAllShortcutLinux);
        }

        /// <summary>
        /// Switch key family, three-way split.
        /// </summary>
        static string GetSwitchShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.SwitchShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.SwitchShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.SwitchShortcutLinux);
        }

        /// <summary>
        /// GoToLine key family, three-way split.
        /// </summary>
        static string GetGoToLineShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.GoToLineShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.GoToLineShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.GoToLineShortcutLinux);
        }

        /// <summary>
        /// Branch key family, three-way split.
        /// </summary>
        static string GetBranchShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.BranchShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.BranchShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.BranchShortcutLinux);
        }

        /// <summary>
        /// Find key family, three-way split.
        /// </summary>
        static string GetFindShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.FindShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.FindShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.FindShortcutLinux);
        }

        /// <summary>
        /// Replace key family, three-way split.
        /// </summary>
        static string GetReplaceShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ReplaceShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ReplaceShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.ReplaceShortcutLinux);
        }

        /// <summary>
        /// Label key family, three-way split.
        /// </summary>
        static string GetLabelShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.LabelShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.LabelShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.LabelShortcutLinux);
        }

        /// <summary>
        /// Annotate key family, three-way split.
        /// </summary>
        static string GetAnnotateShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.AnnotateShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.AnnotateShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.AnnotateShortcutLinux);
        }

        /// <summary>
        /// History key family, three-way split.
        /// </summary>
        static string GetHistoryShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.HistoryShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.HistoryShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.HistoryShortcutLinux);
        }

        /// <summary>
        /// Reads the CheckIn-spelled keys, so a search for "Checkin" in the localization names will
        /// not find them.
        /// </summary>
        static string GetCheckinShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.CheckInShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.CheckInShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.CheckInShortcutLinux);
        }

        /// <summary>
        /// Checkout key family, three-way split.
        /// </summary>
        static string GetCheckoutShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.CheckoutShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.CheckoutShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.CheckoutShortcutLinux);
        }

        /// <summary>
        /// Undo key family, three-way split.
        /// </summary>
        static string GetUndoShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.UndoShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.UndoShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.UndoShortcutLinux);
        }

        /// <summary>
        /// Redo key family, three-way split.
        /// </summary>
        static string GetRedoShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.RedoShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.RedoShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.RedoShortcutLinux);
        }

        /// <summary>
        /// Cut key family, three-way split.
        /// </summary>
        static string GetCutShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.CutShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.CutShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.CutShortcutLinux);
        }

        /// <summary>
        /// Paste key family, three-way split.
        /// </summary>
        static string GetPasteShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.PasteShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.PasteShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.PasteShortcutLinux);
        }

        /// <summary>
        /// BinType key family, three-way split.
        /// </summary>
        static string GetBinTypeShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.BinTypeShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.BinTypeShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.BinTypeShortcutLinux);
        }

        /// <summary>
        /// Reads the TextType-spelled keys, even though the method and its caller use Txt.
        /// </summary>
        static string GetTxtTypeShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.TextTypeShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.TextTypeShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.TextTypeShortcutLinux);
        }

        /// <summary>
        /// NewFile key family, three-way split.
        /// </summary>
        static string GetNewFileShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.NewFileShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.NewFileShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.NewFileShortcutLinux);
        }

        /// <summary>
        /// Reads the NewFolder-spelled keys for the directory command.
        /// </summary>
        static string GetNewDirectoryShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.NewFolderShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.NewFolderShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.NewFolderShortcutLinux);
        }

        /// <summary>
        /// Add key family, three-way split.
        /// </summary>
        static string GetAddShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.AddShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.AddShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.AddShortcutLinux);
        }

        /// <summary>
        /// AddRecursive key family, three-way split.
        /// </summary>
        static string GetAddRecursiveShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.AddRecursiveShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.AddRecursiveShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.AddRecursiveShortcutLinux);
        }

        /// <summary>
        /// Search key family, three-way split.
        /// </summary>
        static string GetSearchShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.SearchShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.SearchShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.SearchShortcutLinux);
        }

        /// <summary>
        /// FindInFiles key family, three-way split.
        /// </summary>
        static string GetFindInFilesShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.FindInFilesShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.FindInFilesShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.FindInFilesShortcutLinux);
        }

        /// <summary>
        /// Refresh key family, three-way split; the main-menu table does not go through this
        /// method.
        /// </summary>
        static string GetRefreshShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.RefreshShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.RefreshShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.RefreshShortcutLinux);
        }

        /// <summary>
        /// MoveBranchUp key family, three-way split.
        /// </summary>
        static string GetMoveBranchUpShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.MoveBranchUpShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.MoveBranchUpShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.MoveBranchUpShortcutLinux);
        }

        /// <summary>
        /// MoveBranchDown key family, three-way split.
        /// </summary>
        static string GetMoveBranchDownShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.MoveBranchDownShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.MoveBranchDownShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.MoveBranchDownShortcutLinux);
        }

        /// <summary>
        /// MoveBranchTop key family, three-way split.
        /// </summary>
        static string GetMoveBranchTopShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.MoveBranchTopShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.MoveBranchTopShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.MoveBranchTopShortcutLinux);
        }

        /// <summary>
        /// MoveBranchBottom key family, three-way split.
        /// </summary>
        static string GetMoveBranchBottomShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.MoveBranchBottomShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.MoveBranchBottomShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.MoveBranchBottomShortcutLinux);
        }

        /// <summary>
        /// ClearBranchLayout key family, three-way split.
        /// </summary>
        static string GetClearBranchLayoutShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ClearBranchLayoutShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ClearBranchLayoutShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.ClearBranchLayoutShortcutLinux);
        }

        /// <summary>
        /// Two-way split: macOS gets its own entry and every other platform, Windows included,
        /// reads the NonMacOS entry.
        /// </summary>
        static string GetAppMenuShortcutString()
        {
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.AppMenuShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.AppMenuShortcutNonMacOS);
        }

        /// <summary>
        /// Two-way split used once, at type initialization, by the ForZoomIn property.
        /// </summary>
        static string GetZoomInShortcutString()
        {
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ZoomInShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.ZoomInShortcutNonMacOS);
        }

        /// <summary>
        /// Numeric-keypad zoom-in text, two-way split, read once for ForZoomInNumPad.
        /// </summary>
        static string GetZoomInNumPadShortcutString()
        {
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ZoomInNumPadShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.ZoomInNumPadShortcutNonMacOS);
        }

        /// <summary>
        /// Zoom-out text, two-way split, read once for ForZoomOut.
        /// </summary>
        static string GetZoomOutShortcutString()
        {
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ZoomOutShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.ZoomOutShortcutNonMacOS);
        }

        /// <summary>
        /// Zoom-reset text, two-way split, read once for ForZoomReset.
        /// </summary>
        static string GetZoomResetShortcutString()
        {
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ZoomResetShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.ZoomResetShortcutNonMacOS);
        }

        /// <summary>
        /// Numeric-keypad zoom-reset text, two-way split, read once for ForZoomResetNumPad.
        /// </summary>
        static string GetZoomResetNumPadShortcutString()
        {
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ZoomResetNumPadShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.ZoomResetNumPadShortcutNonMacOS);
        }

        /// <summary>
        /// Shelves-toggle text, two-way split, read once for ForToggleShelvesView.
        /// </summary>
        static string GetToggleShelvesViewShortcutString()
        {
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.ToggleShelvesShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.ToggleShelvesShortcutNonMacOS);
        }

        /// <summary>
        /// Three-way split like the command getters, but its result is read only once, by the
        /// ForReviewConversation property.
        /// </summary>
        static string GetReviewConversationShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.ReviewConversationShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.ReviewConversationShortcutMacOS);

            return PlasticLocalization.GetString(
                PlasticLocalization.Name.ReviewConversationShortcutLinux);
        }

        /// <summary>
        /// Three-way split whose result is read once, by the ForReviewChanges property.
        /// </summary>
        static string GetReviewChangesShortcutString()
        {
            if (PlatformIdentifier.IsWindows())
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.ReviewChangesShortcutWindows);

            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.ReviewChangesShortcutMacOS);

            return PlasticLocalization.GetString(
                PlasticLocalization.Name.ReviewChangesShortcutLinux);
        }

        /// <summary>
        /// Two-way split used per call by ForHideUnhide, unlike the two-way zoom getters whose
        /// results are cached.
        /// </summary>
        static string GetHideUnhideShortcutString()
        {
            if (PlatformIdentifier.IsMac())
                return PlasticLocalization.GetString(PlasticLocalization.Name.HideUnhideShortcutMacOS);

            return PlasticLocalization.GetString(PlasticLocalization.Name.HideUnhideShortcutNonMacOS);
        }

        /// <summary>
        /// Picks one of six maps by platform, then by flavor, with non-Windows, non-macOS platforms
        /// taking the Linux maps. The same instances are returned each time, so modifying one would
        /// change results for all later calls.
        /// </summary>
        static Dictionary<ViewType, PlasticLocalization.Name> GetShowViewShortcutsDictionary(
            PlasticFlavor flavor)
        {
            if (PlatformIdentifier.IsWindows())
                return flavor.IsPlastic() ?
                    mPlasticViewTypeShortcutsWindows : mGluonViewTypeShortcutsWindows;

            if (PlatformIdentifier.IsMac())
                return flavor.IsPlastic() ?
                    mPlasticViewTypeShortcutsMacOS : mGluonViewTypeShortcutsMacOS;

            return flavor.IsPlastic() ?
                mPlasticViewTypeShortcutsLinux : mGluonViewTypeShortcutsLinux;
        }

        /// <summary>
        /// Writes the rejected text and the exception message at error level, and the stack trace
        /// separately at debug level.
        /// </summary>
        static void LogException(string shortcut, Exception ex)
        {
            // mLog has no initializer, so it stays null until the first failure; creating it here
            // also covers failures raised from the property initializers, which run during type
            // initialization.
            if (mLog == null)
            {
                mLog = LogManager.GetLogger(nameof(GetPlasticShortcut));
            }

            // The first placeholder receives the raw shortcut text, the second the exception
            // message.
            mLog.ErrorFormat("Unrecognized shortcut {0} ({1})", shortcut, ex.Message);
            mLog.Debug(ex.StackTrace);
        }

        /// <summary>
        /// Unlike the For methods, these values are computed once during type initialization, in
        /// the order written. The gesture, or null, is kept for the life of the process, so
        /// localization text read later is never reflected.
        /// </summary>
        public static KeyGesture ForZoomIn { get; } = TryBuildKeyGesture(GetZoomInShortcutString());
        /// <summary>
        /// The keypad variant uses a separate key, so one zoom action can have two gestures, and
        /// either can be null on its own.
        /// </summary>
        public static KeyGesture ForZoomInNumPad { get; } = TryBuildKeyGesture(GetZoomInNumPadShortcutString());

        /// <summary>
        /// Cached once; null if the zoom-out text is blank or unparsable at initialization time.
        /// </summary>
        public static KeyGesture ForZoomOut { get; } = TryBuildKeyGesture(GetZoomOutShortcutString());

        /// <summary>
        /// Main zoom-reset gesture, cached like the others; its keypad counterpart follows.
        /// </summary>
        public static KeyGesture ForZoomReset { get; } = TryBuildKeyGesture(GetZoomResetShortcutString());
        /// <summary>
        /// Keypad reset gesture, built independently of ForZoomReset.
        /// </summary>
        public static KeyGesture ForZoomResetNumPad { get; } = TryBuildKeyGesture(GetZoomResetNumPadShortcutString());

        /// <summary>
        /// Built from a two-way macOS/non-macOS getter, so Windows and Linux share this cached
        /// gesture's text.
        /// </summary>
        public static KeyGesture ForToggleShelvesView { get; } = TryBuildKeyGesture(GetToggleShelvesViewShortcutString());
        /// <summary>
        /// Built from a three-way getter, so each platform has its own entry even though the result
        /// is cached.
        /// </summary>
        public static KeyGesture ForReviewConversation { get; } = TryBuildKeyGesture(GetReviewConversationShortcutString());
        /// <summary>
        /// Three-way like ForReviewConversation and cached at initialization.
        /// </summary>
        public static KeyGesture ForReviewChanges { get; } = TryBuildKeyGesture(GetReviewChangesShortcutString());

        /// <summary>
        /// One platform-independent table for main-menu actions; the Refresh entry names the macOS
        /// refresh key on every platform. Because static initializers run in textual order, a
        /// property initializer placed above that called ForMainMenuAction would find this field
        /// still null; a duplicate action in the initializer would throw during Add and fail type
        /// initialization.
        /// </summary>
        static readonly Dictionary<MainMenuAction, PlasticLocalization.Name> mMainMenuActionShortcuts =
            new Dictionary<MainMenuAction, PlasticLocalization.Name>
            {
                {MainMenuAction.Refresh, Name.RefreshShortcutMacOS},
                {MainMenuAction.Preferences, Name.AppMenuPreferencesShortcut},
                {MainMenuAction.WebCloudService, Name.AppMenuWebCloudServiceShortcut},
                {MainMenuAction.WebBlog, Name.AppMenuWebBlogShotcut},
                {MainMenuAction.WebForums, Name.AppMenuWebForumsShortcut},
                {MainMenuAction.WebHome, Name.AppMenuWebHomeShortcut},
                {MainMenuAction.WebDocs, Name.AppMenuWebDocsShortcut},
                {MainMenuAction.WebLicensing, Name.AppMenuWebLicensingShortcut},
                {MainMenuAction.ManageIgnoreList, Name.AppMenuManageIgnoreListShortcut},
                {MainMenuAction.OpenCommandLine, Name.AppMenuOpenCommandLineShortcut},
                {MainMenuAction.OpenTreeVisualizer, Name.AppMenuOpenTreeVisualizerShortcut},
                {MainMenuAction.AdminRegional, Name.AppMenuAdminRegionalShortcut},
                {MainMenuAction.AdminSecurity, Name.AppMenuAdminSecurityShortcut},
                {MainMenuAction.AdminTriggers, Name.AppMenuAdminTriggersShortcut},
                {MainMenuAction.AdminUsers, Name.AppMenuAdminUsersShortcut},
                {MainMenuAction.AdminOrganization, Name.AppMenuAdminOrganizationShortcut},
                {MainMenuAction.AdminGarbageCollection, Name.AppMenuAdminGarbageCollectionShortcut},
                {MainMenuAction.ServerCacheClean, Name.AppMenuServerCacheCleanShortcut},
                {MainMenuAction.GetClassicPlastic, Name.AppMenuGetClassicPlasticShortcut}
            };

        /// <summary>
        /// Plastic-flavor view shortcuts for Windows: 11 views, each paired with a Windows-specific
        /// key. The macOS and Linux Plastic maps list the same 11 views, so a view added here needs
        /// matching entries there.
        /// </summary>
        static readonly Dictionary<ViewType, PlasticLocalization.Name> mPlasticViewTypeShortcutsWindows = new Dictionary<ViewType, PlasticLocalization.Name>
            {
                { ViewType.CheckoutView, PlasticLocalization.Name.ShowPendingChangesViewShortcutWindows },
                { ViewType.ChangesetsHistoryView, PlasticLocalization.Name.ShowChangesetsViewBindingShortcutWindows },
                { ViewType.ChangesetDetailsView, PlasticLocalization.Name.ShowChangesetDetailsViewBindingShortcutWindows },
                { ViewType.AnnotateView, PlasticLocalization.Name.ShowAnnotateViewBindingShortcutWindows },
                { ViewType.BranchesView, PlasticLocalization.Name.ShowBranchesViewBindingShortcutWindows },
                { ViewType.LabelView, PlasticLocalization.Name.ShowLabelsViewBindingShortcutWindows },
                { ViewType.IncomingChangesView, PlasticLocalization.Name.ShowIncomingChangesViewBindingShortcutWindows },
                { ViewType.BrowseRepositoryView, PlasticLocalization.Name.ShowBrowseViewBindingShortcutWindows },
                { ViewType.BranchExplorerView, PlasticLocalization.Name.ShowBranchExplorerViewBindingShortcutWindows },
                { ViewType.ShelvesView, PlasticLocalization.Name.ShowShelvesViewBindingShortcutWindows },
                { ViewType.SearchView, PlasticLocalization.Name.ShowSearchViewBindingShortcutWindows }
            };

        /// <summary>
        /// Gluon-flavor map for Windows with 6 views. Views such as BranchesView or LabelView are
        /// absent, so ForShowView returns null for them under this flavor. AnnotateView,
        /// ShelvesView and SearchView appear in both flavors but use Gluon-specific keys.
        /// </summary>
        static readonly Dictionary<ViewType, PlasticLocalization.Name> mGluonViewTypeShortcutsWindows = new Dictionary<ViewType, PlasticLocalization.Name>
            {
                { ViewType.PendingMergeView, PlasticLocalization.Name.ShowTasksViewBindingShortcutWindows },
                { ViewType.UpdateView, PlasticLocalization.Name.ShowUpdateViewBindingShortcutWindows },
                { ViewType.PartialUpdateView, PlasticLocalization.Name.ShowPartialUpdateViewBindingShortcutWindows },
                { ViewType.AnnotateView, PlasticLocalization.Name.ShowGluonAnnotateViewBindingShortcutWindows },
                { ViewType.ShelvesView, PlasticLocalization.Name.ShowGluonShelvesViewBindingShortcutWindows },
                { ViewType.SearchView, PlasticLocalization.Name.ShowGluonSearchViewBindingShortcutWindows }
            };

        /// <summary>
        /// macOS counterpart of the Plastic Windows map, with the same 11 views and macOS keys.
        /// </summary>
        static readonly Dictionary<ViewType, PlasticLocalization.Name> mPlasticViewTypeShortcutsMacOS = new Dictionary<ViewType, PlasticLocalization.Name>
            {
                { ViewType.CheckoutView, PlasticLocalization.Name.ShowPendingChangesViewShortcutMacOS },
                { ViewType.ChangesetsHistoryView, PlasticLocalization.Name.ShowChangesetsViewBindingShortcutMacOS },
                { ViewType.ChangesetDetailsView, PlasticLocalization.Name.ShowChangesetDetailsViewBindingShortcutMacOS },
                { ViewType.AnnotateView, PlasticLocalization.Name.ShowAnnotateViewBindingShortcutMacOS },
                { ViewType.BranchesView, PlasticLocalization.Name.ShowBranchesViewBindingShortcutMacOS },
                { ViewType.LabelView, PlasticLocalization.Name.ShowLabelsViewBindingShortcutMacOS },
                { ViewType.IncomingChangesView, PlasticLocalization.Name.ShowIncomingChangesViewBindingShortcutMacOS },
                { ViewType.BrowseRepositoryView, PlasticLocalization.Name.ShowBrowseViewBindingShortcutMacOS },
                { ViewType.BranchExplorerView, PlasticLocalization.Name.ShowBranchExplorerViewBindingShortcutMacOS },
                { ViewType.ShelvesView, PlasticLocalization.Name.ShowShelvesViewBindingShortcutMacOS },
                { ViewType.SearchView, PlasticLocalization.Name.ShowSearchViewBindingShortcutMacOS }
            };

        /// <summary>
        /// macOS counterpart of the Gluon Windows map, with the same 6 views and macOS keys.
        /// </summary>
        static readonly Dictionary<ViewType, PlasticLocalization.Name> mGluonViewTypeShortcutsMacOS = new Dictionary<ViewType, PlasticLocalization.Name>
            {
                { ViewType.PendingMergeView, PlasticLocalization.Name.ShowTasksViewBindingShortcutMacOS },
                { ViewType.UpdateView, PlasticLocalization.Name.ShowUpdateViewBindingShortcutMacOS },
                { ViewType.PartialUpdateView, PlasticLocalization.Name.ShowPartialUpdateViewBindingShortcutMacOS },
                { ViewType.AnnotateView, PlasticLocalization.Name.ShowGluonAnnotateViewBindingShortcutMacOS },
                { ViewType.ShelvesView, PlasticLocalization.Name.ShowGluonShelvesViewBindingShortcutMacOS },
                { ViewType.SearchView, PlasticLocalization.Name.ShowGluonSearchViewBindingShortcutMacOS }
            };

        /// <summary>
        /// Linux Plastic map, also used for any platform that is neither Windows nor macOS.
        /// </summary>
        static readonly Dictionary<ViewType, PlasticLocalization.Name> mPlasticViewTypeShortcutsLinux = new Dictionary<ViewType, PlasticLocalization.Name>
            {
                { ViewType.CheckoutView, PlasticLocalization.Name.ShowPendingChangesViewShortcutLinux },
                { ViewType.ChangesetsHistoryView, PlasticLocalization.Name.ShowChangesetsViewBindingShortcutLinux },
                { ViewType.ChangesetDetailsView, PlasticLocalization.Name.ShowChangesetDetailsViewBindingShortcutLinux },
                { ViewType.AnnotateView, PlasticLocalization.Name.ShowAnnotateViewBindingShortcutLinux },
                { ViewType.BranchesView, PlasticLocalization.Name.ShowBranchesViewBindingShortcutLinux },
                { ViewType.LabelView, PlasticLocalization.Name.ShowLabelsViewBindingShortcutLinux },
                { ViewType.IncomingChangesView, PlasticLocalization.Name.ShowIncomingChangesViewBindingShortcutLinux },
                { ViewType.BrowseRepositoryView, PlasticLocalization.Name.ShowBrowseViewBindingShortcutLinux },
                { ViewType.BranchExplorerView, PlasticLocalization.Name.ShowBranchExplorerViewBindingShortcutLinux },
                { ViewType.ShelvesView, PlasticLocalization.Name.ShowShelvesViewBindingShortcutLinux },
                { ViewType.SearchView, PlasticLocalization.Name.ShowSearchViewBindingShortcutLinux }
            };

        /// <summary>
        /// Linux Gluon map, the fallback for Gluon-flavor lookups on non-Windows, non-macOS
        /// platforms.
        /// </summary>
        static readonly Dictionary<ViewType, PlasticLocalization.Name> mGluonViewTypeShortcutsLinux = new Dictionary<ViewType, PlasticLocalization.Name>
            {
                { ViewType.PendingMergeView, PlasticLocalization.Name.ShowTasksViewBindingShortcutLinux },
                { ViewType.UpdateView, PlasticLocalization.Name.ShowUpdateViewBindingShortcutLinux },
                { ViewType.PartialUpdateView, PlasticLocalization.Name.ShowPartialUpdateViewBindingShortcutLinux },
                { ViewType.AnnotateView, PlasticLocalization.Name.ShowGluonAnnotateViewBindingShortcutLinux },
                { ViewType.ShelvesView, PlasticLocalization.Name.ShowGluonShelvesViewBindingShortcutLinux },
                { ViewType.SearchView, PlasticLocalization.Name.ShowGluonSearchViewBindingShortcutLinux }
            };

        /// <summary>
        /// Null until LogException first needs it; no other member reads or writes it.
        /// </summary>
        static ILog mLog;
    }
}
