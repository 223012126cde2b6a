// Stand-in for the MergetoolGui library: who is told when the user navigates the conflicts of a merge, picks a
// contributor, saves or keeps a whole contributor, and who edits and redraws the result.
using System.Collections.Generic;

using Codice.CM.Client.Differences.Graphic;

namespace MergetoolGui.Merge
{
    public interface IConflictsNavigator
    {
        void SetCurrentConflict(ConflictManagerInfo conflict, bool scrollToConflict);
    }

    public interface ICurrentConflictUpdater
    {
        void SetCurrentConflict(int virtualLine);
    }

    public interface IConflictsSelector
    {
        void SelectConflict(ContributorTypes type);
    }

    public interface IConflictSolvedStatusProvider
    {
        bool IsConflictUnsolved(ConflictManagerInfo conflict);
    }

    public interface ISavePanelListener
    {
        void OnSaveAndExitButtonClicked();
    }

    public interface IMergeContextMenuListener
    {
        void OnKeepSrcContributorMenuClicked();
        void OnKeepBaseContributorMenuClicked();
        void OnKeepDstContributorMenuClicked();
    }

    public interface IResultTextBoxModifier
    {
        void InsertTextToResult(int line, string text);
        void RemoveResultTextBoxLines(int line, int numLines);
    }

    public interface IResultDrawingInfoChangeListener
    {
        void UpdateResultDrawingInfo(List<ColorTextRegion> resultRegions, MergeVirtualLinesMapping mapping);
    }
}
