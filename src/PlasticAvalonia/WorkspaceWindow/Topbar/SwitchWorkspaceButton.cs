/*
 * Topbar drop-down button that shows the current workspace name and a shortened path, and opens a
 * menu of recent workspaces built by SwitchWorkspaceButtonMenu. The button is disabled while a
 * workspace loads (SetLoadingForWorkspace) and enabled again once SetData supplies the final name
 * and path. The menu is rebuilt on every click. The button also adds an arrow shape into its
 * template and redraws it when the app theme changes, so it registers as a theme listener and must
 * be disposed to unregister.
 */
using Avalonia.Controls;
using Avalonia.Media;

using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Theme;

using Codice.CM.Common;

using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Topbar
{
    internal class SwitchWorkspaceButton : DropDownButton, AppTheme.IChangeListener
    {
        internal SwitchWorkspaceButton(IOpenWorkspace openWorkspace)
        {
            BuildComponents(openWorkspace);

            AppTheme.AddChangeListener(this);
        }

        internal void SetWorkspace(WorkspaceInfo wkInfo)
        {
            // Passes the workspace to the menu, which marks it as current and records it among the
            // recent workspaces.
            mContextMenu.SetWorkspace(wkInfo);
        }

        internal void SetLoadingForWorkspace(WorkspaceInfo wkInfo)
        {
            mWorkspaceNameTextBlock.Text = wkInfo.Name;
            // Temporary workspaces pass a null path, so the path line shows the EditWorkspacePath
            // text instead of a client path.
            mWorkspacePathTextBlock.Text = GetShortenWorkspacePath(
                wkInfo.IsTemporary ? null : wkInfo.ClientPath);

            // Stays disabled until SetData is called.
            IsEnabled = false;
        }

        internal void SetData(
            string workspaceName,
            string workspacePath)
        {
            IsEnabled = true;

            mWorkspaceNameTextBlock.Text = workspaceName;
            mWorkspacePathTextBlock.Text = GetShortenWorkspacePath(workspacePath);

            // The tooltip keeps the full, unshortened path.
            ToolTip.SetTip(mWorkspacePathTextBlock, workspacePath);
        }

        internal void ReloadRecentWorkspaces()
        {
            mContextMenu.ReloadRecentWorkspaces();
        }

        internal void Dispose()
        {
            AppTheme.RemoveChangeListener(this);

            mContextMenu.Dispose();
        }

        void AppTheme.IChangeListener.OnAppThemeChanged(AppTheme.Name theme)
        {
            // The null check covers theme changes that happen before OnApplyTemplate has created
            // the arrow control.
            mRightArrowShapeContentControl?.InvalidateVisual();
        }

        protected override void OnClick()
        {
            // Gets a freshly built menu on each click; it is null until the recent workspaces list
            // has loaded, and in that case no menu is attached.
            ContextMenu = mContextMenu.GetMenu();

            if (ContextMenu != null)
                ContextMenu.PlacementTarget = this;

            base.OnClick();
        }

        protected override void OnApplyTemplate(
            Avalonia.Controls.Primitives.TemplateAppliedEventArgs e)
        {
            base.OnApplyTemplate(e);

            // The template must contain a Panel named PART_RightArrowShape; the arrow control is
            // added into it.
            Panel rightArrowPanel = e.NameScope.Get<Panel>(
                "PART_RightArrowShape");

            mRightArrowShapeContentControl = new RightArrowShapeContentControl();

            rightArrowPanel.Children.Add(mRightArrowShapeContentControl);
        }

        static string GetShortenWorkspacePath(string workspacePath)
        {
            // Null or empty paths show the EditWorkspacePath text.
            if (string.IsNullOrEmpty(workspacePath))
                return PlasticLocalization.GetString(PlasticLocalization.Name.EditWorkspacePath);

            return GetShorten.WorkspacePath(workspacePath);
        }

        void BuildComponents(IOpenWorkspace openWorkspace)
        {
            Classes.Add("switchWorkspace");
            Classes.Add("dropDown");

            PseudoClassToSetWhenMenuIsOpened = ":checked";

            StackPanel workspaceNameAndPathPanel = new StackPanel();
            workspaceNameAndPathPanel.Margin = new Avalonia.Thickness(5, 0, 0, 0);
            workspaceNameAndPathPanel.Orientation = Avalonia.Layout.Orientation.Vertical;
            workspaceNameAndPathPanel.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;

            mWorkspaceNameTextBlock = TextBlocks.CreateTextBlock();
            mWorkspaceNameTextBlock.FontWeight = FontWeight.SemiBold;
            mWorkspaceNameTextBlock.Foreground = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.PanelTextNormal);

            mWorkspacePathTextBlock = TextBlocks.CreateTextBlock();
            mWorkspacePathTextBlock.Margin = new Avalonia.Thickness(0, 3, 0, 0);
            TextBlocks.AddDescriptionClass(mWorkspacePathTextBlock);
            mWorkspacePathTextBlock.Foreground = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.PanelTextDim);

            workspaceNameAndPathPanel.Children.Add(mWorkspaceNameTextBlock);
            workspaceNameAndPathPanel.Children.Add(mWorkspacePathTextBlock);

            Content = workspaceNameAndPathPanel;

            mContextMenu = new SwitchWorkspaceButtonMenu(openWorkspace);

            // Both lines show the loading text until SetLoadingForWorkspace or SetData replaces
            // them.
            mWorkspaceNameTextBlock.Text = PlasticLocalization.GetString(PlasticLocalization.Name.LoadingWorkspace);
            mWorkspacePathTextBlock.Text = PlasticLocalization.GetString(PlasticLocalization.Name.LoadingWorkspace);
        }

        TextBlock mWorkspaceNameTextBlock;
        TextBlock mWorkspacePathTextBlock;

        RightArrowShapeContentControl mRightArrowShapeContentControl;
        SwitchWorkspaceButtonMenu mContextMenu;
    }
}
