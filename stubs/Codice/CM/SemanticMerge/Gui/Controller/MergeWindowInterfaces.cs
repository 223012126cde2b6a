// Stand-in for the Codice semantic merge controller: the hooks the merge window gives the controller's views, to
// explain what is under the mouse, to save a new configuration, to merge every conflict, to change fonts and to
// fall back to the text tool.
using Codice.CM.SemanticMerge.Gui.Model;

using PlasticGui;

namespace Codice.CM.SemanticMerge.Gui.Controller
{
    public enum GUIOption
    {
        Nothing,
        ExplanationToShow,
        SaveResult,
        NextConflictToResolveMessage,
        ConflictsNotSet,
        OutlineSrcDifferences,
        OutlineDstDifferences,
        ResolveAllConflicts,
        ResultText,
        SemanticConflict,
        SrcConflict,
        BaseConflict,
        DstConflict
    }

    public interface IExplanationUpdater
    {
        void UpdateExplanation(GUIOption option);
        void RestoreExplanation();
    }

    public static class OptionDescriptionBuilder
    {
        public static string GetDescription(GUIOption option, params object[] args)
        {
            return TextFromName.Build(option.ToString(), args);
        }
    }

    public interface IProcessAllMerges
    {
        void ProcessAllMerges();
    }

    public interface IFontFamilyChangeListener
    {
        void OnFontFamilyChanged(string newFontFamily);
    }
}

namespace Codice.CM.SemanticMerge.Gui
{
    public interface IConfigurationSaver
    {
        void SaveConfiguration(SemanticToolInfo newConfiguration);
    }

    public interface ITextToolLauncher
    {
        void LaunchTextTool();
    }

    public enum ErrorsType
    {
        CommandLine,
        DiffErrors,
        MergeErrors
    }
}
