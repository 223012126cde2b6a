/*
 * Shows a modal options dialog for the pending-changes list and saves what the user picks.
 * ChangeOptionsAsync creates the dialog, and its constructor loads the stored
 * PendingChangesOptions, builds four tab views and copies the loaded values into their controls
 * through SetOptions. After the dialog closes with Ok, GetOptions rebuilds a PendingChangesOptions
 * from the controls. IsDirty compares that with the loaded copy, and only a changed set is saved,
 * after which the given view is refreshed. The internal button properties expose the tab views'
 * checkboxes and the dialog buttons to code outside the class.
 */
using System;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.Exceptions;

using PlasticGui;
using PlasticGui.WorkspaceWindow.PendingChanges;

using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Dialogs.Options;

using Codice.Client.Commands;
using Codice.Client.Common.Threading;

namespace GluonAvalonia.WorkspaceWindow.Views.Checkin.Dialogs.Options
{
    /// <summary>
    /// The using block in ChangeOptionsAsync disposes the dialog, which removes the Save and Cancel
    /// click handlers and disposes the what-to-show and move-detection views.
    /// </summary>
    class CheckinOptionsDialog : PlasticDialog, IDisposable
    {
        /// <summary>
        /// Each of these returns a control owned by a tab view or by this dialog. The views are
        /// created in BuildComponents, which the constructor runs, so they are set once
        /// construction returns.
        /// </summary>
        internal Button CheckedOutButton { get { return mWhatToFindView.FindCheckoutsCheckBox; } }
        internal Button ChangedButton { get { return mWhatToFindView.FindChangedCheckBox; } }
        internal Button PrivateButton { get { return mWhatToShowView.ShowPrivateFilesCheckBox; } }
        internal Button IgnoredButton { get { return mWhatToShowView.ShowIgnoredFilesCheckBox; } }
        internal Button CloakedButton { get { return mWhatToShowView.ShowCloakedFilesCheckBox; } }
        internal Button ManuallyDeletedButton { get { return mWhatToShowView.ShowDeletedFilesCheckBox; } }
        internal Button ManuallyMovedButton { get { return mMoveDetectionView.FindMovedCheckBox; } }
        internal Button BinSameExtButton { get { return mMoveDetectionView.MatchBinaryFilesCheckBox; } }
        internal Button TextSameExtButton { get { return mMoveDetectionView.MatchTextFilesCheckBox; } }
        internal Button SaveButton { get { return mSaveButton; } }
        internal Button CancelButton { get { return mCancelButton; } }

        /// <summary>
        /// Only awaits ChangeOptionsAsync, so both entry points behave the same.
        /// </summary>
        internal static async Task ChangeOptions(Window window, IRefreshableView view)
        {
            await ChangeOptionsAsync(window, view);
        }

