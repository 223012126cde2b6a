namespace PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.DiffPanel
{
    internal interface IDiffViewerContainer
    {
        void SetDiffViewerVisible(bool isVisible, bool isCloseButtonClick = false);
    }
}
