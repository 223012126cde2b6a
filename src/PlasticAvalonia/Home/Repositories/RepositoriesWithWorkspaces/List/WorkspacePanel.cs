/*
 * Builds one row of a workspace list: an icon, the workspace name, its client path split into a
 * parent part and a final folder, and a collapsed strip of open, rename, delete and options
 * buttons. Binding a WorkspaceListBoxItemModel through DataContext attaches events once and fills
 * in the texts and tooltips, while any other value detaches them. Hovering shows the strip, and
 * leaving hides it unless the view menu is open, in which case the menu's closed handler narrows
 * it. Each action makes this row's workspace the only selected one in WorkspaceMenuOperations
 * before running the operation or opening the menu. The icon comes from constructor flags and
 * SetWorkspaceProperties, never from the model.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Codice.CM.Common;

using PlasticGui;
using PlasticAvalonia.Home.Shared;

namespace PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces.List
{
    internal class WorkspacePanel : DockPanel
    {
        /// <summary>
        /// Lets other code reach the action buttons and the view menu of this row.
        /// </summary>
        internal Button RenameButton { get { return mRenameButton; } }
        internal Button DeleteButton { get { return mDeleteButton; } }
        internal Button OpenButton { get { return mOpenButton; } }
        internal Button OptionsButton { get { return mOptionsButton; } }

        internal WorkspacesViewMenu Menu { get { return mWorkspacesViewMenu; } }

        /// <summary>
        /// Builds the controls and the first icon; no events are attached until a model is bound in
        /// OnDataContextChanged.
        /// </summary>
        internal WorkspacePanel(
            WorkspacesViewMenu workspacesViewMenu,
            WorkspaceMenuOperations workspaceMenuOperations,
            bool isCurrentWorkspace,
            bool isDynamicWorkspace)
        {
            mWorkspacesViewMenu = workspacesViewMenu;
            mWorkspaceMenuOperations = workspaceMenuOperations;

            BuildComponents(isCurrentWorkspace, isDynamicWorkspace);
        }

        /// <summary>
        /// Mirrors SetEvents, removing the same delegates and clearing the flag so the next binding
        /// attaches them again.
        /// </summary>
        public void UnsetEvents()
        {
            mAreEventsSet = false;

            mEventExceptionsCatcher.UnsetClickEvent(mOpenButton, Open_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mRenameButton, Rename_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDeleteButton, Delete_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mOptionsButton, Options_Click);

            mEventExceptionsCatcher.RemoveHandler(this, ContextRequestedEvent, WorkspacePanel_ContextRequested);

            mEventExceptionsCatcher.UnsetMenuClosedEvent(mWorkspacesViewMenu.ContextMenu,
                WorkspacesViewMenu_MenuClosed);
        }

        /// <summary>
        /// Only the icon depends on the current and dynamic flags, and data binding does not touch
        /// it, so a reused row updates it through this method.
        /// </summary>
        internal void SetWorkspaceProperties(bool isCurrentWorkspace, bool isDynamicWorkspace)
        {
            mIcon.Source = PlasticImages.GetWorkspaceIcon(
                isCurrentWorkspace, isDynamicWorkspace, ThemeBrushes.Name.NormalTextForeground);
        }

        protected override void OnPointerEntered(PointerEventArgs e)
        {
            base.OnPointerEntered(e);
            // Unlike repository rows, there is no deleted check here, so the strip appears on
            // every hover.
            ShowActionsPanel();
        }

        protected override void OnPointerExited(PointerEventArgs e)
        {
            base.OnPointerExited(e);

            // Keeps the strip visible while the menu anchored to it is open;
            // WorkspacesViewMenu_MenuClosed narrows it afterwards.
            if (mWorkspacesViewMenu.ContextMenu.IsOpen)
                return;

            HideActionsPanel();
        }

        protected override void OnDataContextChanged(EventArgs e)
        {
            base.OnDataContextChanged(e);

            WorkspaceListBoxItemModel workspaceModel =
                DataContext as WorkspaceListBoxItemModel;

            // A null or foreign DataContext unwires the row and leaves the old texts and stored
            // model in place.
            if (workspaceModel == null)
            {
                UnsetEvents();
                return;
            }

            if (!mAreEventsSet)
                SetEvents();

            mWorkspace = workspaceModel;

            mNameTextBlock.Text = workspaceModel.WkGuiEntry.Info.Name;
            // Splits the client path at its last separator, which stays with the folder part. For
            // example, "C:\work\proj" gives index 7, so the path text is "C:\work" and the folder
            // text is "\proj". A path with no separator gives index 0, so the path text is empty
            // and the folder text holds the whole path.
            int slashIndex = GetSlashIndex(workspaceModel.WkGuiEntry.Info.ClientPath);

            mPathTextBlock.Text = workspaceModel.WkGuiEntry.Info.ClientPath.Substring(
                0, slashIndex);
            mPathFolderTextBlock.Text = workspaceModel.WkGuiEntry.Info.ClientPath.Substring(
                slashIndex, workspaceModel.WkGuiEntry.Info.ClientPath.Length - slashIndex);

            // All three labels trim with an ellipsis, so the tooltips carry the full values, with
            // the whole path on both path pieces.
            ToolTip.SetTip(mNameTextBlock, workspaceModel.WkGuiEntry.Info.Name);

            ToolTip.SetTip(mPathTextBlock, workspaceModel.WkGuiEntry.Info.ClientPath);
            ToolTip.SetTip(mPathFolderTextBlock, workspaceModel.WkGuiEntry.Info.ClientPath);
        }

        void Delete_Click(object sender, global::Avalonia.Interactivity.RoutedEventArgs e)
        {
            ToolTip.SetIsOpen(mDeleteButton, false);

            // Replaces the selection with a one-element array for this row's workspace before
            // deleting.
            mWorkspaceMenuOperations.SetSelectedWorkspaces(new WorkspaceInfo[] { mWorkspace.WkGuiEntry.Info });
            mWorkspaceMenuOperations.DeleteWorkspace();
        }

        void Rename_Click(object sender, global::Avalonia.Interactivity.RoutedEventArgs e)
        {
            ToolTip.SetIsOpen(mRenameButton, false);

            mWorkspaceMenuOperations.SetSelectedWorkspaces(new WorkspaceInfo[] { mWorkspace.WkGuiEntry.Info });
            mWorkspaceMenuOperations.RenameWorkspace();
        }

        void Options_Click(object sender, global::Avalonia.Interactivity.RoutedEventArgs e)
        {
            ToolTip.SetIsOpen(mOptionsButton, false);

            mWorkspaceMenuOperations.SetSelectedWorkspaces(new WorkspaceInfo[] { mWorkspace.WkGuiEntry.Info });
            // The menu opens at the top-right corner of the action strip.
            mWorkspacesViewMenu.PopupFromButton(
                mActionsPanel, global::Avalonia.Controls.Primitives.PopupPositioning.PopupAnchor.TopRight);
        }

        void Open_Click(object sender, global::Avalonia.Interactivity.RoutedEventArgs e)
        {
            ToolTip.SetIsOpen(mOpenButton, false);

            mWorkspaceMenuOperations.SetSelectedWorkspaces(new WorkspaceInfo[] { mWorkspace.WkGuiEntry.Info });
            mWorkspaceMenuOperations.OpenWorkspace();
        }

        void WorkspacePanel_ContextRequested(object sender, ContextRequestedEventArgs e)
        {
            mWorkspaceMenuOperations.SetSelectedWorkspaces(new WorkspaceInfo[] { mWorkspace.WkGuiEntry.Info });
            ProcessEvent.ContextRequested(mWorkspacesViewMenu, (Control)sender, e);
        }

        /// <summary>
        /// Only the width is reset here; IsEnabled keeps its value until HideActionsPanel or
        /// ShowActionsPanel runs.
        /// </summary>
        void WorkspacesViewMenu_MenuClosed(object sender, global::Avalonia.Interactivity.RoutedEventArgs e)
        {
            mActionsPanel.Width = 0;
        }

        void HideActionsPanel()
        {
            mActionsPanel.Width = 0;
            mActionsPanel.IsEnabled = false;
        }

        void ShowActionsPanel()
        {
            // A fixed width reveals the border, which was built at width 0, and the inner panel
            // clips any button that does not fit.
            mActionsPanel.Width = ACTION_PANEL_WIDTH;
            mActionsPanel.IsEnabled = true;
        }

        void BuildComponents(bool isCurrentWorkspace, bool isDynamicWorkspace)
        {
            // A transparent background makes the whole row hit-testable for the hover overrides.
            Background = global::Avalonia.Media.Brushes.Transparent;
            Cursor = AppUiFramework.Cursors.Hand;

            mIcon = ControlBuilder.Images.CreateImage(PlasticImages.GetWorkspaceIcon(
                isCurrentWorkspace, isDynamicWorkspace, ThemeBrushes.Name.NormalTextForeground), 18);
            mIcon.Margin = new Thickness(14, 0, 0, 0);

            mNameTextBlock = ControlBuilder.TextBlocks.CreateTextBlock();
            mNameTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;

            // The two path pieces use small description text, both trimmed with an ellipsis.
            mPathTextBlock = ControlBuilder.TextBlocks.CreateDescriptionTextBlock(string.Empty);
            mPathTextBlock.FontSize = 9;
            mPathTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;

            mPathFolderTextBlock = ControlBuilder.TextBlocks.CreateDescriptionTextBlock(string.Empty);
            mPathFolderTextBlock.FontSize = 9;
            mPathFolderTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;

            DockPanel path = new DockPanel();
            path.AddChildren(null, null, mPathTextBlock, mPathFolderTextBlock);

            DockPanel pathContainer = new DockPanel();
            pathContainer.AddChildren(null, path, new Panel(), null, null);

            // The name and the path group are stacked vertically and centred beside the icon.
            StackPanel name = new StackPanel();
            name.Margin = new Thickness(10, 0, 0, 0);
            name.VerticalAlignment = VerticalAlignment.Center;
            name.Children.Add(mNameTextBlock);
            name.Children.Add(pathContainer);

            mActionsPanel = BuildActionsPanel();

            this.AddChildren(null, mIcon, name, mActionsPanel);
        }

        /// <summary>
        /// Four buttons go in a clipped horizontal StackPanel inside a border. The border starts at
        /// width 0 and disabled, so the strip is hidden until ShowActionsPanel runs.
        /// </summary>
        Control BuildActionsPanel()
        {
            StackPanel buttonsPanel = new StackPanel();
            buttonsPanel.ClipToBounds = true;
            buttonsPanel.Spacing = 5;
            buttonsPanel.Orientation = Orientation.Horizontal;
            buttonsPanel.Margin = new Thickness(4);

            mOpenButton = ControlBuilder.Buttons.CreateSmallPrimaryButton(
                PlasticImages.GetImage(
                    PlasticImages.Name.OpenExplorerBrowser,
                    ThemeBrushes.Name.PrimaryButtonForeground),
                PlasticLocalization.GetString(PlasticLocalization.Name.OpenButtonToolTip));

            mRenameButton = ControlBuilder.Buttons.CreateSmallFlatButton(
                PlasticImages.GetImage(PlasticImages.Name.Rename),
                PlasticLocalization.GetString(PlasticLocalization.Name.Rename));

            mDeleteButton = ControlBuilder.Buttons.CreateSmallFlatButton(
                PlasticImages.GetImage(PlasticImages.Name.Remove),
                PlasticLocalization.GetString(PlasticLocalization.Name.Delete));

            mOptionsButton = ControlBuilder.Buttons.CreateSmallFlatButton(
                PlasticImages.GetImage(PlasticImages.Name.Options),
                PlasticLocalization.GetString(PlasticLocalization.Name.Options));

            buttonsPanel.Children.Add(mOpenButton);
            buttonsPanel.Children.Add(mRenameButton);
            buttonsPanel.Children.Add(mDeleteButton);
            buttonsPanel.Children.Add(mOptionsButton);

            Border result = ControlBuilder.Borders.CreateBorder(buttonsPanel, 1);
            result.Width = 0;
            result.IsEnabled = false;
            result.Margin = new Thickness(5, 5, 14, 5);
            return result;
        }

        /// <summary>
        /// Returns the index of the later of the last '/' and the last '\', so mixed separators
        /// work: "a/b\c" gives 3. The result always lies within the string, which both Substring
        /// calls in OnDataContextChanged depend on.
        /// </summary>
        static int GetSlashIndex(string path)
        {
            int lastIndexOf = path.LastIndexOf("/");
            int lastIndexOfStupidPath = path.LastIndexOf("\\");

            int slashIndex = Math.Max(lastIndexOf, lastIndexOfStupidPath);
            // When neither separator is present, both searches return -1, and 0 is returned so
            // that Substring(0, 0) yields an empty parent part.
            if (slashIndex < 0)
                return 0;

            return slashIndex;
        }

        /// <summary>
        /// Attaches each handler through the exception catcher and raises the flag; UnsetEvents
        /// must remove each one with the same delegate.
        /// </summary>
        void SetEvents()
        {
            mAreEventsSet = true;

            mEventExceptionsCatcher.SetClickEvent(mOpenButton, Open_Click);
            mEventExceptionsCatcher.SetClickEvent(mRenameButton, Rename_Click);
            mEventExceptionsCatcher.SetClickEvent(mDeleteButton, Delete_Click);
            mEventExceptionsCatcher.SetClickEvent(mOptionsButton, Options_Click);

            mEventExceptionsCatcher.AddHandler(this, ContextRequestedEvent, WorkspacePanel_ContextRequested);
            mEventExceptionsCatcher.SetMenuClosedEvent(mWorkspacesViewMenu.ContextMenu,
                WorkspacesViewMenu_MenuClosed);
        }

        Control mActionsPanel;
        Button mOpenButton;
        Button mRenameButton;
        Button mDeleteButton;
        Button mOptionsButton;

        TextBlock mNameTextBlock;
        TextBlock mPathTextBlock;
        TextBlock mPathFolderTextBlock;

        bool mAreEventsSet;

        Image mIcon;

        WorkspaceListBoxItemModel mWorkspace;

        readonly WorkspacesViewMenu mWorkspacesViewMenu;
        readonly WorkspaceMenuOperations mWorkspaceMenuOperations;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// Strip width in layout units, sized for the four buttons.
        /// </summary>
        const double ACTION_PANEL_WIDTH = 118;
    }
}
