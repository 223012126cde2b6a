/*
 * Shows a modal dialog that collects a sync view name plus source and destination repository
 * specs, and returns them as SyncViewCreationData. The constructor builds the controls and seeds a
 * CreateSyncViewDialogUserAssistant with the stored sync views and the default local and cloud
 * servers. It prefills the entries from the assistant, then runs the assistant's calculation on a
 * modal waiter and refreshes the entries when that finishes. If a repository still has to be
 * created, an inline panel offers to create it. Create runs synchronous checks and then hands off
 * to CreateSyncViewValidation.AsyncValidate, and Dispose detaches the click handlers that
 * BuildComponents attached.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.Exceptions;

using Codice.Client.Common;
using static Codice.Client.Common.GuiMessage;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.CreateSyncViewDialog;
using PlasticGui.WorkspaceWindow.Sync;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.ExplorerDialogs;

namespace PlasticAvalonia.Home.Repositories.Dialogs
{
    /// <summary>
    /// Doubles as the IProgressControls target for validation: errors go to the validation area
    /// below the form, and notification, warning and success messages are dropped.
    /// </summary>
    internal class CreateSyncViewDialog : PlasticDialog, IProgressControls, IDisposable
    {
        internal Button CreateButton
        {
            get { return mCreateButton; }
        }

        /// <summary>
        /// Shows the dialog modally over the window and reads the three entries after it closes,
        /// even on cancel; callers tell the cases apart through Result, which is true only for
        /// DialogResult.Ok. On any exception the error goes to ExceptionsHandler and a new
        /// SyncViewCreationData is returned without any field set here.
        /// </summary>
        internal static async Task<SyncViewCreationData> CreateSyncViewAsync(
            IPlasticWebRestApi restApi, string repSpec, Window window)
        {
            try
            {
                // Disposing after the dialog closes removes the click handlers registered in
                // BuildComponents and CreateRepositoryView.
                using (CreateSyncViewDialog dialog = new CreateSyncViewDialog(restApi, repSpec))
                {
                    DialogResult dialogResult = await dialog.ShowDialog<DialogResult>(window);

                    // The entries are still readable once ShowDialog has returned, so this
                    // snapshot reflects whatever the user left in them.
                    SyncViewCreationData creationData = dialog.GetCreationData();
                    creationData.Result = dialogResult == DialogResult.Ok;

                    return creationData;
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
                return new SyncViewCreationData();
            }
        }

        /// <summary>
        /// The call order matters: BuildComponents creates the text boxes and buttons that the
        /// later steps write to, and InitializeUserAssistant must run before InitializeDialogData
        /// and AsyncCalculateData, which both read mUserAssistant.
        /// </summary>
        CreateSyncViewDialog(IPlasticWebRestApi restApi, string repSpec)
        {
            mRestApi = restApi;

            Title = PlasticLocalization.GetString(PlasticLocalization.Name.CreateSyncViewDialogTitle);
            Width = DIALOG_WIDTH;

            BuildComponents();
            InitializeUserAssistant(repSpec);
            InitializeDialogData();
            AsyncCalculateData();

            // The returned task is not awaited; the constructor only requests focus on the name
            // box.
            mSyncViewNameEntry.FocusAsync();
        }

        /// <summary>
        /// Builds a new object from the current text of the three entries on every call, so the
        /// validation steps and CreateSyncViewAsync each see the latest values.
        /// </summary>
        SyncViewCreationData GetCreationData()
        {
            return new SyncViewCreationData
            {
                SyncViewName = mSyncViewNameEntry.Text,
                SourceRepSpec = mSourceRepositoryEntry.Text,
                DestinationRepSpec = mDestinationRepositoryEntry.Text
            };
        }

        /// <summary>
        /// Unsets the same five handler and button pairs that were set through
        /// mEventExceptionsCatcher.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mBrowseSourceRepositoryButton, BrowseSourceRepositoryButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mBrowseDestinationRepositoryButton, BrowseDestinationRepositoryButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCreateRepositoryButton, CreateRepositoryButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCreateButton, OkButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Click);
        }

        /// <summary>
        /// The same CreateSyncViewRepositoryOperations instance is shared by the assistant, by
        /// CreateRepositoryButton_Click and by ValidateInput.
        /// </summary>
        void InitializeUserAssistant(string userRepSpec)
        {
            mRepositoryOperations = new CreateSyncViewRepositoryOperations();

            List<SyncView> syncViews = SyncViewDataStore.ReadSyncViews();
            string localServer = ClientConfig.Get().GetDefaultServer();
            string cloudServer = PlasticGuiConfig.Get().Configuration.DefaultCloudServer;

            mUserAssistant = new CreateSyncViewDialogUserAssistant(
                syncViews, localServer, cloudServer,
                mRepositoryOperations, userRepSpec);
        }

        /// <summary>
        /// The create-repository panel starts hidden and the entries get the assistant's values
        /// before the background calculation runs; UpdateDialogData overwrites both repository
        /// entries later.
        /// </summary>
        void InitializeDialogData()
        {
            mCreateRepositoryView.IsVisible = false;

            mSourceRepositoryEntry.Text = mUserAssistant.GetSourceRepSpec();
            mDestinationRepositoryEntry.Text = mUserAssistant.GetDestinationRepSpec();
            mSyncViewNameEntry.Text = mUserAssistant.GetProposedSyncViewName();
        }

        /// <summary>
        /// Create stays disabled while the calculation runs. The completion callback enables it
        /// again whether or not the calculation failed, and it refreshes the dialog in both cases.
        /// </summary>
        void AsyncCalculateData()
        {
            mCreateButton.IsEnabled = false;

            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter();
            waiter.Execute(
                () =>
                {
                    mUserAssistant.CalculateData();
                },
                () =>
                {
                    mCreateButton.IsEnabled = true;

                    if (waiter.Exception != null)
                    {
                        ((IProgressControls)this).ShowError(waiter.Exception.Message);
                    }

                    UpdateDialogData();
                });
        }

        /// <summary>
        /// A missing source repository takes precedence: when it must be created, only its message
        /// is shown and the destination is not checked. When neither needs creating, the panel
        /// keeps its current visibility.
        /// </summary>
        void UpdateDialogData()
        {
            mSourceRepositoryEntry.Text = mUserAssistant.GetSourceRepSpec();
            mDestinationRepositoryEntry.Text = mUserAssistant.GetDestinationRepSpec();

            if (mUserAssistant.NeedToCreateSourceRepository())
            {
                mCreateRepositoryView.IsVisible = true;
                mNoRepositoryLabel.Text = string.Format(
                    PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryDoesntExistForCreateSyncviewDialog),
                    mUserAssistant.GetSourceRepSpecToBeCreated());
                return;
            }

            if (mUserAssistant.NeedToCreateDestinationRepository())
            {
                mCreateRepositoryView.IsVisible = true;
                mNoRepositoryLabel.Text = string.Format(
                    PlasticLocalization.GetString(PlasticLocalization.Name.DestinationRepositoryDoesntExistForCreateSyncviewDialog),
                    mUserAssistant.GetDestinationRepSpecToBeCreated());
                return;
            }
        }

        /// <summary>
        /// Errors go to the validation area through mProgressControls.
        /// </summary>
        void IProgressControls.ShowError(string error)
        {
            mProgressControls.ShowError(error);
        }

        /// <summary>
        /// Progress messages are shown as notifications of the inner controls.
        /// </summary>
        void IProgressControls.ShowProgress(string message)
        {
            mProgressControls.ShowNotification(message);
        }

        void IProgressControls.HideProgress()
        {
            mProgressControls.HideProgress();
        }

        /// <summary>
        /// Only errors and progress are shown; these three calls are accepted and ignored.
        /// </summary>
        void IProgressControls.ShowNotification(string message)
        {
        }
        void IProgressControls.ShowWarning(string message)
        {
        }
        void IProgressControls.ShowSuccess(string message)
        {
        }

        /// <summary>
        /// Opens the repository explorer on the source server the assistant reports. A null result
        /// means nothing was chosen, and the entry is left alone. Because the method is async void,
        /// exceptions are caught here so they do not escape the event.
        /// </summary>
        async void BrowseSourceRepositoryButton_Click(object sender, EventArgs e)
        {
            try
            {
                RepositoryInfo selectedRepository = await RepositoryExplorerDialog.AskForRepositoryAsync(
                    mRestApi,
                    this,
                    new PlasticGuiMessage(this),
                    mUserAssistant.GetSourceServer());

                if (selectedRepository == null)
                    return;

                // Writes the choice as name@server; for example, name "main" on server
                // "localhost:8087" gives "main@localhost:8087".
                mSourceRepositoryEntry.Text = string.Format("{0}@{1}",
                    selectedRepository.Name, selectedRepository.Server);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Mirrors the source browse handler, but it starts from the destination server and fills
        /// the destination entry.
        /// </summary>
        async void BrowseDestinationRepositoryButton_Click(object sender, EventArgs e)
        {
            try
            {
                RepositoryInfo selectedRepository = await RepositoryExplorerDialog.AskForRepositoryAsync(
                    mRestApi,
                    this,
                    new PlasticGuiMessage(this),
                    mUserAssistant.GetDestinationServer());

                if (selectedRepository == null)
                    return;

                mDestinationRepositoryEntry.Text = string.Format("{0}@{1}",
                    selectedRepository.Name, selectedRepository.Server);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Creates the repository that the assistant picks, on a modal waiter. The button stays
        /// disabled until the callback runs, which prevents a second request while one is in
        /// progress.
        /// </summary>
        void CreateRepositoryButton_Click(object sender, EventArgs e)
        {
            mCreateRepositoryButton.IsEnabled = false;

            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter();
            waiter.Execute(
                () =>
                {
                    mRepositoryOperations.CreateRepository(
                        mUserAssistant.GetRepSpecToBeCreated());
                },
                () =>
                {
                    mCreateRepositoryButton.IsEnabled = true;

                    // On failure the error is shown and the panel stays visible, so the user can
                    // retry.
                    if (waiter.Exception != null)
                    {
                        ((IProgressControls)this).ShowError(waiter.Exception.Message);
                        return;
                    }

                    mCreateRepositoryView.IsVisible = false;

                    // Both checks can be true, and then both entries are rewritten with the specs
                    // that were meant to be created.
                    if (mUserAssistant.NeedToCreateSourceRepository())
                    {
                        mSourceRepositoryEntry.Text = mUserAssistant.GetSourceRepSpecToBeCreated();
                    }

                    if (mUserAssistant.NeedToCreateDestinationRepository())
                    {
                        mDestinationRepositoryEntry.Text = mUserAssistant.GetDestinationRepSpecToBeCreated();
                    }
                });
        }

        /// <summary>
        /// Clears any previous message first. If the synchronous input check fails, the
        /// asynchronous validation is not started.
        /// </summary>
        void OkButton_Click(object sender, EventArgs e)
        {
            mProgressControls.HideProgress();

            if (!ValidateInput())
                return;

            // The dialog is passed twice, and a fresh snapshot of the entries is taken for the
            // asynchronous validation.
            CreateSyncViewValidation.AsyncValidate(GetCreationData(), this, this);
        }

        /// <summary>
        /// Checks the current entries against mRepositoryOperations and shows the error text in the
        /// validation area when they fail. Returns the same IsOk flag it tested.
        /// </summary>
        bool ValidateInput()
        {
            CreateSyncViewValidationResult validation = CreateSyncViewValidation.ValidateInput(
                GetCreationData(), mRepositoryOperations);

            if (!validation.IsOk)
                ((IProgressControls)this).ShowError(validation.GetErrorString());

            return validation.IsOk;
        }

        void CancelButton_Click(object sender, EventArgs e)
        {
            // Closing with Cancel makes CreateSyncViewAsync set Result to false.
            Close(DialogResult.Cancel);
        }

        /// <summary>
        /// mCreateRepositoryView is built before AddComponents so that it takes its place in the
        /// layout while hidden. The progress controls are created last because they need the
        /// validation area and both buttons.
        /// </summary>
        void BuildComponents()
        {
            SetTitle(PlasticLocalization.GetString(PlasticLocalization.Name.CreateSyncViewDialogTitle));
            SetExplanation(GetExplanationText());

            mCreateRepositoryView = CreateRepositoryView();

            AddComponents(
                CreateSyncViewNameView(),
                CreateRepositoriesView(),
                mCreateRepositoryView);

            ValidationArea validationArea = new ValidationArea();
            AddLeftPanelInButtonsArea(validationArea);

            mCreateButton = ControlBuilder.Buttons.CreatePrimaryButton(
                    PlasticLocalization.GetString(PlasticLocalization.Name.CreateButton));
            // IsDefault lets Enter trigger Create, and IsCancel on the cancel button lets Escape
            // trigger Cancel.
            mCreateButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(mCreateButton, OkButton_Click);

            mCancelButton = ControlBuilder.Buttons.CreateButton(
                    PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Click);

            AddButtons(mCreateButton, mCancelButton);

            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label,
                mCreateButton, mCancelButton);
        }

        /// <summary>
        /// Stacks the localized name label above the name text box.
        /// </summary>
        Panel CreateSyncViewNameView()
        {
            TextBlock syncViewNameLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.SyncViewName) + ":");

            mSyncViewNameEntry = ControlBuilder.TextBoxes.CreateTextBox();

            return EntriesPacker.CreateVPanel(
                syncViewNameLabel,
                mSyncViewNameEntry);
        }

        /// <summary>
        /// Two equal star columns split the width evenly between the source and destination panels.
        /// The left margin on the destination panel keeps a 5-unit gap between them.
        /// </summary>
        Panel CreateRepositoriesView()
        {
            Grid repositoriesView = new Grid();

            ColumnDefinition srcColumnDefinition = new ColumnDefinition(50, GridUnitType.Star);
            ColumnDefinition destColumnDefinition = new ColumnDefinition(50, GridUnitType.Star);
            repositoriesView.ColumnDefinitions.Add(srcColumnDefinition);
            repositoriesView.ColumnDefinitions.Add(destColumnDefinition);

            Panel sourceRepositoryPanel = BuildSourceRepositoryView();
            Panel destinationRepositoryPanel = BuildDestinationRepositoryView();
            destinationRepositoryPanel.Margin = new Avalonia.Thickness(5, 0, 0, 0);

            Grid.SetColumn(sourceRepositoryPanel, 0);
            Grid.SetColumn(destinationRepositoryPanel, 1);

            repositoriesView.Children.Add(sourceRepositoryPanel);
            repositoriesView.Children.Add(destinationRepositoryPanel);

            return repositoriesView;
        }

        /// <summary>
        /// Docks the label, the source entry and its browse button in one panel. The entry's right
        /// margin keeps 5 units between the text box and the button.
        /// </summary>
        Panel BuildSourceRepositoryView()
        {
            DockPanel sourceRepositoryView = new DockPanel();

            TextBlock sourceRepositoryLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.SourceRepository) + ":");
            sourceRepositoryLabel.Margin = new Avalonia.Thickness(0, 0, 0, 5);

            mSourceRepositoryEntry = ControlBuilder.TextBoxes.CreateTextBox();
            mSourceRepositoryEntry.Margin = new Avalonia.Thickness(0, 0, 5, 0);

            mBrowseSourceRepositoryButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.Browse));
            mEventExceptionsCatcher.SetClickEvent(
                mBrowseSourceRepositoryButton, BrowseSourceRepositoryButton_Click);
            mBrowseSourceRepositoryButton.VerticalAlignment = VerticalAlignment.Center;

            sourceRepositoryView.AddChildren(sourceRepositoryLabel, null,
                        mSourceRepositoryEntry, mBrowseSourceRepositoryButton, null);
            return sourceRepositoryView;
        }

        /// <summary>
        /// Builds the same layout as the source panel for the destination repository, except that
        /// the entry is also vertically centered.
        /// </summary>
        Panel BuildDestinationRepositoryView()
        {
            DockPanel destinationRepositoryView = new DockPanel();

            TextBlock destinationRepositoryLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.DestinationRepository) + ":");
            destinationRepositoryLabel.Margin = new Avalonia.Thickness(0, 0, 0, 5);

            mDestinationRepositoryEntry = ControlBuilder.TextBoxes.CreateTextBox();
            mDestinationRepositoryEntry.Margin = new Avalonia.Thickness(0, 0, 5, 0);
            mDestinationRepositoryEntry.VerticalAlignment = VerticalAlignment.Center;

            mBrowseDestinationRepositoryButton = ControlBuilder.Buttons.CreateButton("...");
            mEventExceptionsCatcher.SetClickEvent(
                mBrowseDestinationRepositoryButton, BrowseDestinationRepositoryButton_Click);
            mBrowseDestinationRepositoryButton.VerticalAlignment = VerticalAlignment.Center;

            destinationRepositoryView.AddChildren(
                destinationRepositoryLabel, null,
                mDestinationRepositoryEntry, mBrowseDestinationRepositoryButton, null);

            return destinationRepositoryView;
        }

        /// <summary>
        /// Holds the message label and its create button. The label text is filled in by
        /// UpdateDialogData when a repository is missing.
        /// </summary>
        Panel CreateRepositoryView()
        {
            mNoRepositoryLabel = ControlBuilder.TextBlocks.CreateTextBlock();

            mCreateRepositoryButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CreateButton));

            mEventExceptionsCatcher.SetClickEvent(
                mCreateRepositoryButton, CreateRepositoryButton_Click);

            return EntriesPacker.CreateHPanel(
                spacing: 5,
                mNoRepositoryLabel,
                mCreateRepositoryButton);
        }

        /// <summary>
        /// Chooses the cloud or LAN explanation from the edition and appends the bold help text.
        /// For example, "X" and "Y" become "X. Y.".
        /// </summary>
        string GetExplanationText()
        {
            string syncViewExplanation = EditionToken.IsCloudEdition() ?
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CreateSyncViewCloudExplanation) :
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CreateSyncViewLanExplanation);

            string boldHelp = PlasticLocalization.GetString(
                PlasticLocalization.Name.CreateSyncViewBoldHelp);

            return string.Format("{0}. {1}.",
                syncViewExplanation,
                boldHelp);
        }

        TextBlock mNoRepositoryLabel;
        TextBox mSyncViewNameEntry;
        TextBox mSourceRepositoryEntry;
        TextBox mDestinationRepositoryEntry;

        Button mCreateButton;
        Button mCancelButton;
        Button mBrowseSourceRepositoryButton;
        Button mBrowseDestinationRepositoryButton;
        Button mCreateRepositoryButton;

        Panel mCreateRepositoryView;

        /// <summary>
        /// The same catcher instance must be used to set and unset each handler so that Dispose can
        /// detach them.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        IProgressControls mProgressControls;
        CreateSyncViewRepositoryOperations mRepositoryOperations;
        CreateSyncViewDialogUserAssistant mUserAssistant;

        /// <summary>
        /// Fixed width in device-independent units that the constructor assigns to Width.
        /// </summary>
        const int DIALOG_WIDTH = 750;

        /// <summary>
        /// Passed to RepositoryExplorerDialog so that both browse buttons can list repositories.
        /// </summary>
        readonly IPlasticWebRestApi mRestApi;
    }
}
