// Stand-in for the semantic merge tool localization resources: English text made from the name's words.
using PlasticGui;

namespace Codice.CM.SemanticMerge.Gui
{
    public static class SemanticLocalization
    {
        public static string GetString(Name name)
        {
            return TextFromName.Build(name.ToString());
        }

        public static string GetString(Name name, params object[] args)
        {
            return TextFromName.Build(name.ToString(), args);
        }

        public enum Name
        {
            AndString,
            AutoMerge,
            CancelButton,
            Configuration,
            ConfigurationHasChangedMessage,
            ConflictResultSolveConflict,
            ConflictResultUseBase,
            ConflictResultUseBaseForAll,
            ConflictResultUseTheirs,
            ConflictResultUseTheirsForAll,
            ConflictResultUseYours,
            ConflictResultUseYoursForAll,
            DestinationTreeTitle,
            DestinationTreeTooltip,
            DiffConflict,
            DiffDifferenceFindMatchesTreeButton,
            DontSaveButton,
            EditButtonText,
            ExplainButtonText,
            FileChanges,
            FindMatchesDifferenceAllTreeButton,
            HelpStatusMessage,
            KeepDestinationButtonText,
            KeepSourceButtonText,
            MatchDifferenceFindMatchesTreeButton,
            MergeAllConflictButton,
            MergeButtonText,
            MergeCurrentAndTotalConflictsNumber,
            MergeOtherFileChanges,
            NextConflictToolTip,
            NoConflicts,
            NoConflictsInstructions,
            ParsingErrorsBar,
            ParsingErrorsTitle,
            ParsingErrorsTitleMultiple,
            ParsingErrorsTitleUnrebuiltFiles,
            PreviousConflictToolTip,
            Relationshiptitle,
            Relationshiptooltip,
            ResolveConflictsUnresolved,
            ResolveUnstructured,
            ResolvedConflict,
            ResolvedConflictAuto,
            ResolvedConflictForAll,
            ResolvedConflictWithSkip,
            RestartMerge,
            RestartMergeQuestionTitle,
            SaveAndExitButton,
            SemanticMergeQualifyMatchesTitle,
            ShowErrorsButton,
            SourceTreeTitle,
            SourceTreeTooltip,
            SummaryHeaderBase,
            SummaryHeaderDestination,
            SummryHeaderSource,
            SynchronizeMenu,
            TextDiffButton,
            TextToolButton,
            TwoWayMergeButtonText,
            UnchangedCode_Group,
            UnchangedCode_Hide,
            UnchangedCode_Show,
            UnmatchDifferenceAllTreeButton,
            VisualDiffButton,
            VisualMerge
        }
    }
}
