/*
 * Shows a resizable dialog for viewing and editing permissions on a repository server, an object
 * or a path. Four static entry points all call ShowAsync, using two flags to choose the title and
 * whether a secured paths column is shown. The constructor builds every control first and then
 * creates PermissionsDialogLogic, handing it the views and progress controls; the logic then fills
 * those views and sets the owner through SetOwner. OK asks the logic to save pending secured path
 * changes and then closes. Cancel passes only the paths added so far to the logic for cleanup.
 * Dispose removes the click handlers and disposes the views that were built.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;

using Codice.CM.Common;
using static Codice.Client.Common.GuiMessage;
using Codice.Client.Common.Threading;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.Security;

using PlasticAvalonia.Ui;

namespace PlasticAvalonia.WorkspaceWindow.Security
{
    internal class PermissionsDialog : PlasticDialog,
        PermissionsDialogLogic.IPermissionsDialog,
        IDisposable
    {
        AppUiFramework.Exceptions.EventExceptionsCatcher mEventExceptionsCatcher = new();

        SecuredPathsView mSecuredPathsView;
        UsersGroupsView mUsersGroupsView;
        PermissionsView mPermissionsView;
        Button mOkButton;
        Button mCancelButton;

        TextBlock mOwnerTextLabel;
        TextBlock mOwnerLabel;
        Button mChangeOwnerButton;

        IProgressControls mProgressControls;

        readonly PermissionsDialogLogic mPermissionsDialogLogic;

        const int DIALOG_WIDTH = 1200;
        const int DIALOG_HEIGHT = 660;

        /// <summary>
        /// These minimum widths apply to the grid columns, so the splitters cannot shrink any pane
        /// below them.
        /// </summary>
        const int SECURED_PATHS_COLUMN_MIN_WIDTH = 250;
        const int USERS_GROUPS_COLUMN_MIN_WIDTH = 150;
        const int PERMISSIONS_COLUMN_MIN_WIDTH = 400;

        /// <summary>
        /// The 38-unit top margin starts each splitter below the tops of the panes it separates.
        /// </summary>
        const int GRIDSPLITTER_TOP_MARGIN = 38;
        /// <summary>
        /// These are star weights: 0.3 is paired with 0.7 in the outer grid, and 0.25 with 0.75 in
        /// the inner grid. GRID_SPLITTER_WIDTH is used only to size the outer grid's minimum.
        /// </summary>
        const double SECURED_PATHS_COLUMN_WIDTH_PERCENTAGE = 0.3;
        const double USERS_GROUPS_COLUMN_WIDTH_PERCENTAGE = 0.25;
        const double GRID_SPLITTER_WIDTH = 8;

        internal PermissionsView PermissionsView
        {
            get { return mPermissionsView; }
        }

        /// <summary>
        /// Server-level entry: no workspace, no object, an empty path and no help events.
        /// showRepositoryServerPermissions is true and the secured paths view is hidden.
        /// </summary>
        internal static void ShowRepositoryServerPermissions(
            RepositorySpec repSpec,
            string serverName,
            Window window,
            IGuiMessage guiMessage)
        {
            ShowAsync(null, repSpec,
                null, string.Empty, serverName,
                true, false, null, window, guiMessage);
        }

        /// <summary>
        /// Object entry on the named server, without the secured paths column.
        /// </summary>
        internal static void ShowPermissions(
            RepositorySpec repSpec,
            ObjectInfo objectInfo,
            string serverName,
            GuiHelpEvents guiHelpEvents,
            Window window,
            IGuiMessage guiMessage)
        {
            ShowAsync(null, repSpec,
                objectInfo, string.Empty, serverName,
                false, false, guiHelpEvents, window, guiMessage);
        }

        /// <summary>
        /// Path entry: takes the workspace and cmPath, uses the server from repSpec and shows the
        /// secured paths column.
        /// </summary>
        internal static void ShowPathPermissions(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            string cmPath,
            GuiHelpEvents guiHelpEvents,
            Window window,
            IGuiMessage guiMessage)
        {
            ShowAsync(wkInfo, repSpec,
                null, cmPath, repSpec.Server,
                false, true, guiHelpEvents, window, guiMessage);
        }

        /// <summary>
        /// Object entry that also shows the secured paths column; there is no workspace and the
        /// server comes from repSpec.
        /// </summary>
        internal static void ShowRepositoryPathPermissions(
            RepositorySpec repSpec,
            ObjectInfo objectInfo,
            GuiHelpEvents guiHelpEvents,
            Window window,
            IGuiMessage guiMessage)
        {
            ShowAsync(null, repSpec,
                objectInfo, string.Empty, repSpec.Server,
                false, true, guiHelpEvents, window, guiMessage);
        }

        /// <summary>
        /// Because this is async void, callers return as soon as the dialog is shown. Any exception
        /// from building or showing the dialog is caught here and handed to ExceptionsHandler. The
        /// dialog is disposed once the awaited ShowDialog completes, which happens after the window
        /// closes.
        /// </summary>
        static async void ShowAsync(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            ObjectInfo objectInfo,
            string cmPath,
            string serverName,
            bool showRepositoryServerPermissions,
            bool showSecuredPathsView,
            GuiHelpEvents guiHelpEvents,
            Window window,
            IGuiMessage guiMessage)
        {
            try
            {
                using (PermissionsDialog dialog = new PermissionsDialog(
                    wkInfo, repSpec, objectInfo, cmPath, serverName,
                    showRepositoryServerPermissions,
                    showSecuredPathsView,
                    guiHelpEvents,
                    guiMessage))
                {
                    await dialog.ShowDialog<DialogResult>(window);
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mOkButton, OkButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mChangeOwnerButton, ChangeOwnerButton_Click);

            // mSecuredPathsView is only created when showSecuredPathsView is true, so it can be
            // null. The other two views are always created by CreateSplitViewArea.
            if (mSecuredPathsView != null)
                mSecuredPathsView.Dispose();

            mUsersGroupsView.Dispose();
            mPermissionsView.Dispose();
        }

        PermissionsDialog(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            ObjectInfo objectInfo,
            string cmPath,
            string serverName,
            bool showRepositoryServerPermissions,
            bool showSecuredPathsView,
            GuiHelpEvents guiHelpEvents,
            IGuiMessage guiMessage)
        {
            // The same title string is used for both the window title and the dialog header.
            string title = PermissionsDialogTitle.GetTitle(repSpec, objectInfo, cmPath, showRepositoryServerPermissions);

            Title = title;

            CanResize = true;
            SizeToContent = SizeToContent.Manual;

            Width = DIALOG_WIDTH;
            Height = DIALOG_HEIGHT;

            // The explanation text depends only on whether cmPath is non-empty.
            BuildComponents(
                title,
                PermissionsDialogTitle.GetExplanation(!string.IsNullOrEmpty(cmPath)),
                showSecuredPathsView,
                guiHelpEvents,
                guiMessage);

            // This has to run after BuildComponents, because the logic receives the views and
            // mProgressControls that BuildComponents creates. mSecuredPathsView is passed as null
            // when the secured paths column is hidden.
            mPermissionsDialogLogic = new PermissionsDialogLogic(
                wkInfo, repSpec, objectInfo, cmPath, serverName, this,
                mUsersGroupsView,
                mPermissionsView,
                mSecuredPathsView,
                mProgressControls,
                guiMessage);

            mPermissionsDialogLogic.InitializeControls(showRepositoryServerPermissions, showSecuredPathsView);
        }

        void PermissionsDialogLogic.IPermissionsDialog.SetOwner(string owner)
        {
            mOwnerLabel.Text = owner;
        }

        void PermissionsDialogLogic.IPermissionsDialog.EnableApplyButton()
        {
        }

        void PermissionsDialogLogic.IPermissionsDialog.DisableApplyButton()
        {
        }

        void PermissionsDialogLogic.IPermissionsDialog.HideNothingToSaveLabel()
        {
        }

        void PermissionsDialogLogic.IPermissionsDialog.ShowNothingToSaveLabel()
        {
        }

        void PermissionsDialogLogic.IPermissionsDialog.HidePathsPanel()
        {
        }

        /// <summary>
        /// When there is no secured paths view, the three change lists are passed as null. The
        /// dialog closes with OK as soon as SaveAndUpdate returns.
        /// </summary>
        void OkButton_Click(object sender, EventArgs e)
        {
            mPermissionsDialogLogic.SaveAndUpdate(
                mSecuredPathsView != null ? mSecuredPathsView.PathsToAdd : null,
                mSecuredPathsView != null ? mSecuredPathsView.PathsToEdit : null,
                mSecuredPathsView != null ? mSecuredPathsView.PathsToRemove : null);

            Close(DialogResult.OK);
        }

        void CancelButton_Click(object sender, EventArgs e)
        {
            // Only the pending added paths are passed for cleanup; pending edits and removals are
            // not passed.
            mPermissionsDialogLogic.CleanBeforeClosing(mSecuredPathsView != null ? mSecuredPathsView.PathsToAdd : null);

            Close(DialogResult.Cancel);
        }

        void ChangeOwnerButton_Click(object sender, EventArgs e)
        {
            // The user and group picker is opened against the server name held by the logic.
            UserGroupData userGroupData = SelectUserGroupDialog.Select(
                mPermissionsDialogLogic.GetServerName(), false, this);

            // When the picker returns a false Result, the owner is left unchanged.
            if (!userGroupData.Result)
                return;

            // The permissions view is given the new owner first, and then the logic is told to
            // update the owner.
            mPermissionsView.ChangeOwner(userGroupData.User);
            mPermissionsDialogLogic.UpdateOwner();
        }

        void BuildComponents(
            string title,
            string explanation,
            bool showSecuredPathsView,
            GuiHelpEvents guiHelpEvents,
            IGuiMessage guiMessage)
        {
            SetTitle(title);
            SetExplanation(explanation);

            // CreateSplitViewArea assigns mPermissionsView, mUsersGroupsView and, optionally,
            // mSecuredPathsView as a side effect.
            AddComponents(
                CreateOwnerArea(),
                CreateSplitViewArea(showSecuredPathsView, guiHelpEvents, guiMessage));

            ValidationArea validationArea = new ValidationArea();

            AddLeftPanelInButtonsArea(validationArea);

            mOkButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.Ok));

            mEventExceptionsCatcher.SetClickEvent(mOkButton, OkButton_Click);
            mOkButton.IsDefault = true;

            mCancelButton = ControlBuilder.Buttons.CreateButton(
               PlasticLocalization.GetString(PlasticLocalization.Name.Cancel));

            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Click);

            AddButtons(mOkButton, mCancelButton, null);

            // The progress controls draw on the validation area's progress indicator and label.
            // They are created here so that they exist before the constructor passes them to the
            // logic.
            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress, validationArea.Label);
        }

        /// <summary>
        /// Inner grid: users and groups, then an auto-width splitter, then permissions, weighted
        /// 0.25 to 0.75. For example, with 800 units of star width the split is 200 and 600, while
        /// the minimums of 150 and 400 still apply when the window is narrowed.
        /// </summary>
        Panel CreateSplitViewArea(
            bool showSecuredPathsView,
            GuiHelpEvents guiHelpEvents,
            IGuiMessage guiMessage)
        {
            Grid splitView = new Grid();

            ColumnDefinition firstColumn = new ColumnDefinition(
                USERS_GROUPS_COLUMN_WIDTH_PERCENTAGE, GridUnitType.Star);

            ColumnDefinition splitterColumn = new ColumnDefinition(
                1, GridUnitType.Auto);

            ColumnDefinition thirdColumn = new ColumnDefinition(
                0.75, GridUnitType.Star);

            firstColumn.MinWidth = USERS_GROUPS_COLUMN_MIN_WIDTH;
            thirdColumn.MinWidth = PERMISSIONS_COLUMN_MIN_WIDTH;

            splitView.ColumnDefinitions.Add(firstColumn);
            splitView.ColumnDefinitions.Add(splitterColumn);
            splitView.ColumnDefinitions.Add(thirdColumn);

            // The permissions view is created first because UsersGroupsView takes it as a
            // constructor argument.
            mPermissionsView = new PermissionsView(showSecuredPathsView);

            mUsersGroupsView = new UsersGroupsView(
                 this, showSecuredPathsView, mPermissionsView, guiMessage);

            GridSplitter splitter = ControlBuilder.Splitters.CreateVerticalSplitter();

            splitter.Margin = new Thickness(0, GRIDSPLITTER_TOP_MARGIN, 0, 0);
            splitter.VerticalAlignment = VerticalAlignment.Stretch;

            Grid.SetColumn(mUsersGroupsView, 0);
            Grid.SetColumn(splitter, 1);
            Grid.SetColumn(mPermissionsView, 2);

            splitView.Children.Add(mUsersGroupsView);
            splitView.Children.Add(splitter);
            splitView.Children.Add(mPermissionsView);

            // Without secured paths, the inner grid is the whole split area.
            if (!showSecuredPathsView)
                return splitView;

            return CreateSecuredPathsSplitView(splitView, guiHelpEvents, guiMessage);
        }

        /// <summary>
        /// Outer grid: secured paths, a splitter, then the inner grid, weighted 0.3 to 0.7. The
        /// right column's minimum is 150 + 400 + 8 = 558, so the inner grid's own minimums plus a
        /// splitter still fit.
        /// </summary>
        Panel CreateSecuredPathsSplitView(
            Panel usersAndPermissionsSplitView,
            GuiHelpEvents guiHelpEvents,
            IGuiMessage guiMessage)
        {
            Grid splitView = new Grid();

            ColumnDefinition firstColumn = new ColumnDefinition(
                SECURED_PATHS_COLUMN_WIDTH_PERCENTAGE, GridUnitType.Star);

            ColumnDefinition splitterColumn = new ColumnDefinition(
                1, GridUnitType.Auto);

            ColumnDefinition thirdColumn = new ColumnDefinition(
                0.7, GridUnitType.Star);

            firstColumn.MinWidth = SECURED_PATHS_COLUMN_MIN_WIDTH;
            thirdColumn.MinWidth = USERS_GROUPS_COLUMN_MIN_WIDTH + PERMISSIONS_COLUMN_MIN_WIDTH + GRID_SPLITTER_WIDTH;

            splitView.ColumnDefinitions.Add(firstColumn);
            splitView.ColumnDefinitions.Add(splitterColumn);
            splitView.ColumnDefinitions.Add(thirdColumn);

            mSecuredPathsView = new SecuredPathsView(
                this, guiHelpEvents, guiMessage);

            GridSplitter splitter = ControlBuilder.Splitters.CreateVerticalSplitter();

            splitter.Margin = new Thickness(0, GRIDSPLITTER_TOP_MARGIN, 0, 0);
            splitter.VerticalAlignment = VerticalAlignment.Stretch;

            Grid.SetColumn(mSecuredPathsView, 0);
            Grid.SetColumn(splitter, 1);
            Grid.SetColumn(usersAndPermissionsSplitView, 2);

            splitView.Children.Add(mSecuredPathsView);
            splitView.Children.Add(splitter);
            splitView.Children.Add(usersAndPermissionsSplitView);

            return splitView;
        }

        /// <summary>
        /// The owner row is right-aligned. mOwnerLabel starts empty and is filled later through
        /// SetOwner.
        /// </summary>
        Panel CreateOwnerArea()
        {
            StackPanel ownerLine = new StackPanel();

            ownerLine.Orientation = Orientation.Horizontal;
            ownerLine.HorizontalAlignment = HorizontalAlignment.Right;

            mOwnerTextLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.Owner));

            mOwnerTextLabel.FontWeight = FontWeight.Bold;
            mOwnerTextLabel.VerticalAlignment = VerticalAlignment.Center;

            mOwnerLabel = ControlBuilder.TextBlocks.CreateTextBlock();
            mOwnerLabel.Margin = new Thickness(5, 0, 0, 0);
            mOwnerLabel.VerticalAlignment = VerticalAlignment.Center;

            mChangeOwnerButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ChangeOwner));

            mChangeOwnerButton.Margin = new Thickness(5, 0, 5, 0);
            mEventExceptionsCatcher.SetClickEvent(mChangeOwnerButton, ChangeOwnerButton_Click);

            ownerLine.Children.Add(mOwnerTextLabel);
            ownerLine.Children.Add(mOwnerLabel);
            ownerLine.Children.Add(mChangeOwnerButton);

            return ownerLine;
        }
    }
}
