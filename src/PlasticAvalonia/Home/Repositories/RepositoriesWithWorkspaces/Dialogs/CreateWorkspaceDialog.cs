/*
 * Shows a modal dialog that collects a repository, a workspace name, a path and, where offered, a
 * dynamic-workspace flag, then returns them as WorkspaceCreationData. Static entry points build
 * the dialog, await it, and read the control values after it closes. The constructor builds the
 * controls into readonly fields through out parameters. It then either locks the combo to one
 * proposed repository or loads the repository list on a background waiter. Selecting a repository
 * rewrites the proposed name and path, Create trims the input and hands it to
 * WorkspaceCreationValidation, and Dispose detaches every handler attached through the shared
 * EventExceptionsCatcher.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Avalonia.Controls;
using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.ControlBuilder;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Codice.CM.Common;
using Codice.Utils;
using Codice.Client.Common;
using static Codice.Client.Common.GuiMessage;
using Codice.Client.Common.Specs.Generators;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Home.Repositories;
using PlasticGui.WorkspaceWindow.Home.Workspaces;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.ExplorerDialogs;
using PlasticGui.WorkspaceWindow.Home;
using Avalonia.Controls.Primitives;
using Avalonia;

namespace PlasticAvalonia.Home.Repositories.RepositoriesWithWorkspaces.Dialogs
{
    internal class CreateWorkspaceDialog : PlasticDialog, IDisposable
    {
        private readonly ComboBox mRepositoryComboBox;
        private readonly Button mExploreRepositoriesButton;
        private readonly Button mNewRepositoryButton;
        private readonly TextBox mWkName;
        private readonly TextBox mPath;
        private readonly Button mBrowseButton;
        private readonly CheckBox mMakeWorkspaceDynamicCheckBox;
        /// <summary>
        /// Stays null, together with mMakeWorkspaceDynamicCheckBox, unless CreateCheckBoxArea finds
        /// Windows and a running PlasticFS process, so every use must check for null.
        /// </summary>
        private readonly Button mLearnMoreLinkLabel;
        private readonly Button mCreateButton;
        private readonly Button mCancelButton;
        /// <summary>
        /// Always a ProgressControlsForDialogs built in BuildComponents, which the
        /// NotificationLabel accessor relies on when it casts.
        /// </summary>
        private readonly IProgressControls mProgressControls;
        private readonly CreateWorkspaceDialogUserAssistant mCreateWorkspaceDialogUserAssistant;
        private readonly bool mbIsGluon;
        private readonly IPlasticWebRestApi mRestApi;
        /// <summary>
        /// The same catcher instance must attach and detach the handlers, because Dispose unsets
        /// each handler through it.
        /// </summary>
        private readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        private const int DIALOG_WIDTH = 650;
        /// <summary>
        /// Used both as the label offset passed to EntriesPacker and as the checkbox's left margin.
        /// </summary>
        private const int HORIZONTAL_ALIGNMENT = 200;

        internal TextBox WorkspaceNameEntry { get { return mWkName; } }
        internal TextBox WorkspacePathEntry { get { return mPath; } }
        internal Button CreateButton { get { return mCreateButton; } }
        internal Button CancelButton { get { return mCancelButton; } }
        internal Button ExploreRepositoriesButton { get { return mExploreRepositoriesButton; } }
        internal ComboBox RepositoriesComboBox { get { return mRepositoryComboBox; } }
        /// <summary>
        /// The cast cannot fail here, because BuildComponents assigns a ProgressControlsForDialogs
        /// to mProgressControls.
        /// </summary>
        internal TextBox NotificationLabel { get { return ((ProgressControlsForDialogs)mProgressControls).NotificationLabel; } }
        internal CheckBox MakeWorkspaceDynamicCheckBox { get { return mMakeWorkspaceDynamicCheckBox; } }
        /// <summary>
        /// Appends a fixed alpha marker to the localized label, so a label "X" becomes "X
        /// (alpha).".
        /// </summary>
        internal static string GetMakeThisWorkspaceDynamicCheckBoxMessage()
        {
            return string.Format(
                "{0} (alpha).",
                PlasticLocalization.GetString(PlasticLocalization.Name.MakeWorkspaceDynamicCheckBoxLabel));
        }

        /// <summary>
        /// Lets the user pick any repository: there is no proposed spec, and a real
        /// PlasticFsProcess decides whether the dynamic checkbox appears.
        /// </summary>
        internal static async Task<WorkspaceCreationData> CreateWorkspaceForWorkspacesViewAsync(
            IPlasticWebRestApi restApi,
            Window window,
            bool bIsGluon)
        {
            return await CreateWorkspaceAsync(
                restApi, window, null, bIsGluon, false, new PlasticFsProcess());
        }

        /// <summary>
        /// Passing true for the home-panel flag locks the combo to proposedRepositorySpec and
        /// changes the title and Create button text.
        /// </summary>
        internal static async Task<WorkspaceCreationData> CreateWorkspaceForHomePanelAsync(
            IPlasticWebRestApi restApi,
            Window window,
            RepositorySpec proposedRepositorySpec,
            bool bIsGluon)
        {
            return await CreateWorkspaceAsync(
                restApi, window, proposedRepositorySpec, bIsGluon, true, new PlasticFsProcess());
        }

        /// <summary>
        /// Same as the three-argument overload but accepts a proposed repository and an
        /// IPlasticFsProcess from the caller, which decides whether the dynamic option is offered.
        /// </summary>
        internal static async Task<WorkspaceCreationData> CreateWorkspaceForWorkspacesViewAsync(
            IPlasticWebRestApi restApi,
            Window window,
            RepositorySpec proposedRepositorySpec,
            bool bIsGluon,
            IPlasticFsProcess processChecker)
        {
            return await CreateWorkspaceAsync(
                restApi,
                window,
                proposedRepositorySpec,
                bIsGluon,
                false,
                processChecker);
        }

        static async Task<WorkspaceCreationData> CreateWorkspaceAsync(
            IPlasticWebRestApi restApi,
            Window window,
            RepositorySpec proposedRepositorySpec,
            bool bIsGluon,
            bool bIsForHomePanel,
            IPlasticFsProcess plasticFsProcess)
        {
            try
            {
                using (CreateWorkspaceDialog dialog = new CreateWorkspaceDialog(
                    restApi, proposedRepositorySpec, bIsGluon, bIsForHomePanel, plasticFsProcess))
                {
                    // Control values are read below whatever the result, so a cancelled dialog
                    // still returns its typed name and path, with Result set to false.
                    DialogResult dialogResult = await dialog.ShowDialog<DialogResult>(window);

                    RepositorySpec selectedRepository =
                        (RepositorySpec)dialog.mRepositoryComboBox.SelectedItem;
                    string workspaceName = dialog.mWkName.Text;
                    string workspacePath = dialog.mPath.Text;
                    string repository = selectedRepository?.ToString();
                    bool isGluon = bIsGluon;
                    // The checkbox may be null when the dynamic option was not built, and a null
                    // or unchecked box both give false.
                    bool makeDynamic =
                        dialog.mMakeWorkspaceDynamicCheckBox?.IsChecked == true;

                    WorkspaceCreationData result = new WorkspaceCreationData(
                        workspaceName, workspacePath, repository, isGluon, makeDynamic
                    )
                    { Result = dialogResult == DialogResult.Ok };
                    return result;
                }
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
                // Any failure while building or showing the dialog is reported through
                // ExceptionsHandler, and callers receive the default value of
                // WorkspaceCreationData instead of a filled result.
                return default(WorkspaceCreationData);
            }
        }

        /// <summary>
        /// Detaches each handler attached in BuildComponents and the Create*Area helpers, so the
        /// dialog's methods stop being reachable from its controls after the using block in
        /// CreateWorkspaceAsync ends.
        /// </summary>
        void System.IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mBrowseButton, BrowseButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(
                mExploreRepositoriesButton, ExploreRepositoriesButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(
                mNewRepositoryButton, NewRepositoryButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(mCreateButton, CreateButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Clicked);
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mRepositoryComboBox, RepositoryComboBox_Changed);
            // The link label exists only when the dynamic option was offered, so it is detached
            // only then.
            if (mLearnMoreLinkLabel != null)
                mEventExceptionsCatcher.UnsetClickEvent(
                    mLearnMoreLinkLabel, LearnModeLinkLabel_Clicked);
        }

        CreateWorkspaceDialog(
            IPlasticWebRestApi restApi,
            RepositorySpec proposedRepositorySpec,
            bool bIsGluon,
            bool bIsForHomePanel,
            IPlasticFsProcess plasticFsProcess)
        {
            mRestApi = restApi;
            mbIsGluon = bIsGluon;

            // Title is set before BuildComponents because BuildComponents reuses it as the header
            // text outside the home panel.
            Title = PlasticLocalization.GetString(
                bIsForHomePanel ? PlasticLocalization.Name.CreateWorkspace :
                    PlasticLocalization.Name.CreateWorkspaceLower);

            Width = DIALOG_WIDTH;

            // The assistant must exist before BuildComponents wires RepositoryComboBox_Changed,
            // since that handler calls it on every selection change, including the selections made
            // programmatically right after.
            mCreateWorkspaceDialogUserAssistant =
                CreateWorkspaceDialogUserAssistant.ForWkPathAndName(
                    PlasticGuiConfig.Get().Configuration.DefaultWorkspaceRoot,
                    Plastic.API.GetAllWorkspacesArray());

            // The readonly control fields can only be assigned in the constructor, so
            // BuildComponents returns them through out parameters.
            BuildComponents(
                bIsForHomePanel,
                proposedRepositorySpec,
                plasticFsProcess,
                out mRepositoryComboBox,
                out mExploreRepositoriesButton,
                out mNewRepositoryButton,
                out mWkName,
                out mPath,
                out mBrowseButton,
                out mMakeWorkspaceDynamicCheckBox,
                out mLearnMoreLinkLabel,
                out mCreateButton,
                out mCancelButton,
                out mProgressControls);

            if (bIsForHomePanel)
            {
                SetupViewForHomePanel(proposedRepositorySpec);
            }
            else
            {
                // Outside the home panel the combo starts empty and is filled asynchronously, so
                // SelectRepositoryInCombo does nothing until the list has been set.
                LoadRepositoriesInCombo.Load(
                    proposedRepositorySpec,
                    mProgressControls,
                    mRepositoryComboBox);
            }
        }

        void RepositoryComboBox_Changed(object sender, EventArgs e)
        {
            // A null selection, such as while the items source is replaced, leaves the name and
            // path untouched.
            if (mRepositoryComboBox.SelectedItem == null)
                return;

            // The current name and path are passed in so the assistant can base its next proposal
            // on them. Both text boxes are then overwritten with what it proposes.
            mCreateWorkspaceDialogUserAssistant.RepositoryChanged(
                ((RepositorySpec)mRepositoryComboBox.SelectedItem).Name,
                mWkName.Text,
                mPath.Text);

            mWkName.Text = mCreateWorkspaceDialogUserAssistant.GetProposedWorkspaceName();
            mPath.Text = mCreateWorkspaceDialogUserAssistant.GetProposedWorkspacePath();
        }

        async void BrowseButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Starts browsing from a default derived from the current path text.
                string result = await FileSystemOperation.GetDirectory(
                    this,
                    CreateWorkspaceDialogUserAssistant.GetDefaultPath(mPath.Text));

                // A null or empty result means no folder was chosen, so the current path is kept.
                if (string.IsNullOrEmpty(result))
                    return;

                mPath.Text = result;
                mPath.SelectAll();
                mPath.Focus();
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        async void ExploreRepositoriesButton_Clicked(object sender, EventArgs args)
        {
            try
            {
                RepositoryInfo chosenRepo =
                    await RepositoryExplorerDialog.AskForRepositoryAsync(
                        mRestApi, this, new PlasticGuiMessage(this));

                // A null result means the explorer was dismissed without a choice.
                if (chosenRepo == null)
                    return;

                SelectRepositoryInCombo(mRepositoryComboBox,chosenRepo.GetRepSpec());
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        async void NewRepositoryButton_Clicked(object sender, EventArgs args)
        {
            try
            {
                RepositoryCreationData repCreationData =
                    await CreateRepositoryDialog.CreateRepositoryAsync(
                        mRestApi,
                        this,
                        string.Empty,
                        PlasticGuiConfig.Get().Configuration.LastUsedRepServer,
                        ClientConfig.Get().GetWorkspaceServer());

                // A false Result means the creation dialog was cancelled, and no repository is
                // created.
                if (!repCreationData.Result)
                    return;

                mProgressControls.ShowProgress(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ProgressCreateRepository,
                        repCreationData.RepName));

                // The repository is created on the waiter's worker thread. repInfoResult is
                // captured by both delegates and read only in the after-operation delegate.
                IThreadWaiter waiter = ThreadWaiter.GetWaiter();
                RepositoryInfo repInfoResult = null;
                waiter.Execute(
                    /*threadOperationDelegate*/ delegate
                    {
                        repInfoResult = Plastic.API.CreateRepository(
                            repCreationData.ServerName,
                            repCreationData.RepName);
                    },
                    /*afterOperationDelegate*/ delegate
                    {
                        mProgressControls.HideProgress();

                        // On failure the error is shown and the combo is left unchanged. Otherwise
                        // the new repository is added to the list, or selected if already present.
                        if (waiter.Exception != null)
                        {
                            ExceptionsHandler.DisplayException(waiter.Exception);
                            return;
                        }

                        SelectRepositoryInCombo(mRepositoryComboBox, repInfoResult.GetRepSpec());
                    });
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        static void LearnModeLinkLabel_Clicked(object sender, RoutedEventArgs e)
        {
            OpenBrowser.TryOpen(UnityUrl.Documentation.DynamicWorkspaces());
        }

        /// <summary>
        /// Works only when ItemsSource is a List&lt;RepositorySpec&gt;, so it returns silently
        /// before the repository list has loaded.
        /// </summary>
        static void SelectRepositoryInCombo(ComboBox combo, RepositorySpec value)
        {
            List<RepositorySpec> comboList = combo.ItemsSource
                as List<RepositorySpec>;

            if (comboList == null)
                return;

            // Found by RepositorySpec equality, and an existing entry is just selected, without
            // adding a duplicate.
            int index = comboList.IndexOf(value);

            if (index >= 0)
            {
                combo.SelectedIndex = index;
                return;
            }

            comboList.Add(value);

            // Keeps the list sorted after the append by ordinal comparison of display strings. For
            // example, [alpha, gamma] plus beta becomes [alpha, beta, gamma], and "Zeta" sorts
            // before "alpha" because uppercase letters have lower ordinal values.
            comboList.Sort(delegate (RepositorySpec a, RepositorySpec b)
            {
                return string.Compare(
                    a.ToDisplayString(),
                    b.ToDisplayString(),
                    StringComparison.Ordinal);
            });

            combo.UpdateItems(comboList, value);
        }

        void CreateButton_Clicked(object sender, EventArgs e)
        {
            // Trims in place so the text boxes, and the values CreateWorkspaceAsync reads after
            // closing, match what is validated. Null text stays null.
            mWkName.Text = mWkName.Text?.Trim();
            mPath.Text = mPath.Text?.Trim();

            RepositorySpec repSpec = (RepositorySpec)mRepositoryComboBox.SelectedItem;

            WorkspaceCreationData wkCreationData = new WorkspaceCreationData(
                mWkName.Text, mPath.Text, repSpec?.ToString(), mbIsGluon, false);

            // Validation runs asynchronously with this dialog and its progress controls, so this
            // handler does not close the dialog itself.
            WorkspaceCreationValidation.AsyncValidation(
                wkCreationData, this, mProgressControls);
        }

        void CancelButton_Clicked(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        void SetupViewForHomePanel(RepositorySpec proposedRepositorySpec)
        {
            // A fresh one-element List<RepositorySpec> keeps the combo's items in the type
            // SelectRepositoryInCombo expects. Setting SelectedItem triggers
            // RepositoryComboBox_Changed, which fills in the proposed name and path.
            mRepositoryComboBox.ItemsSource = new List<RepositorySpec>
            {
                proposedRepositorySpec
            };
            mRepositoryComboBox.SelectedItem = proposedRepositorySpec;
            // The combo and both repository buttons are disabled so the proposed repository cannot
            // be changed from the home panel.
            mRepositoryComboBox.IsEnabled = false;
            mExploreRepositoriesButton.IsEnabled = false;
            mNewRepositoryButton.IsEnabled = false;
        }

        void BuildComponents(
            bool bIsForHomePanel,
            RepositorySpec proposedRepositorySpec,
            IPlasticFsProcess plasticFsProcess,
            out ComboBox repositoryComboBox,
            out Button exploreRepositoriesButton,
            out Button newRepositoryButton,
            out TextBox wkNameTextBox,
            out TextBox pathTextBox,
            out Button browseButton,
            out CheckBox makeWorkspaceDynamicCheckBox,
            out Button learnMoreLinkLabel,
            out Button createButton,
            out Button cancelButton,
            out IProgressControls progressControls)
        {
            // Outside the home panel this repeats the Title set by the constructor, which must run
            // before this call.
            SetTitle(bIsForHomePanel ?
                PlasticLocalization.GetString(PlasticLocalization.Name.CreateWorkspaceForRepository) :
                Title);

            // With no proposed repository, an empty string is inserted into the explanation text.
            SetExplanation(
                PlasticLocalization.GetString(PlasticLocalization.Name.CreateWorkspaceExplanation,
                proposedRepositorySpec == null ?
                    string.Empty :
                    proposedRepositorySpec.ToDisplayString()));

            // Panels are added in this order from top to bottom: repository, name, path, then the
            // dynamic-workspace row, which may be empty.
            AddComponents(
                CreateRepositoryArea(
                    out repositoryComboBox, out exploreRepositoriesButton, out newRepositoryButton),
                CreateWorkspaceNameArea(out wkNameTextBox),
                CreateWorkspacePathArea(out pathTextBox, out browseButton),
                CreateCheckBoxArea(
                    plasticFsProcess, out makeWorkspaceDynamicCheckBox, out learnMoreLinkLabel));

            ValidationArea validationArea = new ValidationArea();

            AddLeftPanelInButtonsArea(validationArea);

            createButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(
                    bIsForHomePanel ? PlasticLocalization.Name.CreateButton : PlasticLocalization.Name.OkButton));
            // IsDefault lets Enter trigger Create, and IsCancel below lets Escape trigger Cancel.
            createButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(createButton, CreateButton_Clicked);

            cancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            cancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(cancelButton, CancelButton_Clicked);

            AddButtons(createButton, cancelButton);

            // The progress bar and label come from the validation area added to the buttons row.
            // The Create button is the only control handed over with them.
            progressControls = new ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label,
                new Control[] { createButton });
        }

        Panel CreateRepositoryArea(
            out ComboBox repositoryComboBox,
            out Button exploreRepositoriesButton,
            out Button newRepositoryButton)
        {
            repositoryComboBox = ControlBuilder.ComboBoxes.CreateComboBox();
            mEventExceptionsCatcher.SetSelectionChangedEvent(
                repositoryComboBox, RepositoryComboBox_Changed);
            // Items show RepositorySpec.ToDisplayString(). A null item produces no visual.
            repositoryComboBox.ItemTemplate = new FuncDataTemplate<RepositorySpec>((repSpec, _) =>
            {
                if (repSpec == null)
                    return null;

                return ControlBuilder.TextBlocks.CreateTextBlock(repSpec.ToDisplayString());
            });

            exploreRepositoriesButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ExploreRepositories));
            mEventExceptionsCatcher.SetClickEvent(
                exploreRepositoriesButton, ExploreRepositoriesButton_Clicked);

            newRepositoryButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.NewDialogRepository));
            mEventExceptionsCatcher.SetClickEvent(
                newRepositoryButton, NewRepositoryButton_Clicked);

            return EntriesPacker.CreateEntriesHPanel(HORIZONTAL_ALIGNMENT,
                ControlBuilder.TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryLabel)),
                repositoryComboBox,
                exploreRepositoriesButton,
                newRepositoryButton);
        }

        Panel CreateWorkspacePathArea(
            out TextBox pathTextBox,
            out Button browseButton)
        {
            pathTextBox = ControlBuilder.TextBoxes.CreateTextBox();

            browseButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.BrowseButton));
            mEventExceptionsCatcher.SetClickEvent(browseButton, BrowseButton_Clicked);

            return EntriesPacker.CreateEntriesHPanel(HORIZONTAL_ALIGNMENT,
                ControlBuilder.TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.CreateWorkspacePath)),
                    pathTextBox,
                    browseButton);
        }

        Panel CreateCheckBoxArea(
            IPlasticFsProcess plasticFsProcess,
            out CheckBox makeWorkspaceDynamicCheckBox,
            out Button learnMoreLinkLabel)
        {
            // An empty horizontal panel is returned when the option is not offered, so
            // AddComponents always receives a panel and both out values stay null.
            StackPanel result = new StackPanel();
            result.Orientation = Orientation.Horizontal;
            makeWorkspaceDynamicCheckBox = null;
            learnMoreLinkLabel = null;

            if (!PlatformIdentifier.IsWindows())
                return result;

            // Dynamic workspaces are offered only on Windows and only while the PlasticFS process
            // reports that it is running.
            if (!plasticFsProcess.IsRunning())
                return result;

            makeWorkspaceDynamicCheckBox = ControlBuilder.Checkboxes.CreateCheckBox(
                GetMakeThisWorkspaceDynamicCheckBoxMessage());
            makeWorkspaceDynamicCheckBox.Margin = new Avalonia.Thickness(HORIZONTAL_ALIGNMENT, 0, 0, 0);

            learnMoreLinkLabel = ControlBuilder.Buttons.CreateLinkLabel(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.DynamicWorkspacesLearnMore));
            learnMoreLinkLabel.Margin = new Avalonia.Thickness(3, 3, 0, 0);

            mEventExceptionsCatcher.SetClickEvent(
                learnMoreLinkLabel, LearnModeLinkLabel_Clicked);

            result.Children.Add(makeWorkspaceDynamicCheckBox);
            result.Children.Add(learnMoreLinkLabel);

            return result;
        }

        static Panel CreateWorkspaceNameArea(out TextBox wkNameTextBox)
        {
            wkNameTextBox = ControlBuilder.TextBoxes.CreateTextBox();

            return EntriesPacker.CreateEntriesHPanel(HORIZONTAL_ALIGNMENT,
                ControlBuilder.TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.NameLabel)),
                wkNameTextBox);
        }

        static class LoadRepositoriesInCombo
        {
            internal static void Load(
                RepositorySpec proposedRepository,
                IProgressControls progressControls,
                ComboBox combo)
            {
                progressControls.ShowProgress(PlasticLocalization.GetString(PlasticLocalization.Name.LoadingRepositories));

                // Uses a modal waiter, unlike the one used when creating a repository. Credentials
                // are not requested while listing.
                IThreadWaiter waiter = ThreadWaiter.GetModalWaiter();
                List<RepositorySpec> repositories = null;

                waiter.Execute(
                  /*threadOperationDelegate*/ delegate
                  {
                      IList repositoryInfoList = GetRepositories.WithoutAskingCredentials();

                      // The proposed repository is passed to the list builder along with the
                      // fetched list.
                      repositories = RepositoryListBuilder.GetRepositories(
                          repositoryInfoList, proposedRepository);
                  },
                  /*afterOperationDelegate*/ delegate
                  {
                      progressControls.HideProgress();

                      if (waiter.Exception != null)
                      {
                          ExceptionsHandler.DisplayException(waiter.Exception);
                          return;
                      }

                      // On success the list becomes the items source, so SelectRepositoryInCombo
                      // can later add to it. On failure the combo stays without items.
                      combo.ItemsSource = repositories;

                      SelectRepository(repositories,
                          GetRepositoryToSelectFromConfig(proposedRepository),
                          combo);

                      combo.Focus();
                  });
            }

            static void SelectRepository(List<RepositorySpec> repositories, RepositorySpec repository,
                ComboBox combo)
            {
                // A repository not in the list gives -1, which Math.Max turns into 0, so the first
                // entry is selected instead.
                int index = repositories.IndexOf(repository);

                combo.SelectedIndex = Math.Max(0, index);
            }

            static RepositorySpec GetRepositoryToSelectFromConfig(RepositorySpec proposedRepository)
            {
                // With no proposed repository, the last used repository stored in the GUI
                // configuration is parsed and preselected if it is in the list.
                if (proposedRepository == null)
                {
                    return RepositorySpecGenerator.Parse(
                        false, PlasticGuiConfig.Get().Configuration.LastUsedRepository);
                }

                return proposedRepository;
            }
        }
    }
}
