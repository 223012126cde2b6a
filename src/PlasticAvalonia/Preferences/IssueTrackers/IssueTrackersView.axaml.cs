/*
 * Builds a preferences panel for choosing whether to use an issue tracker extension, which one,
 * and for which repository, then saves that choice to the client config and to the stored tracker
 * settings. On construction it either shows a no-workspace message or builds a radio group and two
 * combo boxes, preselecting the extension already in the client config. The repository list fills
 * in the background through LoadRepositoriesInCombo, which then calls back to select the
 * workspace's repository. Changing the radio button, tracker or repository rebuilds or refreshes a
 * configuration panel that is added to or removed from this panel's children. SavePreferences
 * writes the client config and the tracker settings, resets the cached extension and notifies the
 * listener.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.Client.BaseCommands.Config;
using Codice.Client.BaseCommands.IssueTracker;
using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Client.IssueTracker;
using Codice.Client.Common.Threading;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Controls;

namespace PlasticAvalonia.Preferences.IssueTrackers
{
    class IssueTrackersView : StackPanel, IPreferencesView
    {
        internal RadioButtonGroup TaskControlRadioButtons { get { return mTaskControlRadioButtons; } }
        internal ComboBox TrackingSystemsComboBox { get { return mTrackingSystemsComboBox; } }
        internal ComboBox RepositoriesComboBox { get { return mRepositoriesComboBox; } }
        internal IssueTrackerExtensionConfigurationPanel SelectedTaskControlConfigPanel { get { return mSelectedTaskControlConfigPanel; } }

        /// <summary>
        /// Wraps the selection-changed handlers of both combos; Dispose unsubscribes through this
        /// same instance, so subscriptions must go through it too.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        internal IssueTrackersView(
            WorkspaceInfo wkInfo,
            IIssueTrackerExtensionListener issueTrackerExtensionListener)
        {
            mWkInfo = wkInfo;
            mIssueTrackerExtensionListener = issueTrackerExtensionListener;

            BuildComponents();
        }

        public bool SavePreferences()
        {
            // mEmptyStateTextBlock is set only when no workspace is loaded; in that case the radio
            // group and combos were never created, so saving returns false before touching them.
            if (mEmptyStateTextBlock != null)
                return false;

            ClientConfigData configData = ClientConfig.Get().GetClientConfigData();

            // Index 0 is "configure later" and clears Extensions. Index 1 stores exactly one
            // ExtensionConfig whose AssemblyFile is the selected loader's dll path;
            // BuildComponents later matches that path to reselect the loader.
            if (mTaskControlRadioButtons.GetCheckedRadioButtonIndex() != USE_TASK_CONTROL_INDEX)
            {
                configData.Extensions = null;
            }
            else
            {
                ExtensionConfigurationLoader selectedLoader =
                    mTrackingSystemsComboBox.SelectedItem as ExtensionConfigurationLoader;
                // With "use task control" checked but no tracker selected, nothing at all is saved
                // and false is returned.
                if (selectedLoader == null)
                    return false;

                configData.Extensions = new ExtensionConfig[] { new ExtensionConfig() };
                configData.Extensions[0].AssemblyFile = selectedLoader.GetExtensionDllFullPath();
            }

            // The client config is saved before the tracker settings and before the extension is
            // fetched from IssueTrackerExtensionCache, so the lookup sees the new extension
            // setting.
            ClientConfig.Get().Save(configData);

            SaveConfig(mWkInfo);

            IssueTrackerExtension issueTrackerExtension =
                IssueTrackerExtensionCache.GetIssueTracker(GlobalConfig.Instance, mWkInfo);

            // If the cache returns null, the reset is skipped, but the listener is still notified
            // and receives null.
            ResetIssueTrackerExtension(issueTrackerExtension);

            if (mIssueTrackerExtensionListener != null)
                mIssueTrackerExtensionListener.OnIssueTrackerExtensionChanged(
                    mWkInfo, issueTrackerExtension);

            return true;
        }

        internal void Dispose()
        {
            // Same empty-state guard as SavePreferences: none of the controls or subscriptions
            // exist in that case.
            if (mEmptyStateTextBlock != null)
                return;

            mTaskControlRadioButtons?.Dispose();
            mSelectedTaskControlConfigPanel?.Dispose();

            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mTrackingSystemsComboBox,
                TrackingSystemsComboBox_Changed);

            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mRepositoriesComboBox,
                RepositoriesComboBox_Changed);
        }

        void TaskControlRadioGroup_Changed(object sender, EventArgs args)
        {
            bool isUseTaskControl = mTaskControlRadioButtons.GetCheckedRadioButtonIndex() == USE_TASK_CONTROL_INDEX;

            // The handler runs on every click, including a click on the already checked button; if
            // the config panel is already shown, it returns early so nothing is rebuilt and edits
            // in the panel are kept.
            if (isUseTaskControl && Children.Contains(mSelectedTaskControlConfigPanel))
                return;

            mTrackingSystemsComboBox.IsEnabled = isUseTaskControl;
            mRepositoriesComboBox.IsEnabled = isUseTaskControl;

            if (isUseTaskControl)
            {
                // With no tracker selected yet, this load builds no panel.
                // SelectDefaultTaskControl then sets SelectedIndex to 0, which raises
                // TrackingSystemsComboBox_Changed, and that handler builds and shows the panel.
                // The show call below then refreshes the panel for the newly selected repository.
                LoadExtensionConfigurationPanel(mWkInfo, GlobalConfig.Instance);

                SelectDefaultTaskControl();
                SelectDefaultRepository();

                ShowTaskControlConfigArea(mWkInfo);
                return;
            }

            // Only removes the panel from the children; mSelectedTaskControlConfigPanel still
            // holds it, and SaveConfig reads it whenever it is non-null.
            HideTaskControlConfigArea();
        }

        void TrackingSystemsComboBox_Changed(object sender, EventArgs args)
        {
            // A different tracker needs a new panel: the old one is removed, a new one is built
            // from the new factory, and showing it loads that tracker's stored settings.
            HideTaskControlConfigArea();

            LoadExtensionConfigurationPanel(mWkInfo, GlobalConfig.Instance);

            ShowTaskControlConfigArea(mWkInfo);
        }

        void RepositoriesComboBox_Changed(object sender, EventArgs args)
        {
            // Keeps the same panel and refills it with the stored settings of the selected
            // repository or of all repositories; does nothing while "configure later" is checked.
            UpdateIssueTrackerConfiguration(mWkInfo, GlobalConfig.Instance);
        }

        /// <summary>
        /// Runs after the client config is saved; returns silently when no panel has been built or
        /// no tracker is selected.
        /// </summary>
        void SaveConfig(WorkspaceInfo wkInfo)
        {
            if (mSelectedTaskControlConfigPanel == null)
                return;

            IssueTrackerConfiguration edtidedConfiguration =
                mSelectedTaskControlConfigPanel.GetIssueTrackerConfigurationFromControls();

            IPlasticIssueTrackerExtensionFactory extensionFactory =
                GetSelectedExtensionFactory(wkInfo);

            if (extensionFactory == null)
                return;

            // The panel's values pass through the factory's GetConfiguration before writing, which
            // is the same call GetSelectedRepoConfig applies to loaded settings.
            edtidedConfiguration = extensionFactory.GetConfiguration(edtidedConfiguration);

            string issueTrackerName = extensionFactory.GetIssueTrackerName();

            // Compares references: only the mAllReposSpec sentinel item leads to the
            // all-repositories write, and any other selection goes to SaveSingleRepoConfig.
            if (mRepositoriesComboBox.SelectedItem == mAllReposSpec)
            {
                SaveAllReposConfig(wkInfo, issueTrackerName, edtidedConfiguration);
            }
            else
            {
                SaveSingleRepoConfig(issueTrackerName, edtidedConfiguration);
            }
        }

        void SaveAllReposConfig(
            WorkspaceInfo wkInfo,
            string issueTrackerName,
            IssueTrackerConfiguration editedConfiguration)
        {
            // The all-repositories write is keyed by the workspace's current repository spec, not
            // by the sentinel, which was built with a null server.
            IssueTrackerConfigurationWriter.SaveAllRepositoriesConfig(
                GetCurrentRepositorySpec(wkInfo),
                issueTrackerName,
                editedConfiguration);
        }

        void SaveSingleRepoConfig(
            string issueTrackerName,
            IssueTrackerConfiguration editedConfiguration)
        {
            RepositorySpec repSpec = mRepositoriesComboBox.SelectedItem as RepositorySpec;

            IssueTrackerConfigurationWriter.SaveRepositoryConfig(
                repSpec,
                issueTrackerName,
                editedConfiguration);
        }

        void HideTaskControlConfigArea()
        {
            // Show and hide both check Children.Contains, so repeated events neither add the panel
            // twice nor remove a panel that is absent.
            if (mSelectedTaskControlConfigPanel == null
                || !Children.Contains(mSelectedTaskControlConfigPanel))
                return;

            Children.Remove(mSelectedTaskControlConfigPanel);
        }

        void ShowTaskControlConfigArea(WorkspaceInfo wkInfo)
        {
            if (mSelectedTaskControlConfigPanel == null
                || Children.Contains(mSelectedTaskControlConfigPanel))
                return;

            Children.Add(mSelectedTaskControlConfigPanel);

            // After adding the panel, it is refilled from the repository selected now, which may
            // differ from the one used when the panel was built.
            UpdateIssueTrackerConfiguration(wkInfo, GlobalConfig.Instance);
        }

        void SelectTaskControl(ExtensionConfig[] extensionConfig)
        {
            mTrackingSystemsComboBox.IsEnabled = true;
            // The "use task control" button is checked before a loader is selected, so the
            // selection-changed handler it raises passes LoadExtensionConfigurationPanel's guard.
            // Only the first saved extension is matched, and because the loop has no break, the
            // last loader with a matching path wins.
            mTaskControlRadioButtons.RadioButtons[1].IsChecked = true;

            foreach (ExtensionConfigurationLoader loader in mTrackingSystemsComboBox.ItemsSource)
            {
                if (IsSuitableExtensionConfigurationLoader(extensionConfig[0], loader))
                {
                    mTrackingSystemsComboBox.SelectedItem = loader;
                }
            }
        }

        void SelectDefaultTaskControl()
        {
            // Keeps an existing choice; otherwise selects the first tracker.
            if (mTrackingSystemsComboBox.SelectedIndex >= 0)
                return;

            mTrackingSystemsComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Also passed as the callback to LoadRepositoriesInCombo, so it runs again once the
        /// repository list arrives; it acts only while "use task control" is checked.
        /// </summary>
        void SelectDefaultRepository()
        {
            bool isUseTaskControl = mTaskControlRadioButtons.GetCheckedRadioButtonIndex() == USE_TASK_CONTROL_INDEX;

            if (!isUseTaskControl)
                return;

            mRepositoriesComboBox.IsEnabled = true;

            SelectRepository(GetCurrentRepositorySpec(mWkInfo));
        }

        void SelectRepository(object repToSelect)
        {
            if (mRepositoriesComboBox.ItemsSource == null)
                return;

            foreach (object item in mRepositoriesComboBox.ItemsSource)
            {
                // Matching uses Equals, so an equal RepositorySpec instance is found. If the
                // workspace repository is absent from the list, the all-repositories sentinel is
                // selected.
                if (!item.Equals(repToSelect))
                    continue;

                mRepositoriesComboBox.SelectedItem = item;
                return;
            }

            mRepositoriesComboBox.SelectedItem = mAllReposSpec;
        }

        IPlasticIssueTrackerExtensionFactory GetSelectedExtensionFactory(WorkspaceInfo wkInfo)
        {
            // Null means no tracker is selected; callers treat it as nothing to load or save.
            if (mTrackingSystemsComboBox.SelectedIndex < 0)
                return null;

            ExtensionConfigurationLoader loader =
                mTrackingSystemsComboBox.SelectedItem as ExtensionConfigurationLoader;

            return PlasticGui.Plastic.API.GetExtensionFactoryFromConfigLoader(loader, wkInfo);
        }

        void UpdateIssueTrackerConfiguration(WorkspaceInfo wkInfo, IGlobalConfig globalConfig)
        {
            bool isUseTaskControl = mTaskControlRadioButtons.GetCheckedRadioButtonIndex() == USE_TASK_CONTROL_INDEX;

            if (!isUseTaskControl)
                return;

            // A null configuration, meaning no tracker is selected, leaves the panel as it is.
            IssueTrackerConfiguration configuration = GetSelectedRepoConfig(
                wkInfo, globalConfig, GetSelectedExtensionFactory(wkInfo));
            if (configuration == null)
                return;

            mSelectedTaskControlConfigPanel.UpdateConfiguration(configuration);
        }

        IssueTrackerConfiguration GetSelectedRepoConfig(
            WorkspaceInfo wkInfo, IGlobalConfig globalConfig, IPlasticIssueTrackerExtensionFactory factory)
        {
            if (factory == null)
                return null;

            IssueTrackerConfiguration config;

            // The selection is null before the repository list has loaded, and it is treated like
            // the all-repositories case using the server of the workspace's current repository.
            // For example, with the workspace repository on server S, the all-repositories
            // settings for S are read.
            if (mRepositoriesComboBox.SelectedItem == null ||
                mRepositoriesComboBox.SelectedItem == mAllReposSpec)
            {
                config = PlasticGui.Plastic.API.GetAllReposIssueTrackerConfig(
                    globalConfig, GetCurrentRepositorySpec(wkInfo).Server,
                    factory.GetIssueTrackerName());
            }
            else
            {
                config = PlasticGui.Plastic.API.GetSingleRepoIssueTrackerConfig(
                    globalConfig, mRepositoriesComboBox.SelectedItem as RepositorySpec,
                    factory.GetIssueTrackerName());
            }

            // Both branches pass the stored settings through factory.GetConfiguration, so the
            // panel receives the factory's version of the configuration.
            return factory.GetConfiguration(config);
        }

        void LoadExtensionConfigurationPanel(WorkspaceInfo wkInfo, IGlobalConfig globalConfig)
        {
            bool isUseTaskControl = mTaskControlRadioButtons.GetCheckedRadioButtonIndex() == USE_TASK_CONTROL_INDEX;

            if (!isUseTaskControl)
                return;

            IPlasticIssueTrackerExtensionFactory factory = GetSelectedExtensionFactory(wkInfo);

            IssueTrackerConfiguration configuration = GetSelectedRepoConfig(
                wkInfo, globalConfig, factory);
            if (configuration == null)
                return;

            // Builds a new panel on each call without adding it to Children;
            // ShowTaskControlConfigArea does that.
            mSelectedTaskControlConfigPanel = new IssueTrackerExtensionConfigurationPanel(
                factory.GetIssueTrackerExtension(configuration),
                factory.GetIssueTrackerName(),
                configuration);
        }

        static void ResetIssueTrackerExtension(IssueTrackerExtension extension)
        {
            if (extension == null)
                return;

            extension.Reset();
        }

        static RepositorySpec GetCurrentRepositorySpec(WorkspaceInfo wkInfo)
        {
            return PlasticGui.Plastic.API.GetRepositorySpec(wkInfo);
        }

        static List<ExtensionConfigurationLoader> GetTrackingSystems()
        {
            ExtensionConfigurationLoader[] existingExtensions =
                ExtensionConfigurationReader.ReadExistingExtensions();

            // A null result from the reader becomes an empty list, so the combo always gets a
            // non-null ItemsSource to iterate in SelectTaskControl.
            if (existingExtensions == null)
                return new List<ExtensionConfigurationLoader>();

            return existingExtensions.ToList();
        }

        static bool IsSuitableExtensionConfigurationLoader(
            ExtensionConfig config, ExtensionConfigurationLoader loader)
        {
            // Exact string equality between the saved AssemblyFile and the loader's full dll path
            // decides the match.
            return loader != null && config.AssemblyFile == loader.GetExtensionDllFullPath();
        }

        static Control CreateRepSpecComboItem(RepositorySpec repSpec)
        {
            if (repSpec == null)
                return null;

            // A spec with an empty server, such as the all-repositories sentinel, shows only its
            // name; the others use ToDisplayString.
            TextBlock tbControl = TextBlocks.CreateTextBlock(
                string.IsNullOrEmpty(repSpec.Server) ? repSpec.Name : repSpec.ToDisplayString());

            tbControl.VerticalAlignment = VerticalAlignment.Center;

            return tbControl;
        }

        static bool IsWorkspaceLoaded()
        {
            // A workspace counts as loaded when the configuration returns a non-empty path.
            return !string.IsNullOrEmpty(PlasticGui.Configuration.GetCurrentWorkspace.PathFromConfig());
        }

        void BuildComponents()
        {
            if (!IsWorkspaceLoaded())
            {
                mEmptyStateTextBlock = TextBlocks.CreateMultilineTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.NoWorkspaceLoaded));

                Children.Add(mEmptyStateTextBlock);
                return;
            }

            Children.Add(CreateTaskControlArea());

            // With no saved extensions, the radio group stays as created and both combos stay
            // disabled.
            ExtensionConfig[] extensionConfig = ClientConfig.Get().GetClientConfigData().Extensions;
            if (extensionConfig == null)
                return;

            SelectTaskControl(extensionConfig);
        }

        Panel CreateTaskControlArea()
        {
            StackPanel issueTrackersPanel = new StackPanel();

            mTaskControlRadioButtons = Buttons.CreateRadioButtonGroup(
                RADIO_BUTTONS_GROUP_NAME, new List<string> {
                    PlasticLocalization.GetString(PlasticLocalization.Name.ConfigureTaskControlLater),
                    PlasticLocalization.GetString(PlasticLocalization.Name.UseTaskControl)
                });

            mTaskControlRadioButtons.AddClickEvent(TaskControlRadioGroup_Changed);

            RadioButton useTaskControlRadio = mTaskControlRadioButtons.RadioButtons[USE_TASK_CONTROL_INDEX];

            useTaskControlRadio.Width = LABELS_WIDTH;

            mTrackingSystemsComboBox = ComboBoxes.CreateComboBox(false);

            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mTrackingSystemsComboBox, TrackingSystemsComboBox_Changed);

            // The tracker combo is subscribed before its items are set, and it stays disabled
            // until "use task control" is chosen.
            mTrackingSystemsComboBox.ItemsSource = GetTrackingSystems();
            mTrackingSystemsComboBox.Margin = new Thickness(SPACING_PX);
            mTrackingSystemsComboBox.Width = COMBO_BOX_WIDTH;
            mTrackingSystemsComboBox.IsEnabled = false;

            TextBlock repositoryLabel = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.EnabledForRepositoryLabel));

            repositoryLabel.VerticalAlignment = VerticalAlignment.Center;
            repositoryLabel.Width = LABELS_WIDTH;

            mRepositoriesComboBox = ComboBoxes.CreateComboBox(false);

            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mRepositoriesComboBox, RepositoriesComboBox_Changed);

            mRepositoriesComboBox.Margin = new Thickness(SPACING_PX);
            mRepositoriesComboBox.Width = COMBO_BOX_WIDTH;
            mRepositoriesComboBox.IsEnabled = false;

            // Each RepositorySpec item is shown as a vertically centered text block, so the
            // sentinel appears under its localized name.
            mRepositoriesComboBox.ItemTemplate = new FuncDataTemplate<RepositorySpec>(
                (rs, s) => CreateRepSpecComboItem(rs), false);

            issueTrackersPanel.Children.Add(mTaskControlRadioButtons.RadioButtons[0]);

            issueTrackersPanel.Children.Add(
                EntriesPacker.CreateHPanel(
                    0, mTaskControlRadioButtons.RadioButtons[USE_TASK_CONTROL_INDEX], mTrackingSystemsComboBox));

            issueTrackersPanel.Children.Add(
                EntriesPacker.CreateHPanel(0, repositoryLabel, mRepositoriesComboBox));

            const string ARBITRARY_RESOLVED_SERVER_THAT_SHOULD_NOT_HAPPEN_BUT_ILL_GET_DONE_WITH_THIS_AFTER_MERGING_THE_CONNECTION_REFACTORING = null;

            // Sentinel item for "all repositories", built with a null server. SaveConfig and
            // GetSelectedRepoConfig recognize it by reference, and it heads the repository list.
            mAllReposSpec = Codice.CM.Common.RepositorySpec.BuildFromNameAndResolvedServer(
                PlasticLocalization.GetString(PlasticLocalization.Name.AllRepositories),
                ARBITRARY_RESOLVED_SERVER_THAT_SHOULD_NOT_HAPPEN_BUT_ILL_GET_DONE_WITH_THIS_AFTER_MERGING_THE_CONNECTION_REFACTORING);

            // The repositories load in the background; the combo stays empty until loading
            // finishes, and then SelectDefaultRepository runs.
            LoadRepositoriesInCombo.Load(mRepositoriesComboBox, mAllReposSpec, SelectDefaultRepository);

            return issueTrackersPanel;
        }

        /// <summary>
        /// Called after every save that gets past the early returns, with the workspace and the
        /// extension fetched from the cache.
        /// </summary>
        internal interface IIssueTrackerExtensionListener
        {
            void OnIssueTrackerExtensionChanged(WorkspaceInfo wkInfo, IssueTrackerExtension extension);
        }

        const int COMBO_BOX_WIDTH = 200;
        const int LABELS_WIDTH = 275;
        /// <summary>
        /// Position of "use task control" in the radio group; 0 is "configure later", matching the
        /// order the labels are passed to CreateRadioButtonGroup.
        /// </summary>
        const int USE_TASK_CONTROL_INDEX = 1;
        const int SPACING_PX = 5;
        const string RADIO_BUTTONS_GROUP_NAME = "UseTaskControlGroup";

        RadioButtonGroup mTaskControlRadioButtons;
        ComboBox mTrackingSystemsComboBox;
        ComboBox mRepositoriesComboBox;
        IssueTrackerExtensionConfigurationPanel mSelectedTaskControlConfigPanel;
        TextBlock mEmptyStateTextBlock;

        RepositorySpec mAllReposSpec;

        readonly IIssueTrackerExtensionListener mIssueTrackerExtensionListener;
        readonly WorkspaceInfo mWkInfo;
    }

    /// <summary>
    /// Fills a combo with a default item followed by the server's repositories sorted by name,
    /// fetching them on a worker thread through a modal waiter.
    /// </summary>
    static class LoadRepositoriesInCombo
    {
        internal static void Load(
            ComboBox combo,
            RepositorySpec defaultRepo,
            System.Action selectDefaultRepo)
        {
            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter();

            // The default item goes first, so it heads the list even when the fetch returns
            // nothing.
            List<RepositorySpec> repositories = new List<RepositorySpec> { defaultRepo };

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    IList returnedRepos = GetRepositories.WithoutAskingCredentials();

                    // A null result leaves only the default item in the list.
                    if (returnedRepos == null)
                        return;

                    // Each RepositoryInfo becomes its spec, and the specs are sorted by Name after
                    // the default item; for example, fetched [b, a] gives [default, a, b].
                    repositories.AddRange(returnedRepos
                        .Cast<RepositoryInfo>()
                        .Select(r => r.GetRepSpec())
                        .OrderBy(x => x.Name)
                        .ToList());
                },
                /*afterOperationDelegate*/ delegate
                {
                    // On failure the error is displayed, ItemsSource is never set and
                    // selectDefaultRepo is not called, so the combo stays empty.
                    if (waiter.Exception != null)
                    {
                        Codice.Client.Common.Threading.ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // Assigned in the after-operation delegate, once the worker has finished
                    // filling the list.
                    combo.ItemsSource = repositories;

                    selectDefaultRepo();
                });
        }
    }
}
