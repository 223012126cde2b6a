namespace PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.DiffPanel
{
    internal interface IDiffViewerContainer
    {
        void SetDiffViewerVisible(bool isVisible, bool isCloseButtonClick = false);
        bool IsDiffViewerVisible();
        void CalculateDiff(PlasticGui.WorkspaceWindow.Diff.ClientDiffInfo diffInfo);
    }
}
