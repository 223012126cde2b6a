/*
 * Turns the diff icons shown beside code into button descriptions. Each description holds the icon
 * type, its line, whether the move spans files, any conflict info, and a menu of actions with a
 * default one. The two list entry points differ only in whether a virtual mapping index is given,
 * and both pass no conflict resolver or move explanation calculator. For each icon, the basic menu
 * comes from the icon type. Moved icons get a compare action and, when a target can be reached, a
 * go-to action that becomes the default. Changed icons get only a compare action. Conflict actions
 * derived from the icon's conflict info are then appended after a separator.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

using Avalonia.Controls;

using Codice.CM.Client.Differences.Graphic;
using Codice.CM.SemanticMerge;
using Codice.CM.SemanticMerge.Gui;
using Codice.CM.SemanticMerge.Gui.Controller;
using Codice.CM.SemanticMerge.Gui.Model;
using Codice.Utils;

using XDiffGui;
using XDiffGui.Semantic;

using SemanticMergeAvalonia.Merge.Commands;
using SemanticMergeAvalonia.Scroll;

namespace SemanticMergeAvalonia.Merge.DiffIcons
{
    /// <summary>
    /// Describes one icon button. Actions stays null when the icon type yields no basic actions and
    /// the icon carries no conflict actions.
    /// </summary>
    public class DiffIconButtonData
    {
        public DiffIconType IconType { get; set; }
        public DiffIconActions Actions { get; set; }
        public DiffIconConflictInfo Conflict { get; set; }
        /// <summary>
        /// Copied straight from the icon's position, with no translation through the collapsed
        /// lines or the mapping index.
        /// </summary>
        public int Line { get; set; }
        public bool IsMultiFile { get; set; }
    }

    public class DiffIconActions
    {
        public List<DiffIconAction> Actions { get; set; }
        /// <summary>
        /// Set only by the moved and changed builders. When the menu consists solely of conflict
        /// actions, it stays null.
        /// </summary>
        public DiffIconAction DefaultAction { get; set; }
    }

    public class DiffIconAction
    {
        public string HeaderText { get; set; }
        public ICommand Command { get; set; }
        public bool IsSeparator { get; set; }
        /// <summary>
        /// True only for resolve actions whose resolution is Automatic or Merge.
        /// </summary>
        public bool ActionBlocksUI { get; set; }

        /// <summary>
        /// Returns a new entry on each call with no header or command, so only IsSeparator marks
        /// it.
        /// </summary>
        public static DiffIconAction GetSeparator()
        {
            return new DiffIconAction { IsSeparator = true };
        }
    }

    internal static class DiffIconButtonDataCalculator
    {
        internal static List<DiffIconButtonData> GetDiffIconButtonsForContentControl(
            Window parentWindow,
            List<DiffIcon> icons,
            ICollapsedLinesProvider lines,
            IFileNavigator fileNavigator,
            IScrollNavigator scrollNavigator,
            IHeaderPrinter headerPrinter,
            SemanticToolInfo toolInfo,
            IDifferencesExecutor diffExecutor)
        {
            // With no virtual mapping index, a moved icon that lacks target declarations cannot
            // get a go-to action from this path.
            return GetDiffIconButtons(
                parentWindow,
                icons, null, lines,
                fileNavigator, scrollNavigator,
                null, null, headerPrinter,
                toolInfo, diffExecutor);
        }

        internal static List<DiffIconButtonData> GetDiffIconButtonsForDiffControl(
            Window parentWindow,
            List<DiffIcon> icons,
            VirtualMappingIndex index,
            ICollapsedLinesProvider lines,
            IFileNavigator fileNavigator,
            IScrollNavigator scrollNavigator,
            IHeaderPrinter headerPrinter,
            SemanticToolInfo toolInfo,
            IDifferencesExecutor diffExecutor)
        {
            // Same path as the content control, but the index lets a moved icon scroll to its
            // mapped target line.
            return GetDiffIconButtons(
                parentWindow,
                icons, index, lines,
                fileNavigator, scrollNavigator,
                null, null, headerPrinter, toolInfo,
                diffExecutor);
        }

        internal static DiffIconButtonData GetDiffIconButtonData(
            Window parentWindow,
            DiffIcon icon,
            VirtualMappingIndex index,
            ICollapsedLinesProvider lines,
            IFileNavigator fileNavigator,
            IScrollNavigator scrollNavigator,
            IConflictResolver conflictResolver,
            IMoveExplanationCalculator moveExplanationCalculator,
            IHeaderPrinter headerPrinter,
            SemanticToolInfo toolInfo,
            IDifferencesExecutor diffExecutor)
        {
            // The compare command is built for every icon and passed down. Only the moved and
            // changed builders attach it to a menu item.
            DiffCodeCommand diffCommand = new DiffCodeCommand(
                icon.BaseDeclaration,
                icon.Declaration,
                toolInfo,
                headerPrinter,
                diffExecutor);

            DiffIconButtonData data = CreateDiffIconButtonData(
                icon,
                diffCommand,
                index,
                lines,
                fileNavigator,
                scrollNavigator);
            
            // Set even when no conflict actions result, so the button still carries whatever
            // conflict info the icon had.
            data.Conflict = icon.ConflictInfo;

            List<DiffIconAction> conflictActions = GetConflictActions(
                parentWindow,
                icon.ConflictInfo,
                conflictResolver,
                moveExplanationCalculator,
                headerPrinter,
                toolInfo,
                diffExecutor);

            // No conflict actions, so the basic menu is returned as it is, which may be null.
            if (conflictActions == null || conflictActions.Count == 0)
                return data;

            // No basic menu, so the conflict list becomes the whole menu, with no leading
            // separator and no default action.
            if (data.Actions == null)
            {
                data.Actions = new DiffIconActions();
                data.Actions.Actions = conflictActions;
                return data;
            } 
            
            // Both present: basic actions first, then one separator, then the conflict actions.
            // For example, compare and go-to plus two conflict entries give five items. The basic
            // default action is kept.
            List<DiffIconAction> finalActions = new List<DiffIconAction>();
            finalActions.AddRange(data.Actions.Actions);
            finalActions.Add(DiffIconAction.GetSeparator());
            finalActions.AddRange(conflictActions);

            data.Actions.Actions = finalActions;

            return data;
        }

        static List<DiffIconButtonData> GetDiffIconButtons(
            Window parentWindow,
            List<DiffIcon> icons,
            VirtualMappingIndex index,
            ICollapsedLinesProvider lines,
            IFileNavigator fileNavigator,
            IScrollNavigator scrollNavigator,
            IConflictResolver conflictResolver,
            IMoveExplanationCalculator moveExplanationCalculator,
            IHeaderPrinter headerPrinter,
            SemanticToolInfo toolInfo,
            IDifferencesExecutor diffExecutor)
        {
            List<DiffIconButtonData> result = new List<DiffIconButtonData>();

            // One button per icon, in input order. An empty icon list yields an empty result.
            foreach (DiffIcon icon in icons)
            {
                result.Add(GetDiffIconButtonData(
                    parentWindow,
                    icon,
                    index,
                    lines,
                    fileNavigator,
                    scrollNavigator,
                    conflictResolver,
                    moveExplanationCalculator,
                    headerPrinter,
                    toolInfo,
                    diffExecutor));
            }

            return result;
        }

        static List<DiffIconAction> GetConflictActions(
            Window parentWindow,
            DiffIconConflictInfo conflictInfo,
            IConflictResolver conflictResolver,
            IMoveExplanationCalculator moveExplanationCalculator,
            IHeaderPrinter headerPrinter,
            SemanticToolInfo toolInfo,
            IDifferencesExecutor diffExecutor)
        {
            // Null here means no conflict menu, and the caller treats null and an empty list
            // alike.
            if (conflictInfo == null || conflictInfo.Actions == null)
                return null;

            List<DiffIconAction> result = new List<DiffIconAction>();

            foreach (DiffIconConflictActionInfo conflictAction in conflictInfo.Actions)
            {
                // Entries are mapped by their runtime type, and their order is kept in the result.
                if (conflictAction is DiffIconConflictAction)
                {
                    result.Add(GetConflictDiffIconAction(
                        (DiffIconConflictAction)conflictAction,
                        moveExplanationCalculator,
                        headerPrinter,
                        toolInfo,
                        diffExecutor));
                    continue;
                }

                if (conflictAction is DiffIconResolveConflictAction)
                {
                    result.Add(GetResolveConflictDiffIconAction(
                        parentWindow,
                        (DiffIconResolveConflictAction)conflictAction,
                        conflictResolver));
                    continue;
                }

                // Any entry that is neither a conflict action nor a resolve action becomes a
                // separator at the same position.
                result.Add(DiffIconAction.GetSeparator());
            }

            return result;
        }

        static DiffIconAction GetConflictDiffIconAction(
            DiffIconConflictAction icon,
            IMoveExplanationCalculator moveExplanationCalculator,
            IHeaderPrinter headerPrinter,
            SemanticToolInfo toolInfo,
            IDifferencesExecutor diffExecutor)
        {
            PerformConflictActionCommand actionCommand = new PerformConflictActionCommand(
                icon.Conflict,
                icon.ConflictAction,
                moveExplanationCalculator,
                headerPrinter,
                toolInfo,
                diffExecutor);

            DiffIconAction action = new DiffIconAction
            {
                HeaderText = icon.HeaderText,
                Command = actionCommand
            };

            return action;
        }

        static DiffIconAction GetResolveConflictDiffIconAction(
            Window parentWindow,
            DiffIconResolveConflictAction icon,
            IConflictResolver conflictResolver)
        {
            ResolveConflictCommand actionCommand = new ResolveConflictCommand(
                parentWindow,
                icon.Conflict,
                icon.ResolveConflictAction,
                conflictResolver);

            DiffIconAction action = new DiffIconAction
            {
                HeaderText = icon.HeaderText,
                Command = actionCommand,
                ActionBlocksUI = 
                    icon.ResolveConflictAction == ResolveConflictAction.Automatic ||
                    icon.ResolveConflictAction == ResolveConflictAction.Merge
            };

            return action;
        }

        //Private methods: basic icon actions
        static DiffIconButtonData CreateDiffIconButtonData(
            DiffIcon icon,
            ICommand diffCommand,
            VirtualMappingIndex index,
            ICollapsedLinesProvider lines,
            IFileNavigator fileNavigator,
            IScrollNavigator scrollNavigator)
        {
            DiffIconButtonData data = new DiffIconButtonData();
            data.IconType = icon.IconType;
            data.Actions = GetDiffIconActions(
                icon, diffCommand, index,
                lines, fileNavigator, scrollNavigator);
            // The line is taken as reported by the icon. Any mapping to view lines happens only
            // for the go-to target.
            data.Line = icon.IconPosition.Line;
            data.IsMultiFile = icon.IsMultiFile;
            return data;
        }

        static DiffIconActions GetDiffIconActions(
            DiffIcon icon,
            ICommand diffCommand,
            VirtualMappingIndex index,
            ICollapsedLinesProvider lines,
            IFileNavigator fileNavigator,
            IScrollNavigator scrollNavigator)
        {
            // Moved is checked first, so an icon that is both moved and changed gets the moved
            // menu. That menu still includes the compare action.
            if (DiffIconTypesOperator.ContainsAny(icon.IconType, DiffIconType.Moved))
                return GetMovedActions(
                    diffCommand, icon, index,
                    lines, fileNavigator, scrollNavigator);

            if (DiffIconTypesOperator.ContainsAny(icon.IconType, DiffIconType.Changed))
                return GetChangedActions(diffCommand);

            // Types with neither flag, such as added or deleted, get no basic actions.
            return null;
        }

        static DiffIconActions GetMovedActions(
            ICommand diffCommand,
            DiffIcon movedDiffIcon,
            VirtualMappingIndex index,
            ICollapsedLinesProvider lines,
            IFileNavigator fileNavigator,
            IScrollNavigator scrollNavigator)
        {
            // With neither navigator available, a moved icon gets no actions at all, not even
            // compare.
            if (fileNavigator == null && scrollNavigator == null)
                return null;

            DiffIconActions actions = new DiffIconActions();
            actions.Actions = new List<DiffIconAction>();

            DiffIconAction action = BuildDiffMovedCodeAction(diffCommand);
            actions.Actions.Add(action);
            actions.DefaultAction = action;

            GoToMovedCodeCommand goToCommand = GetGoToMovedCodeCommand(
                movedDiffIcon,
                index,
                lines,
                fileNavigator,
                scrollNavigator);

            // No reachable target: a moved-and-changed icon keeps the compare-only menu with
            // compare as default, while a plain move gets no actions.
            if (goToCommand == null)
            {
                return DiffIconTypesOperator.ContainsAny(
                    movedDiffIcon.IconType, DiffIconType.Changed) ?
                    actions : null;
            }

            DiffIconAction goToAction = BuildGoToMovedCodeAction(goToCommand);
            actions.Actions.Add(goToAction);
            // The go-to action replaces compare as the default, so the icon's primary action jumps
            // to the target. Compare remains in the menu.
            actions.DefaultAction = goToAction;
            return actions;
        }

        static GoToMovedCodeCommand GetGoToMovedCodeCommand(
            DiffIcon movedDiffIcon,
            VirtualMappingIndex index,
            ICollapsedLinesProvider lines,
            IFileNavigator fileNavigator,
            IScrollNavigator scrollNavigator)
        {
            // Target declarations take precedence and are navigated through the file navigator.
            // The line-based path below is used only when both are null.
            if (movedDiffIcon.TargetBaseDeclaration != null ||
                movedDiffIcon.TargetDeclaration != null)
            {
                return new GoToMovedCodeCommand(
                    fileNavigator,
                    movedDiffIcon.TargetBaseDeclaration,
                    movedDiffIcon.TargetDeclaration);
            }

            // Without a mapping index there is no way to turn the target line into a view
            // position, so no go-to is offered.
            if (index == null)
                return null;

            // TargetStartLine is first mapped to its line number in the collapsed view, then to a
            // line index through the virtual mapping index, and the scroll navigator goes to that
            // index.
            int goToLine = index.GetLineIndex(
                lines.GetCollapsedLineNumber(
                    movedDiffIcon.TargetStartLine));

            return new GoToMovedCodeCommand(
                scrollNavigator,
                goToLine);
        }

        /// <summary>
        /// A single compare action that is also the default.
        /// </summary>
        static DiffIconActions GetChangedActions(ICommand diffCodeCommand)
        {
            DiffIconActions actions = new DiffIconActions();
            actions.Actions = new List<DiffIconAction>();

            DiffIconAction action = BuildDiffChangedCodeAction(diffCodeCommand);
            actions.Actions.Add(action);
            actions.DefaultAction = action;

            return actions;
        }

        static DiffIconAction BuildDiffMovedCodeAction(ICommand command)
        {
            return new DiffIconAction
            {
                HeaderText = MergetoolGui.MergetoolLocalization.GetString(
                    MergetoolGui.MergetoolLocalization.Name.CompareMovedCodeMenuItem),
                Command = command
            };
        }

        static DiffIconAction BuildGoToMovedCodeAction(ICommand command)
        {
            return new DiffIconAction
            {
                HeaderText = MergetoolGui.MergetoolLocalization.GetString(
                    MergetoolGui.MergetoolLocalization.Name.GoToMovedCodeMenuItem),
                Command = command
            };
        }

        static DiffIconAction BuildDiffChangedCodeAction(ICommand command)
        {
            return new DiffIconAction
            {
                HeaderText = MergetoolGui.MergetoolLocalization.GetString(
                    MergetoolGui.MergetoolLocalization.Name.CompareChangedCodeMenuItem),
                Command = command
            };
        }
    }
}
