/*
 * Shows a modal dialog that collects a branch name, comments, optional issue-tracker task data and
 * a switch-to-branch flag, and returns them as a BranchCreationData. The static entry points
 * differ only in the base branch, changeset id and explanation text they pass to
 * CreateBranchAsync. CreateBranchAsync builds the dialog, starts LoadBranchMode (which may add a
 * "Task" tab), awaits ShowDialog, and then reads its result from whichever tab is selected. The
 * base branch is either fixed or picked with main/current radio buttons that overwrite
 * mSelectedBranchBase. Handlers are registered through one EventExceptionsCatcher, and Dispose
 * removes each of them and disposes the mode panels.
 */
using System;

using Avalonia.Controls;
using Avalonia.Interactivity;
using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.Config;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using PlasticAvalonia.Ui;
using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches.Dialogs
{
    internal class CreateBranchDialog : PlasticDialog, CreateBranchTaskModePanel.ICreateBranchDialog, IDisposable
    {
        /// <summary>
        /// Assumes a tab is selected: with no selection the cast yields null and reading Content
        /// throws.
        /// </summary>
        internal Panel SelectedTabItemContent
        {
            get { return (Panel) ((TabItem) mBranchModeTabControl.SelectedItem).Content; }
        }

        internal CheckBox StbCheckButton { get { return mStbCheckBox; } }
        internal RadioButton MainBranchRadioButton { get { return mMainBranchRadioButton; } }
        internal RadioButton CurrentBranchRadioButton { get { return mCurrentBranchRadioButton; } }
        internal BranchInfo SelectedBranchBase { get { return mSelectedBranchBase; } }
        /// <summary>
        /// Relies on mProgressControls being the ProgressControlsForDialogs that BuildComponents
        /// creates; any other type would make the "as" cast null.
        /// </summary>
        internal TextBox NotificationLabel { get { return (mProgressControls as ProgressControlsForDialogs).NotificationLabel; } }
        internal Button OkButton { get { return mCreateButton; } }
        internal Button CancelButton { get { return mCancelButton; } }
        internal TabControl BranchModeTabControl { get { return mBranchModeTabControl; } }

        /// <summary>
        /// mainBranch is passed both as the base and as the main branch, with
        /// allowToChangeBaseBranch true, so the main radio button starts checked and the user can
        /// switch to the current branch. The explanation is built from currentBranch with the
        /// localized "Latest" label, and the changeset id is -1.
        /// </summary>
        internal static async System.Threading.Tasks.Task<BranchCreationData> CreateBranchFromMainOrCurrentBranchAsync(
            IGlobalConfig globalConfig,
            RepositorySpec repSpec,
            BranchInfo mainBranch,
            BranchInfo currentBranch,
            Window window,
            bool allowSwitchToBranch,
            string proposedBranchName)
        {
            string changesetStr = PlasticLocalization.GetString(
                PlasticLocalization.Name.Latest);

            return await CreateBranchAsync(
                globalConfig,
                repSpec,
                mainBranch,
                mainBranch,
                currentBranch,
                -1,
                window,
                BranchCreationUserInfo.GetFromObjectString(repSpec, currentBranch, changesetStr),
                allowSwitchToBranch,
                true,
                proposedBranchName);
        }

        /// <summary>
        /// The base branch is fixed (no main/current pair and no radio buttons), the changeset id
        /// is -1, and the explanation pairs baseBranch with the localized "Latest" label.
        /// </summary>
        internal static async System.Threading.Tasks.Task<BranchCreationData> CreateBranchFromLastParentBranchChangesetAsync(
            IGlobalConfig globalConfig,
            RepositorySpec repSpec,
            BranchInfo baseBranch,
            Window window,
            bool allowSwitchToBranch,
            string proposedBranchName = null)
        {
            string changesetStr = PlasticLocalization.GetString(
                PlasticLocalization.Name.Latest);

            return await CreateBranchAsync(
                globalConfig,
                repSpec,
                baseBranch,
                null,
                null,
                -1,
                window,
                BranchCreationUserInfo.GetFromObjectString(repSpec, baseBranch, changesetStr),
                allowSwitchToBranch,
                false,
                proposedBranchName);
        }

        /// <summary>
        /// The base branch is looked up in BranchInfoCache by the changeset's BranchId.
        /// </summary>
        internal static async System.Threading.Tasks.Task<BranchCreationData> CreateBranchFromChangesetAsync(
            IGlobalConfig globalConfig,
            RepositorySpec repSpec,
            ChangesetInfo changeset,
            Window window,
            bool allowSwitchToBranch)
        {
            BranchInfo baseBranch = BranchInfoCache.GetBranch(
                repSpec, changeset.BranchId);

            // For example, changeset 42 gives "cs:42".
            string changesetStr = "cs:" + changeset.ChangesetId;

            return await CreateBranchAsync(
                globalConfig,
                repSpec,
                baseBranch,
                null,
                null,
                changeset.ChangesetId,
                window,
                BranchCreationUserInfo.GetFromObjectString(repSpec, baseBranch, changesetStr),
                allowSwitchToBranch,
                false,
                null);
        }

        /// <summary>
        /// The base branch comes from the label's BranchId and the changeset id from
        /// labelInfo.Changeset, and the explanation is built from the label itself.
        /// </summary>
        internal static async System.Threading.Tasks.Task<BranchCreationData> CreateBranchFromLabelAsync(
            IGlobalConfig globalConfig,
            RepositorySpec repSpec,
            MarkerExtendedInfo labelInfo,
            Window window,
            bool allowSwitchToBranch)
        {
            BranchInfo baseBranch = BranchInfoCache.GetBranch(
                repSpec, labelInfo.BranchId);

            return await CreateBranchAsync(
                globalConfig,
                repSpec,
                baseBranch,
                null,
                null,
                labelInfo.Changeset,
                window,
                BranchCreationUserInfo.GetFromObjectString(repSpec, labelInfo),
                allowSwitchToBranch,
                false,
                null);
        }

        /// <summary>
        /// The base is a freshly constructed, empty BranchInfo, while the changeset id is taken
        /// from baseBranch.Changeset.
        /// </summary>
        internal static async System.Threading.Tasks.Task<BranchCreationData> CreateTopLevelBranchAsync(
            IGlobalConfig globalConfig,
            RepositorySpec repSpec,
            BranchInfo baseBranch,
            Window window,
            bool allowSwitchToBranch)
        {
            string changesetStr = PlasticLocalization.GetString(
                PlasticLocalization.Name.Latest);

            BranchInfo topLevelBranch = new BranchInfo();

            return await CreateBranchAsync(
                globalConfig,
                repSpec,
                topLevelBranch,
                null,
                null,
                baseBranch.Changeset,
                window,
                BranchCreationUserInfo.GetFromObjectString(repSpec, topLevelBranch, changesetStr),
                allowSwitchToBranch,
                false,
                null);
        }

        /// <summary>
        /// The shared path used by every entry point. Any exception thrown while building or
        /// showing the dialog is passed to ExceptionsHandler, and the caller gets
        /// default(BranchCreationData) instead of a result.
        /// </summary>
        internal static async System.Threading.Tasks.Task<BranchCreationData> CreateBranchAsync(
            IGlobalConfig globalConfig,
            RepositorySpec repSpec,
            BranchInfo baseBranch,
            BranchInfo mainBranch,
            BranchInfo currentBranch,
            long changesetId,
            Window window,
            string explanation,
            bool allowSwitchToBranch,
            bool allowToChangeBaseBranch,
            string proposedBranchName)
        {
            try
            {
                using (CreateBranchDialog dialog = new CreateBranchDialog(
                           repSpec, baseBranch, mainBranch, currentBranch, changesetId,
                           explanation, allowSwitchToBranch, allowToChangeBaseBranch, proposedBranchName))
                {
                    // Runs before ShowDialog so that the issue-tracker lookup and its progress
                    // message start while the dialog opens.
                    dialog.LoadBranchMode(globalConfig);

                    DialogResult dialogResult = await dialog.ShowDialog<DialogResult>(window);

                    // The data is read after the dialog closes, whatever the outcome, and before
                    // the using block disposes the dialog. Result is true only for
                    // DialogResult.Ok, so a cancelled or closed dialog yields false.
                    BranchCreationData result = dialog.GetBranchCreationData();
                    result.Result = dialogResult == DialogResult.Ok;
                    return result;
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
                return default(BranchCreationData);
            }
        }

        private CreateBranchDialog(
            RepositorySpec repSpec,
            BranchInfo branchBase,
            BranchInfo mainBranch,
            BranchInfo currentBranch,
            long changesetId,
            string explanation,
            bool allowSwitchToBranch,
            bool allowToChangeBaseBranch,
            string proposedBranchName)
        {
            // Argument checks run before the flag below is adjusted.
            CreateBranchDialogAssertions.AssertValidBaseBranchChangeArguments(
                mainBranch, currentBranch, allowToChangeBaseBranch);

            // When the current branch is itself the main branch, both radio choices would be the
            // same branch, so the selector is turned off. This dereferences currentBranch whenever
            // allowToChangeBaseBranch is true.
            if (allowToChangeBaseBranch && currentBranch.IsMainBranch())
                allowToChangeBaseBranch = false;

            mRepSpec = repSpec;
            mSelectedBranchBase = branchBase;
            mMainBranch = mainBranch;
            mCurrentBranch = currentBranch;
            mChangesetId = changesetId;

            Title = PlasticLocalization.GetString(
                PlasticLocalization.Name.CreateBranchDialogTitle);

            Width = DIALOG_WIDTH;

            BuildComponents(
                branchBase,
                mainBranch,
                currentBranch,
                explanation,
                allowSwitchToBranch,
                allowToChangeBaseBranch,
                proposedBranchName);
        }

        /// <summary>
        /// Each handler is unhooked with the same delegate it was set with. The radio buttons exist
        /// only when the branch selector was built, and the task panel only when an issue tracker
        /// was found, hence the null checks.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mCreateButton, CreateButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCancelButton, CancelButton_Click);
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mBranchModeTabControl, BranchModeTabControl_SelectionChanged);

            if (mMainBranchRadioButton != null)
                mEventExceptionsCatcher.UnsetClickEvent(mMainBranchRadioButton, MainBranchRadioButton_Click);
            if (mCurrentBranchRadioButton != null)
                mEventExceptionsCatcher.UnsetClickEvent(mCurrentBranchRadioButton, CurrentBranchRadioButton_Click);

            if (mCreateBranchManualModePanel != null)
                mCreateBranchManualModePanel.Dispose();
            if (mCreateBranchTaskModePanel != null)
                mCreateBranchTaskModePanel.Dispose();
        }

        /// <summary>
        /// Called by the task-mode panel; it takes the same validation path as the Create button.
        /// </summary>
        void CreateBranchTaskModePanel.ICreateBranchDialog.CreateBranch()
        {
            BranchCreationValidation.AsyncValidation(
                GetBranchCreationData(), this, mProgressControls);
        }

        /// <summary>
        /// The name, comments and task data come from whichever tab is selected, so switching tabs
        /// changes the source. Base branch and changeset come from dialog state, and the switch
        /// flag comes from the checkbox.
        /// </summary>
        BranchCreationData GetBranchCreationData()
        {
            ICreateBranchView createBranchPanel = (ICreateBranchView)
                ((TabItem)mBranchModeTabControl.SelectedItem).Content;

            return new BranchCreationData(
                mRepSpec,
                mSelectedBranchBase,
                mChangesetId,
                createBranchPanel.GetBranchName(),
                createBranchPanel.GetComments(),
                createBranchPanel.GetTaskToMarkAsOpenData(),
                mStbCheckBox.IsChecked.Value);
        }

        /// <summary>
        /// The issue-tracker lookup runs on a worker through a modal waiter. The after-operation
        /// delegate hides the progress and then handles one of three outcomes: it shows the error
        /// and keeps only the manual tab, focuses the manual panel when no tracker is configured,
        /// or adds and selects a "Task" tab. It must run after the constructor because it uses
        /// mProgressControls, mCreateButton and mValidationArea.
        /// </summary>
        void LoadBranchMode(IGlobalConfig globalConfig)
        {
            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.ConnectingToIssueTracker));

            IIssueTrackerExtension extension = null;
            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    extension = PlasticGui.Plastic.API.GetIssueTracker(globalConfig, mRepSpec);
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // If extension is null it means no Issue Tracker was configured
                    if (extension == null || extension.Extension == null)
                    {
                        mCreateBranchManualModePanel.FocusFirstEntry();
                        return;
                    }

                    mCreateBranchTaskModePanel = new CreateBranchTaskModePanel(
                        extension, mCreateButton, this, mValidationArea);

                    TabItem tabItemForTask = TabView.CreateTabItem(
                        PlasticLocalization.GetString(PlasticLocalization.Name.Task));

                    tabItemForTask.Content = mCreateBranchTaskModePanel;
                    TabView.AddTabItems(mBranchModeTabControl, tabItemForTask);

                    // The manual tab sits at index 0, so with one added tab this selects index 1,
                    // the new Task tab.
                    mBranchModeTabControl.SelectedIndex = mBranchModeTabControl.ItemCount - 1;

                    mCreateBranchTaskModePanel.FocusFirstEntry();
                });
        }

        /// <summary>
        /// Builds the data from the current tab and validates it asynchronously, reporting progress
        /// and messages through mProgressControls.
        /// </summary>
        void CreateButton_Click(object sender, EventArgs e)
        {
            BranchCreationValidation.AsyncValidation(
                GetBranchCreationData(), this, mProgressControls);
        }

        void CancelButton_Click(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        /// <summary>
        /// Re-evaluates the Create button for the newly selected panel. For example, switching to a
        /// Task tab whose name is still empty disables the button, even if the Manual tab held a
        /// name.
        /// </summary>
        void BranchModeTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mBranchModeTabControl.SelectedItem == null)
                return;

            // The "as" cast guards against content that is not a branch-creation view.
            ICreateBranchView createBranchPanel = ((TabItem)mBranchModeTabControl.SelectedItem).Content as ICreateBranchView;

            if (createBranchPanel == null)
                return;

            mCreateButton.IsEnabled = !string.IsNullOrEmpty(createBranchPanel.GetBranchName());
        }

        /// <summary>
        /// Changing the selection only retargets mSelectedBranchBase; the result reads it when
        /// GetBranchCreationData runs.
        /// </summary>
        void CurrentBranchRadioButton_Click(object sender, RoutedEventArgs e)
        {
            mSelectedBranchBase = mCurrentBranch;
        }

        void MainBranchRadioButton_Click(object sender, RoutedEventArgs e)
        {
            mSelectedBranchBase = mMainBranch;
        }

        /// <summary>
        /// Order matters here: mCreateButton is created and disabled before
        /// CreateBranchModeTabPanel hands it to the manual panel to toggle, and mValidationArea
        /// must exist before mProgressControls wraps its progress and label. When the branch
        /// selector is shown, BuildTopPanel replaces the text title set here with the selector
        /// panel.
        /// </summary>
        void BuildComponents(
            BranchInfo baseBranch,
            BranchInfo mainBranch,
            BranchInfo currentBranch,
            string explanation,
            bool allowSwitchToBranch,
            bool allowToChangeBaseBranch,
            string proposedBranchName)
        {
            string title = allowToChangeBaseBranch ?
                PlasticLocalization.GetString(PlasticLocalization.Name.SelectBranchToCreate) :
                PlasticLocalization.GetString(PlasticLocalization.Name.CreateBranchDialogTitle);

            SetTitle(title);

            BuildTopPanel(baseBranch, mainBranch, currentBranch, explanation, allowToChangeBaseBranch);

            mStbCheckBox = Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.MoveWorkspaceToCreatedBranchAndResume));
            // Checked and enabled both follow allowSwitchToBranch: when switching is not allowed,
            // the box is unchecked and locked.
            mStbCheckBox.IsChecked = allowSwitchToBranch;
            mStbCheckBox.IsEnabled = allowSwitchToBranch;

            mCreateButton = Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CreateBranchButton));
            mCreateButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(
                mCreateButton, CreateButton_Click);
            // Starts disabled; the manual panel's name handler or a tab change enables it once a
            // name is present.
            mCreateButton.IsEnabled = false;

            mCancelButton = Buttons.CreateButton(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(
                mCancelButton, CancelButton_Click);

            AddComponents(
                CreateBranchModeTabPanel(mCreateButton, proposedBranchName),
                mStbCheckBox);

            mValidationArea = new ValidationArea();
            AddLeftPanelInButtonsArea(mValidationArea);
            AddButtons(mCreateButton, mCancelButton, null);

            // The third argument is null; the progress UI lives in the validation area to the left
            // of the buttons.
            mProgressControls = new ProgressControlsForDialogs(
                mValidationArea.Progress, mValidationArea.Label, null);
        }

        void BuildTopPanel(
            BranchInfo baseBranch,
            BranchInfo mainBranch,
            BranchInfo currentBranch,
            string explanation,
            bool allowToChangeBaseBranch)
        {
            // Removes the header's bottom margin so the tab control sits directly below it.
            HeaderPanel.Margin = HeaderPanel.Margin.WithBottom(0);

            // In selector mode, the title slot holds the radio-button panel and no explanation is
            // set.
            if (allowToChangeBaseBranch)
            {
                SetTitle(
                    BuildBranchSelectionPanel(baseBranch, mainBranch, currentBranch));
                return;
            }

            // Every fixed-base case prefixes the explanation with the localized
            // CreateBranchFromLabel text.
            SetExplanation(string.Format("{0} {1}",
                PlasticLocalization.GetString(PlasticLocalization.Name.CreateBranchFromLabel), explanation));
        }

        /// <summary>
        /// Builds two radio buttons, each followed by a description text indented 25 units. Which
        /// button starts checked is decided by Equals against the base branch.
        /// </summary>
        Panel BuildBranchSelectionPanel(
            BranchInfo baseBranch,
            BranchInfo mainBranch,
            BranchInfo currentBranch)
        {
            StackPanel panel = new StackPanel();
            panel.Orientation = Avalonia.Layout.Orientation.Vertical;

            mMainBranchRadioButton = Buttons.CreateRadioButton(
                GetBranchName.FromFullBranchName(mainBranch.Name));
            mMainBranchRadioButton.FontWeight = Avalonia.Media.FontWeight.SemiBold;
            mMainBranchRadioButton.MinHeight = 0;
            // Only one button starts checked when baseBranch equals exactly one of the two;
            // CreateBranchFromMainOrCurrentBranchAsync passes mainBranch, so "main" starts
            // checked.
            mMainBranchRadioButton.IsChecked = baseBranch.Equals(mainBranch);
            mEventExceptionsCatcher.SetClickEvent(
                mMainBranchRadioButton, MainBranchRadioButton_Click);

            TextBlock mainBranchTextBlock = TextBlocks.CreateMultilineTextDescriptorBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.CreateBranchMainModeText));
            TextBlocks.AddDescriptionClass(mainBranchTextBlock);
            mainBranchTextBlock.Margin = new Avalonia.Thickness(25, 0, 0, 0);

            panel.Children.Add(mMainBranchRadioButton);
            panel.Children.Add(mainBranchTextBlock);

            mCurrentBranchRadioButton = Buttons.CreateRadioButton(
                GetBranchName.FromFullBranchName(currentBranch.BranchName));
            mCurrentBranchRadioButton.IsChecked = baseBranch.Equals(currentBranch);
            mCurrentBranchRadioButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop;
            mCurrentBranchRadioButton.FontWeight = Avalonia.Media.FontWeight.SemiBold;
            mCurrentBranchRadioButton.MinHeight = 0;
            mEventExceptionsCatcher.SetClickEvent(
                mCurrentBranchRadioButton, CurrentBranchRadioButton_Click);

            TextBlock currentBranchTextBlock = TextBlocks.CreateMultilineTextDescriptorBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.CreateBranchCurrentModeText));
            TextBlocks.AddDescriptionClass(currentBranchTextBlock);
            currentBranchTextBlock.Margin = new Avalonia.Thickness(25, 0, 0, 0);

            panel.Children.Add(mCurrentBranchRadioButton);
            panel.Children.Add(currentBranchTextBlock);

            return panel;
        }

        /// <summary>
        /// The Manual tab is the only tab at first, at index 0; LoadBranchMode may append a Task
        /// tab after it.
        /// </summary>
        Panel CreateBranchModeTabPanel(
            Control controlToEnableSelectionDidChange,
            string proposedBranchName)
        {
            mCreateBranchManualModePanel = new CreateBranchManualModePanel(
                controlToEnableSelectionDidChange, proposedBranchName);

            TabItem tabItemForText = TabView.CreateTabItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.Manual));
            tabItemForText.Content = mCreateBranchManualModePanel;

            mBranchModeTabControl = TabView.CreateTabControl(tabItemForText);
            // Keeps the theme's dialog top padding but zeroes the sides and bottom.
            mBranchModeTabControl.Padding = new Avalonia.Thickness(0, ThemePaddings.GetPadding(ThemePaddings.Name.DialogPadding).Top, 0, 0);

            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mBranchModeTabControl, BranchModeTabControl_SelectionChanged);

            return EntriesPacker.CreateVPanel(mBranchModeTabControl);
        }

        IProgressControls mProgressControls;
        TabControl mBranchModeTabControl;
        CreateBranchManualModePanel mCreateBranchManualModePanel;
        CreateBranchTaskModePanel mCreateBranchTaskModePanel;
        CheckBox mStbCheckBox;
        Button mCreateButton;
        Button mCancelButton;
        RadioButton mMainBranchRadioButton;
        RadioButton mCurrentBranchRadioButton;

        /// <summary>
        /// One catcher registers every handler in this dialog, so Dispose must unset them through
        /// it.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly BranchInfo mMainBranch;
        readonly RepositorySpec mRepSpec;
        readonly BranchInfo mCurrentBranch;
        readonly long mChangesetId;
        /// <summary>
        /// Not readonly because the radio-button handlers replace it; every other branch and
        /// changeset field stays fixed after construction.
        /// </summary>
        BranchInfo mSelectedBranchBase;
        ValidationArea mValidationArea;

        const int DIALOG_WIDTH = 680;
    }
}
