/*
 * Builds the shelve and switch preferences page with two radio button groups: what to undo after
 * shelving, and what to do with pending changes when switching. The position of the checked button
 * in each group is an index into a static list, mUndoActions or mSwitchActions. For that reason
 * the label order in each Create*RadioButtonsArea method must match the order of its list. The
 * constructor builds the groups and then checks the buttons that match the stored settings.
 * SavePreferences maps the checked indexes back to values, saving the undo behavior to
 * PlasticGuiConfig and the switch action to ClientConfig.
 */
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

using Codice.Client.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.PendingChanges;
using AppUiFramework;
using AppUiFramework.Controls;

namespace PlasticAvalonia.Preferences
{
    internal class ShelveAndSwitchOptionsView : StackPanel, IPreferencesView
    {
        internal RadioButtonGroup SwitchActionGroup { get { return mSwitchActionRadioGroup; } }

        /// <summary>
        /// The groups come back through out parameters so they can be stored in readonly fields,
        /// which may only be assigned in the constructor. InitializeValues needs the buttons to
        /// exist, so it runs second.
        /// </summary>
        internal ShelveAndSwitchOptionsView()
        {
            BuildComponents(
                out mUndoAfterShelveRadioGroup,
                out mSwitchActionRadioGroup);

            InitializeValues(
                mUndoAfterShelveRadioGroup,
                mSwitchActionRadioGroup);
        }

        /// <summary>
        /// The two settings go to two different stores, each saved on its own; the GUI config is
        /// saved before the client config.
        /// </summary>
        bool IPreferencesView.SavePreferences()
        {
            PlasticGuiConfig plasticGuiConfig = PlasticGuiConfig.Get();
            plasticGuiConfig.Configuration.ShelvingUndoBehavior = GetSelectedShelvingUndoBehavior(mUndoAfterShelveRadioGroup);
            plasticGuiConfig.Save();

            ClientConfigData clientConfigData = ClientConfig.Get().GetClientConfigData();
            clientConfigData.SetPendingChangesOnSwitchAction(
                GetSelectedSwitchBehavior(mSwitchActionRadioGroup));

            ClientConfig.Get().Save(clientConfigData);

            return true;
        }

        void BuildComponents(
            out RadioButtonGroup undoAfterShelveRadioGroup,
            out RadioButtonGroup switchActionRadioGroup)
        {
            // Puts 20 units of space between the shelve area and the switch area.
            Spacing = 20;

            Children.Add(CreateUndoAfterShelveBehaviorArea(
                out undoAfterShelveRadioGroup));
            Children.Add(
                CreateSwitchActionArea(out switchActionRadioGroup));
        }

        /// <summary>
        /// Maps the checked button index into mUndoActions, e.g. index 1 gives
        /// UndoShelveProcessedItemsOnly. With no button checked (-1), it falls back to None.
        /// </summary>
        static UndoShelveBehavior GetSelectedShelvingUndoBehavior(
            RadioButtonGroup undoAfterShelveRadioGroup)
        {
            int selectedIndex = undoAfterShelveRadioGroup.GetCheckedRadioButtonIndex();
            if (selectedIndex == -1)
                return UndoShelveBehavior.None;

            return mUndoActions[selectedIndex];
        }

        /// <summary>
        /// Applies the same mapping to the switch group, e.g. index 3 gives ShelvePendingChanges,
        /// and -1 falls back to DoNothing. The index is used directly, so the group may have no
        /// more buttons than mSwitchActions has entries.
        /// </summary>
        static UserAction GetSelectedSwitchBehavior(RadioButtonGroup switchActionRadioGroup)
        {
            int selectedIndex = switchActionRadioGroup.GetCheckedRadioButtonIndex();
            if (selectedIndex == -1)
                return UserAction.DoNothing;

            return mSwitchActions[selectedIndex];
        }

