/*
 * Shows the details of one workspace: a top bar with a status icon, the name and action buttons,
 * above a centered grid that lists size, repository, path and location, with a second open button.
 * The constructor builds every control once, and LoadViewForWorkspace later refills those same
 * controls whenever the shown workspace changes. Each action first makes the shown workspace the
 * only selection on the shared WorkspaceMenuOperations and then hands off to it or to
 * WorkspacesViewMenu. All click handlers are attached through one EventExceptionsCatcher, and
 * Dispose detaches them.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.Client.Common;
using Codice.CM.Common;
using Codice.Utils;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using PlasticAvalonia.Ui;

using PlasticGui;
using PlasticGui.Configuration;
using PlasticGui.WorkspaceWindow.Home;
using PlasticGui.WorkspaceWindow.Home.Workspaces;

namespace PlasticAvalonia.Home.Repositories.Details
{
    internal class WorkspaceDetailsPanel : Panel
    {
        /// <summary>
        /// Filled with the repository display string by SetWorkspace. It stays empty when the shown
        /// entry has no RepSpec.
        /// </summary>
        internal TextBlock RepositoryTextBlock { get { return mRepositoryTextBlock; } }

        internal WorkspaceDetailsPanel(
            WorkspaceMenuOperations workspaceMenuOperations,
            WorkspacesViewMenu workspacesViewMenu,
            NotifyStatusBar notifyStatusBar)
        {
            mWorkspaceMenuOperations = workspaceMenuOperations;
            mWorkspacesViewMenu = workspacesViewMenu;

            // Creates every control and mProgressControls. SetWorkspace writes to these, so no
            // workspace can be loaded before this has run.
            BuildComponents(notifyStatusBar);
        }

        /// <summary>
        /// Detaches the five click handlers that CreateTopArea, CreateActionButton and
        /// CreateDetailsArea registered through the same catcher.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mOpenWorkspaceTopButton, OpenWorkspaceTopButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mRenameButton, RenameButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mDeleteButton, DeleteButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mOtherOptionsButton, OtherOptionsButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mOpenWorkspaceCenterButton, OpenWorkspaceCenterButton_Click);
        }

        /// <summary>
        /// Loading an entry equal to the one already shown does nothing. This keeps repeated
        /// selection of the same workspace from restarting the size calculation.
        /// </summary>
        internal void LoadViewForWorkspace(WorkspaceGuiEntry wkGuiEntry)
        {
            if (IsSameWkGuiEntry(mWkGuiEntry, wkGuiEntry))
                return;

            SetWorkspace(wkGuiEntry);
        }

        void SetWorkspace(WorkspaceGuiEntry wkGuiEntry)
        {
            // Signals the token handed to the previous size calculation. The first call has no
            // token yet, hence the null-conditional. Each calculation then gets its own fresh
            // token.
            mDirectorySizeCancelToken?.Cancel();
            mDirectorySizeCancelToken = new CancelToken();

            mWkGuiEntry = wkGuiEntry;

            mHeaderTextBlock.Text = wkGuiEntry.Info.Name;
            // When the entry has no RepSpec, the repository row is shown as empty rather than left
            // with the previous workspace's value.
            mRepositoryTextBlock.Text = wkGuiEntry.RepSpec != null ? wkGuiEntry.RepSpec.ToDisplayString() : string.Empty;
            mPathTextBlock.Text = wkGuiEntry.Info.ClientPath;
            mLocationTextBlock.Text = wkGuiEntry.Location;

            // A check image marks the workspace that the configuration names as current. Any other
            // workspace gets the local workspace image.
            mIcon.Source = CreateIconSource(IsCurrentWorkspace(wkGuiEntry.Info));

            // The size is not set here. The calculator delivers its text through the delegate,
            // which writes mSizeTextBlock, and reports progress through the controls created in
            // BuildComponents.
            DirectorySizeCalculator.Calculate(
                wkGuiEntry.Info.ClientPath,
                delegate(string text) { mSizeTextBlock.Text = text; },
                mProgressControls,
                mDirectorySizeCancelToken);
        }

        /// <summary>
        /// Before any workspace is loaded the key is ignored and the event stays unhandled.
        /// Otherwise the shown workspace becomes the selection and the menu decides whether it
        /// consumes the key.
        /// </summary>
        internal void ProcessKeyDown(KeyEventArgs keyEvent)
        {
            if (mWkGuiEntry == null)
                return;

            // The menu operations act on the current selection, so the selection must be set
            // before the key is processed.
            mWorkspaceMenuOperations.SetSelectedWorkspaces(new[] { mWkGuiEntry.Info });
            keyEvent.Handled = mWorkspacesViewMenu.ProcessKeyEvent(keyEvent);
        }

        void OpenWorkspaceTopButton_Click(object sender, RoutedEventArgs args)
        {
            OpenWorkspace();
        }

        void OpenWorkspaceCenterButton_Click(object sender, RoutedEventArgs e)
        {
            OpenWorkspace();
        }

        /// <summary>
        /// Like the other action handlers, this narrows the selection to the shown workspace and
        /// then delegates the rename to the menu operations.
        /// </summary>
        void RenameButton_Click(object sender, RoutedEventArgs args)
        {
            mWorkspaceMenuOperations.SetSelectedWorkspaces(new[] { mWkGuiEntry.Info });
            mWorkspaceMenuOperations.RenameWorkspace();
        }

        void DeleteButton_Click(object sender, RoutedEventArgs args)
        {
            mWorkspaceMenuOperations.SetSelectedWorkspaces(new[] { mWkGuiEntry.Info });
            mWorkspaceMenuOperations.DeleteWorkspace();
        }

        void OtherOptionsButton_Click(object sender, RoutedEventArgs args)
        {
            mWorkspaceMenuOperations.SetSelectedWorkspaces(new[] { mWkGuiEntry.Info });
            // Opens the shared workspaces menu as a popup anchored at the bottom-left of the
            // button. The selection was set on the previous line.
            mWorkspacesViewMenu.PopupFromButton(
                mOtherOptionsButton, Avalonia.Controls.Primitives.PopupPositioning.PopupAnchor.BottomLeft);
        }

        /// <summary>
        /// Shared by the top and center open buttons, so both open the same workspace in the same
        /// way.
        /// </summary>
        void OpenWorkspace()
        {
            mWorkspaceMenuOperations.SetSelectedWorkspaces(new[] { mWkGuiEntry.Info });
            mWorkspaceMenuOperations.OpenWorkspace();
        }

        void BuildComponents(NotifyStatusBar notifyStatusBar)
        {
            DockPanel container = new DockPanel();

            container.AddChildren<Control>(
                new Control[] { CreateTopArea(), Separators.CreateHorizontalSeparator() },
                null,
                CreateDetailsArea());

            Children.Add(container);

            // Progress for the directory size calculation is reported through this object, which
            // wraps the status bar passed in.
            mProgressControls = new ProgressControlsForViews(
                notifyStatusBar,
                null);
        }

        /// <summary>
        /// Builds a grid of five rows and two columns, centered both ways. Rows 0 to 3 pair a
        /// heading label in column 0 with its value text block in column 1, and row 4 holds the
        /// open button spanning both columns. The grid is wrapped in a themed rounded border.
        /// </summary>
        Control CreateDetailsArea()
        {
            Grid container = new Grid();
            container.HorizontalAlignment = HorizontalAlignment.Center;
            container.VerticalAlignment = VerticalAlignment.Center;

            RowDefinition row1 = new RowDefinition();
            RowDefinition row2 = new RowDefinition();
            RowDefinition row3 = new RowDefinition();
            RowDefinition row4 = new RowDefinition();
            RowDefinition row5 = new RowDefinition();

            container.RowDefinitions.Add(row1);
            container.RowDefinitions.Add(row2);
            container.RowDefinitions.Add(row3);
            container.RowDefinitions.Add(row4);
            container.RowDefinitions.Add(row5);

            ColumnDefinition col1 = new ColumnDefinition();
            ColumnDefinition col2 = new ColumnDefinition();

            container.ColumnDefinitions.Add(col1);
            container.ColumnDefinitions.Add(col2);

            TextBlock sizePrefix = TextBlocks.CreateTextBlock(PlasticLocalization.GetString(PlasticLocalization.Name.SizeLabel));
            sizePrefix.VerticalAlignment = VerticalAlignment.Center;
            TextBlocks.AddH1Class(sizePrefix);
            sizePrefix.Margin = new Thickness(5);

            // The value text blocks start empty. SetWorkspace fills them, and the 20-unit left
            // margin sets them apart from their labels.
            mSizeTextBlock = TextBlocks.CreateTextBlock();
            mSizeTextBlock.VerticalAlignment = VerticalAlignment.Center;
            mSizeTextBlock.Margin = new Thickness(20, 0, 0, 0);

            TextBlock repoPrefix = TextBlocks.CreateTextBlock(PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryLabel));
            repoPrefix.VerticalAlignment = VerticalAlignment.Center;
            TextBlocks.AddH1Class(repoPrefix);
            repoPrefix.Margin = new Thickness(5);

            mRepositoryTextBlock = TextBlocks.CreateTextBlock();
            mRepositoryTextBlock.VerticalAlignment = VerticalAlignment.Center;
            mRepositoryTextBlock.Margin = new Thickness(20, 0, 0, 0);

            TextBlock pathPrefix = TextBlocks.CreateTextBlock(PlasticLocalization.GetString(PlasticLocalization.Name.PathLabel));
            pathPrefix.VerticalAlignment = VerticalAlignment.Center;
            TextBlocks.AddH1Class(pathPrefix);
            pathPrefix.Margin = new Thickness(5);

            mPathTextBlock = TextBlocks.CreateTextBlock();
            mPathTextBlock.VerticalAlignment = VerticalAlignment.Center;
            mPathTextBlock.Margin = new Thickness(20, 0, 0, 0);

            TextBlock locationPrefix = TextBlocks.CreateTextBlock(PlasticLocalization.GetString(PlasticLocalization.Name.LocationLabel));
            locationPrefix.VerticalAlignment = VerticalAlignment.Center;
            TextBlocks.AddH1Class(locationPrefix);
            locationPrefix.Margin = new Thickness(5);

            mLocationTextBlock = TextBlocks.CreateTextBlock();
            mLocationTextBlock.VerticalAlignment = VerticalAlignment.Center;
            mLocationTextBlock.Margin = new Thickness(20, 0, 0, 0);

            mOpenWorkspaceCenterButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.OpenButton));
            mOpenWorkspaceCenterButton.HorizontalAlignment = HorizontalAlignment.Center;
            mOpenWorkspaceCenterButton.Margin = new Thickness(5);
            mEventExceptionsCatcher.SetClickEvent(mOpenWorkspaceCenterButton, OpenWorkspaceCenterButton_Click);
            // Replaces the button's content with a text block holding the same localized string.
            mOpenWorkspaceCenterButton.Content = TextBlocks.CreateTextBlock(PlasticLocalization.GetString(PlasticLocalization.Name.OpenButton));

            // Each row index pairs a label with the value set to the same row below. Row 0 is
            // size, row 1 repository, row 2 path and row 3 location.
            Grid.SetRow(sizePrefix, 0);
            Grid.SetRow(repoPrefix, 1);
            Grid.SetRow(pathPrefix, 2);
            Grid.SetRow(locationPrefix, 3);

            Grid.SetRow(mSizeTextBlock, 0);
            Grid.SetRow(mRepositoryTextBlock, 1);
            Grid.SetRow(mPathTextBlock, 2);
            Grid.SetRow(mLocationTextBlock, 3);

            Grid.SetColumn(sizePrefix, 0);
            Grid.SetColumn(repoPrefix, 0);
            Grid.SetColumn(pathPrefix, 0);
            Grid.SetColumn(locationPrefix, 0);

            Grid.SetColumn(mSizeTextBlock, 1);
            Grid.SetColumn(mRepositoryTextBlock, 1);
            Grid.SetColumn(mPathTextBlock, 1);
            Grid.SetColumn(mLocationTextBlock, 1);

            Grid.SetRow(mOpenWorkspaceCenterButton, 4);
            // Spanning both columns lets the horizontally centered button sit under the whole
            // table rather than under one column.
            Grid.SetColumnSpan(mOpenWorkspaceCenterButton, 2);

            container.Children.Add(sizePrefix);
            container.Children.Add(repoPrefix);
            container.Children.Add(pathPrefix);
            container.Children.Add(locationPrefix);

            container.Children.Add(mSizeTextBlock);
            container.Children.Add(mRepositoryTextBlock);
            container.Children.Add(mPathTextBlock);
            container.Children.Add(mLocationTextBlock);
            container.Children.Add(mOpenWorkspaceCenterButton);

            // Only the details grid gets the themed background and corner radius. The top area
            // stays outside this border.
            return new Border()
            {
                Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.ControlsBackground),
                CornerRadius = ThemeCornerRadius.GetCornerRadius(ThemeCornerRadius.Name.ControlsOuterCornerRadius),
                Child = container
            };
        }

        /// <summary>
        /// Builds the header bar from the workspace icon, the name and four buttons: a primary open
        /// button followed by rename, delete and other-options flat buttons.
        /// </summary>
        Panel CreateTopArea()
        {
            DockPanel container = new DockPanel();

            // Created with no image source. SetWorkspace assigns the check or local-workspace
            // image once a workspace is loaded.
            mIcon = Images.CreateImage(null, 18);
            mIcon.Margin = new Thickness(15, 0, 10, 0);

            mHeaderTextBlock = TextBlocks.CreateTextBlock(string.Empty);
            TextBlocks.AddH2Class(mHeaderTextBlock);
            mHeaderTextBlock.VerticalAlignment = VerticalAlignment.Center;
            // Long workspace names are cut with an ellipsis instead of pushing the buttons.
            mHeaderTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;

            mOpenWorkspaceTopButton = Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.OpenButton),
                PlasticImages.GetImage(
                    PlasticImages.Name.ActionOpen,
                    ThemeBrushes.Name.ButtonPrimaryForeground));
            mOpenWorkspaceTopButton.Margin = new Thickness(0, 5);
            mEventExceptionsCatcher.SetClickEvent(mOpenWorkspaceTopButton, OpenWorkspaceTopButton_Click);

            mRenameButton = CreateActionButton(
                PlasticImages.GetImage(PlasticImages.Name.ActionRename),
                PlasticLocalization.GetString(PlasticLocalization.Name.Rename),
                RenameButton_Click);
            mDeleteButton = CreateActionButton(
                PlasticImages.GetImage(PlasticImages.Name.ActionDelete),
                PlasticLocalization.GetString(PlasticLocalization.Name.Delete),
                DeleteButton_Click);
            mOtherOptionsButton = CreateActionButton(
                PlasticImages.GetImage(PlasticImages.Name.ActionOtherOptions),
                PlasticLocalization.GetString(PlasticLocalization.Name.ButtonOtherOptions),
                OtherOptionsButton_Click);

            container.AddChildren<Control>(
                null,
                new Control[] { mIcon },
                mHeaderTextBlock,
                new Control[] { mOpenWorkspaceTopButton, mRenameButton, mDeleteButton, mOtherOptionsButton });

            return container;
        }

        /// <summary>
        /// Makes a flat icon button with a tooltip, a 5-unit left margin and a themed opacity mask.
        /// Its click handler goes through the shared catcher, so Dispose must unset the handler on
        /// the returned button.
        /// </summary>
        Button CreateActionButton(
            IImage icon,
            string tooltip,
            EventHandler<RoutedEventArgs> eventHandler)
        {
            Button result = Buttons.CreateFlatButton(icon, tooltip);
            result.Margin = new Thickness(5, 0, 0, 0);
            result.OpacityMask = ThemeBrushes.GetBrush(ThemeBrushes.Name.ButtonPrimaryDisabled);

            mEventExceptionsCatcher.SetClickEvent(result, eventHandler);

            return result;
        }

        static IImage CreateIconSource(bool isCurrentWorkspace)
        {
            return isCurrentWorkspace ?
                PlasticImages.GetImage(PlasticImages.Name.Check) :
                PlasticImages.GetImage(PlasticImages.Name.WorkspaceLocal);
        }

        /// <summary>
        /// Resolves the workspace at the path stored in the configuration and compares it with the
        /// given info through Equals.
        /// </summary>
        static bool IsCurrentWorkspace(WorkspaceInfo wkInfo)
        {
            return wkInfo.Equals(Plastic.API.GetWorkspaceFromPath(GetCurrentWorkspace.PathFromConfig()));
        }

        /// <summary>
        /// Handles nulls before calling Equals. Two nulls count as the same, so loading null over
        /// nothing returns true. A null on only one side returns false, and otherwise the entry's
        /// own Equals decides.
        /// </summary>
        static bool IsSameWkGuiEntry(
            WorkspaceGuiEntry currentEntry,
            WorkspaceGuiEntry newEntry)
        {
            if (currentEntry == null && newEntry == null)
                return true;

            if ((currentEntry == null) || (newEntry == null))
                return false;

            return currentEntry.Equals(newEntry);
        }

        TextBlock mHeaderTextBlock;
        Button mOpenWorkspaceTopButton;
        Button mRenameButton;
        Button mDeleteButton;
        Button mOtherOptionsButton;

        TextBlock mSizeTextBlock;
        TextBlock mRepositoryTextBlock;
        TextBlock mPathTextBlock;
        TextBlock mLocationTextBlock;

        Button mOpenWorkspaceCenterButton;

        Image mIcon;

        readonly WorkspaceMenuOperations mWorkspaceMenuOperations;
        readonly WorkspacesViewMenu mWorkspacesViewMenu;

        /// <summary>
        /// Assigned only in BuildComponents. It is passed to every directory size calculation.
        /// </summary>
        IProgressControls mProgressControls;
        /// <summary>
        /// Replaced on every SetWorkspace, so it always belongs to the most recent calculation.
        /// </summary>
        CancelToken mDirectorySizeCancelToken;

        /// <summary>
        /// Null until the first LoadViewForWorkspace. ProcessKeyDown checks for that case.
        /// </summary>
        WorkspaceGuiEntry mWkGuiEntry;

        /// <summary>
        /// Every click registration goes through this single instance, which lets Dispose remove
        /// each handler with the same button and handler pair.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
