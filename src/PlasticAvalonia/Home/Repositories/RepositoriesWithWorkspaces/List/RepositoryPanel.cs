/*
 * Builds one row of a repository list: an icon, the repository name and a strip of action buttons
 * (download, open, rename, delete, options) that stays collapsed until hovered. A row is rebound
 * through its DataContext: when a RepositoryListBoxItemModel arrives, events are attached once and
 * the name, colour and tooltip are refreshed, and when any other value arrives, every handler is
 * detached again. Hovering widens the strip unless the repository is deleted, and leaving
 * collapses it unless the view menu is open, in which case the menu's closed event collapses it.
 * Each action first makes this row's repository the single selected one in
 * RepositoryMenuOperations, then runs the matching operation or opens the menu.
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
using PlasticGui.WorkspaceWindow.Home.Repositories;
using PlasticAvalonia.Home.Shared;

namespace PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces.List
{
    internal class RepositoryPanel : DockPanel
    {
        internal TextBlock RepNameTextBlock { get { return mRepNameTextBlock; } }

        /// <summary>
        /// Collapses the strip to zero width and disables it, so its buttons take no room and
        /// ignore input. The strip starts in this state, and the pointer-exit and menu-closed
        /// handlers return it here.
        /// </summary>
        internal void HideActionsPanel()
        {
            mActionsPanel.Width = 0;
            mActionsPanel.IsEnabled = false;
        }

        /// <summary>
        /// Detaches each handler SetEvents attached, using the same delegates, and clears the flag
        /// so that the next model binding attaches them again.
        /// </summary>
        public void UnsetEvents()
        {
            mAreEventsSet = false;

            mEventExceptionsCatcher.UnsetClickEvent(mDownloadButton, Download_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mOpenButton, Open_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mRenameButton, Rename_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mDeleteButton, Delete_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mOptionsButton, Options_Click);

            mEventExceptionsCatcher.RemoveHandler(this, ContextRequestedEvent, RepositoryPanel_ContextRequested);

            // The view menu is handed in through the constructor rather than built here, so its
            // closed handler has to be removed along with the panel's own handlers.
            mEventExceptionsCatcher.UnsetMenuClosedEvent(mRepositoriesViewMenu.ContextMenu, RepositoriesViewMenu_MenuClosed);
        }

        /// <summary>
        /// Builds all controls at once but attaches no events; that waits until a model is bound in
        /// OnDataContextChanged. bIsGluon leaves the open button out and narrows the strip, and
        /// selectedProject is passed on to the name formatting.
        /// </summary>
        public RepositoryPanel(
            RepositoryMenuOperations repositoryMenuOperations,
            RepositoriesViewMenu repositoriesViewMenu,
            bool bIsGluon,
            string selectedProject)
        {
            mRepositoryMenuOperations = repositoryMenuOperations;
            mRepositoriesViewMenu = repositoriesViewMenu;
            mbIsGluon = bIsGluon;
            mSelectedProject = selectedProject;

            BuildComponents();
        }

        protected override void OnDataContextChanged(EventArgs e)
        {
            base.OnDataContextChanged(e);

            RepositoryListBoxItemModel model = DataContext as RepositoryListBoxItemModel;
            // A null or foreign DataContext unwires the row and keeps the previous text, colour
            // and stored model.
            if (model == null)
            {
                UnsetEvents();
                return;
            }

            // The flag stops handlers from being attached twice when the row moves straight from
            // one model to another.
            if (!mAreEventsSet)
                SetEvents();

            // Stored before any handler needs it, because every click, hover and context handler
            // reads the repository from this field.
            mRepository = model;

            // The deleted flag feeds both the formatted name and the colour choice in
            // GetRepForeground.
            bool isDeleted = RepositoryInfo.IsDeleted(model.RepInfo);
            string repName = GetRepNameWithoutProject.ForRepositoryInfo(
                model.RepInfo, isDeleted, mSelectedProject);
            mRepNameTextBlock.Text = repName;
            mRepNameTextBlock.Foreground = ThemeBrushes.GetBrush(
                GetRepForeground(isDeleted));

            // The label trims with an ellipsis, so the tooltip carries the full name.
            ToolTip.SetTip(mRepNameTextBlock, repName);
        }

        protected override void OnPointerEntered(PointerEventArgs e)
        {
            base.OnPointerEntered(e);

            // Deleted repositories never show the action strip.
            if (RepositoryInfo.IsDeleted(mRepository.RepInfo))
                return;

            ShowActionsPanel();
        }

        protected override void OnPointerExited(PointerEventArgs e)
        {
            base.OnPointerExited(e);

            // The options menu is anchored to the strip, so it stays visible while the menu is
            // open; RepositoriesViewMenu_MenuClosed hides it afterwards.
            if (mRepositoriesViewMenu.ContextMenu.IsOpen)
                return;

            HideActionsPanel();
        }

        /// <summary>
        /// The strip is shown by giving it a fixed width: 147 in the default mode, which has room
        /// for the open button, and 118 in Gluon mode, which has none.
        /// </summary>
        void ShowActionsPanel()
        {
            mActionsPanel.Width = mbIsGluon ?
                GLUON_ACTION_PANEL_WIDTH : PLASTIC_ACTION_PANEL_WIDTH;
            mActionsPanel.IsEnabled = true;
        }

        void Delete_Click(object sender, global::Avalonia.Interactivity.RoutedEventArgs e)
        {
            // Closes the button's tooltip before the operation runs.
            ToolTip.SetIsOpen(mDeleteButton, false);

            // Replaces the selection with a one-element array holding this row's repository, so
            // the operation acts on this row and not on whatever the list has selected.
            mRepositoryMenuOperations.SetSelectedRepositories(new RepositoryInfo[] { mRepository.RepInfo });
            mRepositoryMenuOperations.DeleteRepository();
        }

        void Download_Click(object sender, global::Avalonia.Interactivity.RoutedEventArgs e)
        {
            ToolTip.SetIsOpen(mDownloadButton, false);

            mRepositoryMenuOperations.SetSelectedRepositories(new RepositoryInfo[] { mRepository.RepInfo });
            mRepositoryMenuOperations.DownloadRepository();
        }

        void Open_Click(object sender, global::Avalonia.Interactivity.RoutedEventArgs e)
        {
            ToolTip.SetIsOpen(mOpenButton, false);

            mRepositoryMenuOperations.SetSelectedRepositories(new RepositoryInfo[] { mRepository.RepInfo });
            mRepositoryMenuOperations.OpenRepository();
        }

        void Options_Click(object sender, global::Avalonia.Interactivity.RoutedEventArgs e)
        {
            ToolTip.SetIsOpen(mOptionsButton, false);

            mRepositoryMenuOperations.SetSelectedRepositories(new RepositoryInfo[] { mRepository.RepInfo });
            // The menu opens at the top-right corner of the action strip.
            mRepositoriesViewMenu.PopupFromButton(
                mActionsPanel, global::Avalonia.Controls.Primitives.PopupPositioning.PopupAnchor.TopRight);
        }

        void Rename_Click(object sender, global::Avalonia.Interactivity.RoutedEventArgs e)
        {
            ToolTip.SetIsOpen(mRenameButton, false);

            mRepositoryMenuOperations.SetSelectedRepositories(new RepositoryInfo[] { mRepository.RepInfo });
            mRepositoryMenuOperations.RenameRepository();
        }

        /// <summary>
        /// Runs on every close of the view menu, including one opened by right-click, and finishes
        /// the hide that OnPointerExited skipped.
        /// </summary>
        void RepositoriesViewMenu_MenuClosed(object sender, global::Avalonia.Interactivity.RoutedEventArgs e)
        {
            HideActionsPanel();
        }

        /// <summary>
        /// Right-click selects this row's repository and then lets ProcessEvent show the view menu
        /// for the control that raised the event.
        /// </summary>
        void RepositoryPanel_ContextRequested(object sender, ContextRequestedEventArgs e)
        {
            mRepositoryMenuOperations.SetSelectedRepositories(new RepositoryInfo[] { mRepository.RepInfo });
            ProcessEvent.ContextRequested(mRepositoriesViewMenu, (Control)sender, e);
        }

        void BuildComponents()
        {
            // A transparent background, rather than none, makes the whole row hit-testable, which
            // the pointer enter and exit overrides rely on.
            Background = global::Avalonia.Media.Brushes.Transparent;
            Cursor = AppUiFramework.Cursors.Hand;

            Image iconImage = ControlBuilder.Images.CreateImage(
                PlasticImages.GetImage(PlasticImages.Name.RepositoryNotCurrentOk), 18);
            iconImage.Margin = new Thickness(14, 0, 0, 0);

            mRepNameTextBlock = ControlBuilder.TextBlocks.CreateTextBlock();
            mRepNameTextBlock.Margin = new Thickness(10);
            mRepNameTextBlock.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Text);
            mRepNameTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            mRepNameTextBlock.VerticalAlignment = VerticalAlignment.Center;

            mActionsPanel = BuildActionsPanel();

            this.AddChildren(null, iconImage, mRepNameTextBlock, mActionsPanel, null);
        }

        /// <summary>
        /// Five buttons go in a clipped horizontal StackPanel inside a border. The border is
        /// returned at width 0 and disabled, so it starts hidden and shows only as much as
        /// ShowActionsPanel allows.
        /// </summary>
        Control BuildActionsPanel()
        {
            StackPanel buttonsPanel = new StackPanel();
            buttonsPanel.ClipToBounds = true;
            buttonsPanel.Spacing = 5;
            buttonsPanel.Orientation = Orientation.Horizontal;
            buttonsPanel.Margin = new Thickness(4);

            mDownloadButton = ControlBuilder.Buttons.CreateSmallPrimaryButton(
                PlasticImages.GetImage(
                    PlasticImages.Name.IconDownloadRepository,
                    ThemeBrushes.Name.PrimaryButtonForeground),
                PlasticLocalization.GetString(PlasticLocalization.Name.DownloadButton));

            mOpenButton = ControlBuilder.Buttons.CreateSmallFlatButton(
                PlasticImages.GetImage(PlasticImages.Name.OpenExplorerBrowser),
                PlasticLocalization.GetString(PlasticLocalization.Name.Open));

            mRenameButton = ControlBuilder.Buttons.CreateSmallFlatButton(
                PlasticImages.GetImage(PlasticImages.Name.Rename),
                PlasticLocalization.GetString(PlasticLocalization.Name.Rename));

            mDeleteButton = ControlBuilder.Buttons.CreateSmallFlatButton(
                PlasticImages.GetImage(PlasticImages.Name.Remove),
                PlasticLocalization.GetString(PlasticLocalization.Name.Delete));

            mOptionsButton = ControlBuilder.Buttons.CreateSmallFlatButton(
                PlasticImages.GetImage(PlasticImages.Name.Options),
                PlasticLocalization.GetString(PlasticLocalization.Name.Options));

            buttonsPanel.Children.Add(mDownloadButton);

            // In Gluon mode the open button is still created and wired in SetEvents but never
            // added, so it never appears on screen.
            if (!mbIsGluon)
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
        /// Chooses the theme brush name for the repository label from the deleted flag.
        /// </summary>
        static ThemeBrushes.Name GetRepForeground(bool deleted)
        {
            if (deleted)
                return ThemeBrushes.Name.DeletedRepName;

            return ThemeBrushes.Name.NormalRepName;
        }

        /// <summary>
        /// Attaches every handler through the exception catcher and raises the flag; UnsetEvents
        /// must remove each one with the same delegate.
        /// </summary>
        void SetEvents()
        {
            mAreEventsSet = true;

            mEventExceptionsCatcher.SetClickEvent(mDownloadButton, Download_Click);
            mEventExceptionsCatcher.SetClickEvent(mOpenButton, Open_Click);
            mEventExceptionsCatcher.SetClickEvent(mRenameButton, Rename_Click);
            mEventExceptionsCatcher.SetClickEvent(mDeleteButton, Delete_Click);
            mEventExceptionsCatcher.SetClickEvent(mOptionsButton, Options_Click);

            mEventExceptionsCatcher.AddHandler(this, ContextRequestedEvent, RepositoryPanel_ContextRequested);
            mEventExceptionsCatcher.SetMenuClosedEvent(mRepositoriesViewMenu.ContextMenu, RepositoriesViewMenu_MenuClosed);
        }

        Button mOpenButton;
        bool mAreEventsSet;

        Control mActionsPanel;
        Button mDownloadButton;
        Button mRenameButton;
        Button mDeleteButton;
        Button mOptionsButton;

        TextBlock mRepNameTextBlock;

        RepositoryListBoxItemModel mRepository;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly RepositoryMenuOperations mRepositoryMenuOperations;
        readonly RepositoriesViewMenu mRepositoriesViewMenu;
        readonly bool mbIsGluon;
        readonly string mSelectedProject;

        /// <summary>
        /// Strip widths in layout units, sized for five buttons in the default mode and four in
        /// Gluon mode.
        /// </summary>
        const int PLASTIC_ACTION_PANEL_WIDTH = 147;
        const int GLUON_ACTION_PANEL_WIDTH = 118;
    }
}