        /// <summary>
        /// Checks one button per group from the stored settings. Each stored value must be one of
        /// the list entries, because IndexOf returns -1 for an absent value and that index is used
        /// directly on RadioButtons.
        /// </summary>
        static void InitializeValues(
            RadioButtonGroup undoAfterShelveRadioGroup,
            RadioButtonGroup switchActionRadioGroup)
        {
            int shelvingUndoBehaturIndex = mUndoActions.IndexOf(
                PlasticGuiConfig.Get().Configuration.ShelvingUndoBehavior);

            undoAfterShelveRadioGroup.RadioButtons[shelvingUndoBehaturIndex].IsChecked = true;

            int switchActionIndex = mSwitchActions.IndexOf(
                ClientConfig.Get().GetPendingChangesOnSwitchAction());

            switchActionRadioGroup.RadioButtons[
                switchActionIndex].IsChecked = true;
        }

        static StackPanel CreateUndoAfterShelveBehaviorArea(
            out RadioButtonGroup undoAfterShelveRadioGroup)
        {
            StackPanel shelveUndoBehaviourPanel = new StackPanel();
            shelveUndoBehaviourPanel.Spacing = 10;

            var label = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ShelveUndoOperationPlaceholder));

            shelveUndoBehaviourPanel.Children.Add(label);
            shelveUndoBehaviourPanel.Children.Add(
                CreateUndoAfterShelveRadioButtonsArea(out undoAfterShelveRadioGroup));