        /// <summary>
        /// Nothing is saved or refreshed when the result is not Ok or when the chosen options equal
        /// the loaded ones. Any exception thrown while showing, saving or refreshing is passed to
        /// ExceptionsHandler.HandleException instead of being rethrown here.
        /// </summary>
        internal static async Task ChangeOptionsAsync(Window window, IRefreshableView view)
        {
            try
            {
                using (CheckinOptionsDialog dialog = new CheckinOptionsDialog())
                {
                    // The result is the value that SaveButton_Clicked or CancelButton_Clicked
                    // passes to Close.
                    DialogResult dialogResult = await dialog.ShowDialog<DialogResult>(window);

                    // Both checks read the dialog's controls while the dialog is still inside the
                    // using block.
                    if (dialogResult != DialogResult.Ok || !dialog.IsDirty())
                        return;

                    PendingChangesOptions currentOptions = dialog.GetOptions();

                    currentOptions.SavePreferences();
                }

                // The refresh runs after the dialog has been disposed, and only when a changed set
                // was saved.
                view.Refresh();
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Removes the click handlers that BuildComponents added through the same catcher, then
        /// lets the what-to-show and move-detection views remove their own handlers.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mSaveButton, SaveButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Clicked);
            mWhatToShowView.Dispose();
            mMoveDetectionView.Dispose();
        }

        /// <summary>
        /// Wraps the Save and Cancel click handlers. This one instance registers them in
        /// BuildComponents and removes them in Dispose.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// Private, so dialogs are created only by ChangeOptionsAsync. BuildComponents must create
        /// the tab views before SetOptions can write to their controls. mInitialOptions is kept
        /// unchanged so IsDirty has something to compare against.
        /// </summary>
        CheckinOptionsDialog()
        {
            Title = PlasticLocalization.GetString(PlasticLocalization.Name.OptionsDlgTitle);

            mInitialOptions = new PendingChangesOptions();
            mInitialOptions.LoadPendingChangesOptions();

            Width = DIALOG_WIDTH;
            Height = DIALOG_HEIGHT;

            BuildComponents();

            SetOptions(mInitialOptions);
        }

        /// <summary>
        /// Builds a new PendingChangesOptions from the current state of the controls. Each checkbox
        /// is read through IsChecked.Value, which throws if a checkbox is in its null
        /// (indeterminate) state.
        /// </summary>
        internal PendingChangesOptions GetOptions()
        {
            // Starts with no flags set; each checked box ORs in its flag or flags.
            WorkspaceStatusOptions wkOptions = 0;

            // The checkouts box stands for three flags at once: Checkouts, OtherViews and
            // OtherSwitches.
            if (mWhatToFindView.FindCheckoutsCheckBox.IsChecked.Value)
            {
                wkOptions |= WorkspaceStatusOptions.Checkouts;
                wkOptions |= WorkspaceStatusOptions.OtherViews;
                wkOptions |= WorkspaceStatusOptions.OtherSwitches;
            }

            if (mWhatToFindView.FindChangedCheckBox.IsChecked.Value)
                wkOptions |= WorkspaceStatusOptions.Changed;

            if (mWhatToShowView.ShowPrivateFilesCheckBox.IsChecked.Value)
                wkOptions |= WorkspaceStatusOptions.PrivateFiles;

            if (mWhatToShowView.ShowDeletedFilesCheckBox.IsChecked.Value)
                wkOptions |= WorkspaceStatusOptions.Deleted;

            if (mWhatToShowView.ShowIgnoredFilesCheckBox.IsChecked.Value)
                wkOptions |= WorkspaceStatusOptions.IgnoredFiles;

            if (mWhatToShowView.ShowCloakedFilesCheckBox.IsChecked.Value)
                wkOptions |= WorkspaceStatusOptions.CloakedFiles;

            if (mMoveDetectionView.FindMovedCheckBox.IsChecked.Value)
                wkOptions |= WorkspaceStatusOptions.Moved;

            MovedMatchingOptions movedMatchingOptions = new MovedMatchingOptions();
            // The slider shows a similarity percentage, but the options store the allowed fraction
            // of change, so the value is inverted. A slider at 80 gives (100 - 80) / 100 = 0.2,
            // and the slider minimum of 40 caps the result at 0.6.
            movedMatchingOptions.AllowedChangesPerUnit = (100 - mMoveDetectionView.Slider.Value) / 100;
            movedMatchingOptions.bBinMatchingOnlySameExtension =
                mMoveDetectionView.MatchBinaryFilesCheckBox.IsChecked.Value;
            movedMatchingOptions.bTxtMatchingOnlySameExtension =
                mMoveDetectionView.MatchTextFilesCheckBox.IsChecked.Value;
            movedMatchingOptions.bPreferSameNameMatch =
                mMoveDetectionView.PreferSameNameMatchCheckBox.IsChecked.Value;

            PendingChangesOptions newOptions = new PendingChangesOptions(
                wkOptions,
                movedMatchingOptions,
                mVisualizationView.GroupInChangeListsCheckBox.IsChecked.Value,
                mVisualizationView.GroupInCategoriesCheckBox.IsChecked.Value,
                mVisualizationView.ViewAsATreeCheckBox.IsChecked.Value,
                mWhatToShowView.AutoRefreshCheckBox.IsChecked.Value,
                mWhatToShowView.AlwaysSelectPrivateFilesCheckBox.IsChecked.Value,
                mWhatToFindView.CompareByContentCheckBox.IsChecked.Value);

            return newOptions;
        }

        /// <summary>
        /// Copies options into the controls, as the inverse of GetOptions.
        /// </summary>
        void SetOptions(PendingChangesOptions options)
        {
            // Only the Checkouts flag decides this box, even though GetOptions sets OtherViews and
            // OtherSwitches along with it.
            mWhatToFindView.FindCheckoutsCheckBox.IsChecked =
                IsOptionIncluded(WorkspaceStatusOptions.Checkouts, options.WorkspaceStatusOptions);
            mWhatToFindView.FindChangedCheckBox.IsChecked =
                IsOptionIncluded(WorkspaceStatusOptions.Changed, options.WorkspaceStatusOptions);
            mWhatToShowView.ShowPrivateFilesCheckBox.IsChecked =
                IsOptionIncluded(WorkspaceStatusOptions.PrivateFiles, options.WorkspaceStatusOptions);
            mWhatToShowView.AlwaysSelectPrivateFilesCheckBox.IsChecked =
                options.AlwaysSelectPrivateFiles;
            // The always-select box is usable only when private files are shown. Here its enabled
            // state is set from the loaded value.
            mWhatToShowView.AlwaysSelectPrivateFilesCheckBox.IsEnabled =
                mWhatToShowView.ShowPrivateFilesCheckBox.IsChecked.Value;
            mWhatToShowView.ShowDeletedFilesCheckBox.IsChecked =
                IsOptionIncluded(WorkspaceStatusOptions.Deleted, options.WorkspaceStatusOptions);
            mWhatToShowView.ShowIgnoredFilesCheckBox.IsChecked =
                IsOptionIncluded(WorkspaceStatusOptions.IgnoredFiles, options.WorkspaceStatusOptions);
            mWhatToShowView.ShowCloakedFilesCheckBox.IsChecked =
                IsOptionIncluded(WorkspaceStatusOptions.CloakedFiles, options.WorkspaceStatusOptions);
            mVisualizationView.GroupInChangeListsCheckBox.IsChecked =
                options.UseChangeLists;
            mVisualizationView.GroupInCategoriesCheckBox.IsChecked =
                options.GroupInCategories;
            mVisualizationView.ViewAsATreeCheckBox.IsChecked =
                options.ViewAsATree;
            mWhatToShowView.AutoRefreshCheckBox.IsChecked =
                options.AutoRefresh;
            mMoveDetectionView.FindMovedCheckBox.IsChecked =
                IsOptionIncluded(WorkspaceStatusOptions.Moved, options.WorkspaceStatusOptions);
            // Inverse of the conversion in GetOptions: an AllowedChangesPerUnit of 0.2 gives (1 -
            // 0.2) * 100 = 80.
            mMoveDetectionView.Slider.Value =
                (1 - options.MovedMatchingOptions.AllowedChangesPerUnit) * 100;
            // Setting Slider.Value does not update the percentage label, which otherwise follows
            // only pointer moves, so the label is refreshed explicitly.
            mMoveDetectionView.UpdateSliderLabelValue(mMoveDetectionView.Slider.Value);
            mMoveDetectionView.MatchBinaryFilesCheckBox.IsChecked =
                options.MovedMatchingOptions.bBinMatchingOnlySameExtension;
            mMoveDetectionView.MatchTextFilesCheckBox.IsChecked =
                options.MovedMatchingOptions.bTxtMatchingOnlySameExtension;
            mMoveDetectionView.PreferSameNameMatchCheckBox.IsChecked =
                options.MovedMatchingOptions.bPreferSameNameMatch;
            mWhatToFindView.CompareByContentCheckBox.IsChecked =
                options.CheckFileContentForChanged;

            // Runs last, once FindMovedCheckBox holds its loaded state, so the dependent matching
            // controls start enabled or disabled to match it.
            mMoveDetectionView.EnableFindMovedOptions(mMoveDetectionView.FindMovedCheckBox.IsChecked.Value);
        }

        /// <summary>
        /// True only when every bit of option is also set in options; for a single flag, this means
        /// that flag is present.
        /// </summary>
        bool IsOptionIncluded(WorkspaceStatusOptions option, WorkspaceStatusOptions options)
        {
            return (options & option) == option;
        }

        /// <summary>
        /// True when the controls describe options different from those loaded in the constructor,
        /// as judged by AreSameOptions.
        /// </summary>
        bool IsDirty()
        {
            return !mInitialOptions.AreSameOptions(GetOptions());
        }

        /// <summary>
        /// Closes with Ok, the only result on which ChangeOptionsAsync saves anything.
        /// </summary>
        void SaveButton_Clicked(object sender, EventArgs e)
        {
            Close(DialogResult.Ok);
        }

        /// <summary>
        /// Closes with Cancel, so ChangeOptionsAsync returns without saving.
        /// </summary>
        void CancelButton_Clicked(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        /// <summary>
        /// Builds the four tab views, the tab control with its header panel and the Save and Cancel
        /// buttons, and places them in a DockPanel that becomes the dialog content. It assigns
        /// every view and button field, so it must run before anything reads them.
        /// </summary>
        void BuildComponents()
        {
            Padding = new Avalonia.Thickness(0);

            DockPanel panel = new DockPanel();

            mWhatToFindView = new WhatToFindView();
            mWhatToShowView = new WhatToShowView();
            mVisualizationView = new VisualizationView();
            mMoveDetectionView = new MoveDetectionView();

            mTabView = CreateTabView(
                mWhatToFindView,
                mWhatToShowView,
                mVisualizationView,
                mMoveDetectionView);
            mTabView.HorizontalAlignment = HorizontalAlignment.Stretch;
            Avalonia.Controls.Border tabHeaderPanel = AppUiFramework.ControlBuilder.TabView.CreateHeaderPanel(mTabView);

            mSaveButton = AppUiFramework.ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.OkButton));
            // IsDefault lets Enter trigger Save, and IsCancel lets Escape trigger Cancel.
            mSaveButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(mSaveButton, SaveButton_Clicked);

            mCancelButton = AppUiFramework.ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Clicked);

