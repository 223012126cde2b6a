// Stand-in for the MergetoolGui localization resources: English text made from the name's words.
using PlasticGui;

namespace MergetoolGui
{
    public static class MergetoolLocalization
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
            AcceptSourceCaption,
            AnnotateAddDiffSelectionMenuLabel,
            AnnotateDiffWithPreviousSelectionMenuLabel,
            BaseHeader,
            BaseHeaderDescription,
            BaseHeaderLabel,
            BaseHeaderTooltip,
            BinaryComparison,
            BinaryMergeWindowTitle,
            Button_Label_DiffFirstConflict,
            Button_Label_DiffLastConflict,
            Button_Label_DiffNextConflict,
            Button_Label_DiffPreviousConflict,
            Button_Label_DiffUnsolvedNextConflict,
            Button_Label_DiffUnsolvedPreviousConflict,
            ChangeMergedAutomatically,
            ClickContributorCheckbox,
            CodeEditorMenuColumn,
            CompareChangedCodeMenuItem,
            CompareMovedCodeMenuItem,
            ComparisonAndEncodingAutoDetect,
            ComparisonAndEncodingDefaultEncoding,
            ComparisonAndEncodingResultEncoding,
            ComparisonAndEncodingWordsMethod,
            ComparisonMethodMenu,
            ComparisonSubmenu,
            DiffMergeDstWithBase,
            DiffMergeSrcWithBase,
            DiffMergeSrcWithDst,
            DiffWindowTitle,
            DstHeader,
            DstHeaderDescription,
            DstHeaderLabel,
            DstHeaderTooltip,
            EncodingAscii,
            EncodingBasePanel,
            EncodingDstPanel,
            EncodingNone,
            EncodingOnDiffPanel,
            EncodingOther,
            EncodingResultPanel,
            EncodingSelected,
            EncodingSrcPanel,
            EncodingUTF8,
            EncodingUnicode,
            EncodingUnicode_Big_Endian,
            GoToMovedCodeMenuItem,
            HighlightBranchChangesMenuOption,
            HighlightConflictChangesMenuOption,
            HighlightMergedChangesMenuOption,
            KeepBaseButton,
            KeepBaseTooltip,
            KeepDestinationButton,
            KeepDestinationTooltip,
            KeepSourceButton,
            KeepSourceTooltip,
            LF_CR,
            LF_CR_Whitespaces,
            Label_NumConflicts,
            Label_NumUnsolvedConflicts,
            LeftEncodingMenu,
            LinesComparison,
            MarkAsResolvedButton,
            MarkAsUnresolvedButton,
            MergeCancelButton,
            MergeExitButton,
            MergeExitConfirmationMessage,
            MergeExitWithoutSaveMessage,
            MergeSaveAndExitButton,
            MergedAnnotateColorsMenuOption,
            MergedAnnotateColorsRestoreDefaults,
            Options,
            OptionsButton,
            OptionsSubmenu,
            PickTheResultContributorLabel,
            RecognizeAll,
            ResolvedConflictLabel,
            ResultContributorButton,
            RightEncodingMenu,
            SaveAndExit,
            SaveMergetoolResultFileCaption,
            SelectBaseContributorTooltip,
            SelectDstContributorTooltip,
            SelectSrcContributorTooltip,
            SourceCodeEditor_Options,
            SourceHeaderDescription,
            SourceHeaderLabel,
            SplitConflictBlocks,
            SrcHeader,
            SrcHeaderTooltip,
            StopSplittingConflictBlocks,
            SyntaxHighlightMenu,
            TabSizeNBullets,
            TextEditorOptionsMenu,
            UnresolvedConflictLabel,
            Whitespaces
        }
    }
}