            return shelveUndoBehaviourPanel;
        }

        /// <summary>
        /// Creates three buttons whose positions 0, 1 and 2 correspond to None,
        /// UndoShelveProcessedItemsOnly and UndoShelveIgnoredItemsOnly in mUndoActions. Each button
        /// is wrapped together with its explanation text.
        /// </summary>
        static StackPanel CreateUndoAfterShelveRadioButtonsArea(
            out RadioButtonGroup undoAfterShelveRadioGroup)
        {
            var buttonsPanel = new StackPanel();
            buttonsPanel.Margin = new Thickness(HORIZONTAL_MARGIN, 0, 0, 0);
            buttonsPanel.Spacing = 5;

            undoAfterShelveRadioGroup = ControlBuilder.Buttons.CreateRadioButtonGroup(
                "UndoChangesAfterShelveGroup",
                new List<string>()
                {
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.ShelveUndoOperationNone),
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.ShelveUndoOperationProcessedOnly),
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.ShelveUndoOperationIgnored)
                });

            buttonsPanel.Children.Add(
                CreateRadioButtonAndExplanation(
                    undoAfterShelveRadioGroup.RadioButtons[0],
                    PlasticLocalization.GetString(PlasticLocalization.Name.ShelveUndoOperationNoneExplanation)));
            buttonsPanel.Children.Add(
                CreateRadioButtonAndExplanation(
                    undoAfterShelveRadioGroup.RadioButtons[1],
                    PlasticLocalization.GetString(PlasticLocalization.Name.ShelveUndoOperationProcessedOnlyExplanation)));
            buttonsPanel.Children.Add(
                CreateRadioButtonAndExplanation(
                    undoAfterShelveRadioGroup.RadioButtons[2],
                    PlasticLocalization.GetString(PlasticLocalization.Name.ShelveUndoOperationIgnoredExplanation)));

            return buttonsPanel;
        }

        static StackPanel CreateSwitchActionArea(
            out RadioButtonGroup switchActionRadioGroup)
        {
            var switchActionPanel = new StackPanel();
            switchActionPanel.Spacing = 10;

            var label = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.OnSwitchActionLabel));

            switchActionPanel.Children.Add(label);
            switchActionPanel.Children.Add(
                CreateSwitchActionRadioButtonsArea(out switchActionRadioGroup));

            return switchActionPanel;
        }

        /// <summary>
        /// Creates four buttons. Position 0 (keep pending changes locally) maps to DoNothing, 1 to
        /// ShowMessage, 2 to ApplyPendingChangesToDestination and 3 to ShelvePendingChanges.
        /// Reordering these labels without reordering mSwitchActions would save a different action
        /// from the one shown.
        /// </summary>
        static StackPanel CreateSwitchActionRadioButtonsArea(
            out RadioButtonGroup switchActionRadioGroup)
        {
            var buttonsPanel = new StackPanel();
            buttonsPanel.Margin = new Thickness(HORIZONTAL_MARGIN, 0, 0, 0);
            buttonsPanel.Spacing = 5;

            switchActionRadioGroup = ControlBuilder.Buttons.CreateRadioButtonGroup(
                "SwitchActionRadioGroup",
                new List<string>()
                {
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.OnSwitchActionKeepPendingChangesLocally),
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.OnSwitchActionShowMessage),
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.OnSwitchActionApplyPendingChangesToDestination),
                    PlasticLocalization.GetString(PlasticLocalization.Name.OnSwitchActionShelve),
                });

            buttonsPanel.Children.Add(
                CreateRadioButtonAndExplanation(
                    switchActionRadioGroup.RadioButtons[0],
                    PlasticLocalization.GetString(PlasticLocalization.Name.OnSwitchActionNothingExplanation)));
            buttonsPanel.Children.Add(
                CreateRadioButtonAndExplanation(
                    switchActionRadioGroup.RadioButtons[1],
                    PlasticLocalization.GetString(PlasticLocalization.Name.OnSwitchActionShowMessageExplanation)));
            buttonsPanel.Children.Add(
                CreateRadioButtonAndExplanation(
                    switchActionRadioGroup.RadioButtons[2],
                    PlasticLocalization.GetString(PlasticLocalization.Name.OnSwitchActionAutomaticExplanation)));
            buttonsPanel.Children.Add(
                CreateRadioButtonAndExplanation(
                    switchActionRadioGroup.RadioButtons[3],
                    PlasticLocalization.GetString(PlasticLocalization.Name.OnSwitchActionShelveExplanation)));

            return buttonsPanel;
        }

        /// <summary>
        /// Stacks a radio button over its explanation, with the explanation indented 25 units.
        /// MinHeight is reset to 0 so the button's height comes from its content alone.
        /// </summary>
        static StackPanel CreateRadioButtonAndExplanation(
            RadioButton radioButton, string explanationText)
        {
            StackPanel panel = new StackPanel();
            radioButton.MinHeight = 0;

            var explanationTextBox = ControlBuilder.TextBlocks.CreateDescriptionTextBlock(explanationText);
            explanationTextBox.Margin = new Thickness(25, 0, 0, 0);

            panel.Children.Add(radioButton);
            panel.Children.Add(explanationTextBox);

            return panel;
        }

        /// <summary>
        /// Assigned once in the constructor through BuildComponents, then read by SavePreferences.
        /// </summary>
        readonly RadioButtonGroup mUndoAfterShelveRadioGroup;
        readonly RadioButtonGroup mSwitchActionRadioGroup;

        /// <summary>
        /// The order must match the button order in CreateSwitchActionRadioButtonsArea, since the
        /// index of the checked button selects the entry.
        /// </summary>
        static readonly List<UserAction> mSwitchActions = new List<UserAction>()
        {
            UserAction.DoNothing,
            UserAction.ShowMessage,
            UserAction.ApplyPendingChangesToDestination,
            UserAction.ShelvePendingChanges
        };

        /// <summary>
        /// The order must match the three buttons in CreateUndoAfterShelveRadioButtonsArea, both
        /// when loading and when saving.
        /// </summary>
        static readonly List<UndoShelveBehavior> mUndoActions = new List<UndoShelveBehavior>()
        {
            UndoShelveBehavior.None,
            UndoShelveBehavior.UndoShelveProcessedItemsOnly,
            UndoShelveBehavior.UndoShelveIgnoredItemsOnly
        };

        /// <summary>
        /// Left indent of both button groups under their labels.
        /// </summary>
        const int HORIZONTAL_MARGIN = 30;
    }
}