            // The chained assignment gives both buttons a minimum width of 100.
            mSaveButton.MinWidth = mCancelButton.MinWidth = 100;

            Avalonia.Controls.Panel buttonsPanel = AppUiFramework.EntriesPacker.CreateRightAlignedButtonsPanel();
            buttonsPanel.Margin = AppUiFramework.ControlBuilder.Margin.DialogButtonsMargin;

            AddButtonsToPanel(
                buttonsPanel,
                mSaveButton,
                mCancelButton);

            panel.AddChildren(tabHeaderPanel, null, mTabView, null, buttonsPanel, DockPanelChildrenOrder.Last);

            Content = panel;
        }

        /// <summary>
        /// Wraps each view in a tab item with a localized title. The tabs appear in the order they
        /// are passed to CreateTabControl.
        /// </summary>
        static Avalonia.Controls.TabControl CreateTabView(
            WhatToFindView whatToFindView,
            WhatToShowView whatToShowView,
            VisualizationView visualizationView,
            MoveDetectionView moveDetectionView)
        {
            TabItem whatToFindTabItem = AppUiFramework.ControlBuilder.TabView.CreateTabItem(
                                          PlasticLocalization.GetString(PlasticLocalization.Name.OptionsWhatToFindTabTitle));
            whatToFindTabItem.Content = whatToFindView;

            TabItem whatToShowTabItem = AppUiFramework.ControlBuilder.TabView.CreateTabItem(
                                          PlasticLocalization.GetString(PlasticLocalization.Name.OptionsWhatToShowTabTitle));
            whatToShowTabItem.Content = whatToShowView;

            TabItem visualizationTabItem = AppUiFramework.ControlBuilder.TabView.CreateTabItem(
                                             PlasticLocalization.GetString(PlasticLocalization.Name.OptionsVisualizationTabTitle));
            visualizationTabItem.Content = visualizationView;

            TabItem moveDetectionTabItem = AppUiFramework.ControlBuilder.TabView.CreateTabItem(
                                          PlasticLocalization.GetString(PlasticLocalization.Name.OptionsMovedMatchingTabTitle));
            moveDetectionTabItem.Content = moveDetectionView;

            return AppUiFramework.ControlBuilder.TabView.CreateTabControl(
                whatToFindTabItem,
                whatToShowTabItem,
                visualizationTabItem,
                moveDetectionTabItem);
        }

        const int DIALOG_WIDTH = 680;
        const int DIALOG_HEIGHT = 560;

        TabControl mTabView;

        Button mSaveButton;
        Button mCancelButton;
        WhatToFindView mWhatToFindView;
        WhatToShowView mWhatToShowView;
        VisualizationView mVisualizationView;
        MoveDetectionView mMoveDetectionView;

        /// <summary>
        /// Options as loaded when the dialog opened. The field is readonly and never reassigned, so
        /// IsDirty always compares against this snapshot.
        /// </summary>
        readonly PendingChangesOptions mInitialOptions;
    }
}
