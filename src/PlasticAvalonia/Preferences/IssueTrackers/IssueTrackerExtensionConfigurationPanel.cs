/*
 * Builds an Avalonia panel that edits an issue tracker's configuration and lets the user test the
 * connection through the given extension. The constructor creates one parameter control per
 * configuration parameter, then lays out a header row (label, test button, result icon, progress
 * area), two working-mode radio buttons, and a scrolling area with the parameter controls. Host,
 * user and password each get a single dedicated control, while branch prefixes and all other
 * parameters are kept in lists and matched by name. Reading the panel back rebuilds an
 * IssueTrackerConfiguration from the selected radio button and the controls' current values. The
 * branch prefix controls are enabled only while the "only show issues" mode is selected.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Media;
using Avalonia.VisualTree;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.Client.IssueTracker;

using PlasticGui;

namespace PlasticAvalonia.Preferences.IssueTrackers
{
    internal class IssueTrackerExtensionConfigurationPanel : StackPanel
    {
        internal Button TestConnectionButton { get { return mTestConnectionButton; } }
        internal Image TestConnectionIcon { get { return mTestConnectionIcon; } }

        /// <summary>
        /// The extension may be null; the test button then reports an unknown plugin instead of
        /// testing.
        /// </summary>
        internal IssueTrackerExtensionConfigurationPanel(
            IPlasticIssueTrackerExtension extension,
            string issueTrackerName,
            IssueTrackerConfiguration config)
        {
            mTestExtension = extension;

            BuildComponents(issueTrackerName, config);
        }

        /// <summary>
        /// Detaches the test button handler registered through the same exception catcher in
        /// BuildComponents, so the two calls must stay paired.
        /// </summary>
        internal void Dispose()
        {
            if (mBindIssuesRadioButtons != null)
                mBindIssuesRadioButtons.Dispose();

            mEventExceptionsCatcher.UnsetClickEvent(
                mTestConnectionButton,
                TestConnectionButton_Clicked);
        }

        internal IssueTrackerConfiguration GetIssueTrackerConfigurationFromControls()
        {
            return new IssueTrackerConfiguration(
                GetExtensionWorkingMode(),
                GetParameters());
        }

        /// <summary>
        /// Each loaded parameter is routed to its control by type, and by name for branch prefixes
        /// and other parameters. The working mode is applied first, so the prefix controls'
        /// enablement follows the loaded mode.
        /// </summary>
        internal void UpdateConfiguration(IssueTrackerConfiguration loadedConfig)
        {
            CheckWorkingModeCheckbox(loadedConfig.WorkingMode);

            foreach (IssueTrackerConfigurationParameter loadedConfigParameter in
                loadedConfig.GetAllParameters())
            {
                IssueTrackerConfigurationParameterControl control =
                    GetControlForParameter(loadedConfigParameter);

                control.UpdateParameterData(loadedConfigParameter);
            }
        }

        void TestConnectionButton_Clicked(object sender, EventArgs args)
        {
            if (mTestExtension == null)
            {
                GuiMessage.ShowError(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.UnknownIssueTrackerPlugin));
                return;
            }

            // The test runs against the values currently in the controls, not the configuration
            // the panel was built from, so unsaved edits are tested.
            TestConnectionForConfig(GetIssueTrackerConfigurationFromControls());
        }

        /// <summary>
        /// Radio button 0 is "only show issues", so branch prefix controls are enabled exactly when
        /// that option is checked.
        /// </summary>
        void RadioButton_CheckedChanged(object sender, EventArgs args)
        {
            SetBranchPrefixCheckboxesEnabledState(mBindIssuesRadioButtons.RadioButtons[0].IsChecked.Value);
        }

        /// <summary>
        /// The icon is hidden while the test runs. isOk is written by the first delegate and read
        /// by the second, which restores the UI once the test ends. If TestConnection throws, isOk
        /// stays false, and the error text includes waiter.Exception's message when one is set, or
        /// an empty string otherwise.
        /// </summary>
        void TestConnectionForConfig(IssueTrackerConfiguration config)
        {
            mTestConnectionIcon.IsVisible = false;
            mProgressControls.ShowProgress(string.Empty);
            bool isOk = false;
            IThreadWaiter waiter = ThreadWaiter.GetModalWaiter();

            waiter.Execute(
                () =>
                {
                    isOk = mTestExtension.TestConnection(config);
                },
                () =>
                {
                    mProgressControls.HideProgress();

                    mTestConnectionIcon.IsVisible = true;

                    if (isOk)
                    {
                        mTestConnectionIcon.Source = PlasticImages.GetImage(
                            PlasticImages.Name.Check, ThemeBrushes.Name.Success);
                    }
                    else
                    {
                        mTestConnectionIcon.Source = PlasticImages.GetImage(
                            PlasticImages.Name.No, ThemeBrushes.Name.Error);

                        GuiMessage.ShowError(PlasticLocalization.GetString(
                            PlasticLocalization.Name.ErrorTestingIssueTrackerConnection,
                            waiter.Exception == null ? string.Empty : waiter.Exception.Message));
                    }
                });
        }

        /// <summary>
        /// Host, user and password map to their single fields. Branch prefixes are looked up by
        /// name in their own list, and every other type is looked up by name in mParameterControls.
        /// Returns null for a null parameter or when no control has that name.
        /// </summary>
        IssueTrackerConfigurationParameterControl GetControlForParameter(
            IssueTrackerConfigurationParameter parameter)
        {
            if (parameter == null)
                return null;

            switch (parameter.Type)
            {
                case IssueTrackerConfigurationParameterType.Host:
                    return mHost;
                case IssueTrackerConfigurationParameterType.User:
                    return mUser;
                case IssueTrackerConfigurationParameterType.Password:
                    return mPassword;
                case IssueTrackerConfigurationParameterType.BranchWorkItemPrefix:
                    return GetParameterControlByName(parameter.Name, mBranchPrefixes);
            }

            return GetParameterControlByName(parameter.Name, mParameterControls);
        }

        /// <summary>
        /// Only index 1 maps to BindToChangesets. Any other index, including one outside the two
        /// buttons, falls back to OnlyShowInGui.
        /// </summary>
        ExtensionWorkingMode GetExtensionWorkingMode()
        {
            if (mBindIssuesRadioButtons.GetCheckedRadioButtonIndex() == BIND_TO_CHANGESETS_INDEX)
                return ExtensionWorkingMode.BindToChangesets;

            return ExtensionWorkingMode.OnlyShowInGui;
        }

        /// <summary>
        /// Output order is host, user, password, branch prefixes, then other parameters. Missing
        /// single controls are skipped rather than added as null entries.
        /// </summary>
        List<IssueTrackerConfigurationParameter> GetParameters()
        {
            List<IssueTrackerConfigurationParameter> result = new List<IssueTrackerConfigurationParameter>();

            if (mHost != null)
                result.Add(mHost.GetConfigurationParameter());

            if (mUser != null)
                result.Add(mUser.GetConfigurationParameter());

            if (mPassword != null)
                result.Add(mPassword.GetConfigurationParameter());

            foreach (IssueTrackerConfigurationParameterControl branchPrefixControl in mBranchPrefixes)
                result.Add(branchPrefixControl.GetConfigurationParameter());

            foreach (IssueTrackerConfigurationParameterControl parameterControl in mParameterControls)
                result.Add(parameterControl.GetConfigurationParameter());

            return result;
        }

        /// <summary>
        /// Relies on every parameter control already existing and on mContentPanel having been
        /// created in BuildComponents. The controls are stacked in the same order GetParameters
        /// uses. The scroll area has a fixed height of 175 with its vertical bar always shown, so
        /// long parameter lists scroll inside the border.
        /// </summary>
        Border GetContentPanel()
        {
            if (mHost != null)
            {
                mContentPanel.Children.Add(mHost.GetControl(true));
            }

            Control credentialsControl = GetCredentialsPanel();

            if (credentialsControl != null)
            {
                mContentPanel.Children.Add(credentialsControl);
            }

            mBranchPrefixes.ForEach((bp) =>
                mContentPanel.Children.Add(bp.GetControl(true)));

            mParameterControls.ForEach((p) => mContentPanel.Children.Add(p.GetControl(true)));

            ScrollViewer innerPanel = new ScrollViewer();
            innerPanel.Height = TASKCONTROL_CONFIG_AREA_HEIGHT;
            innerPanel.Content = mContentPanel;
            innerPanel.VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Visible;

            return new Border()
            {
                BorderThickness = new Avalonia.Thickness(1),
                BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.GroupBorder),
                Child = innerPanel,
                Margin = ControlBuilder.Margin.DefaultTop
            };
        }

        /// <summary>
        /// There are four cases. With neither control it returns null; with only one it returns
        /// that control alone. With both, they sit side by side in one horizontal panel, with
        /// margins on the facing sides.
        /// </summary>
        Control GetCredentialsPanel()
        {
            if (mUser == null && mPassword == null)
                return null;

            if (mPassword == null)
                return mUser.GetControl(true);

            if (mUser == null)
                return mPassword.GetControl(true);

            Control credentialsUserControl = mUser.GetControl(false);
            credentialsUserControl.Margin = ControlBuilder.Margin.DefaultRight;

            Control credentialsPasswordControl = mPassword.GetControl(false);
            credentialsPasswordControl.Margin = ControlBuilder.Margin.DefaultLeft;
            // The first TextBlock found inside the password control gets a fixed width of 90 for
            // the side-by-side layout.
            credentialsPasswordControl.FindDescendantOfType<TextBlock>().Width = 90;

            Panel panel = EntriesPacker.CreateHPanel(
                0,
                credentialsUserControl,
                credentialsPasswordControl);

            panel.Margin = ControlBuilder.Margin.DefaultVertical;

            return panel;
        }

        /// <summary>
        /// The prefix controls' enablement is set directly here, so it matches the mode even when
        /// no radio click occurs. For example, BindToChangesets disables all prefixes and checks
        /// button 1.
        /// </summary>
        void CheckWorkingModeCheckbox(ExtensionWorkingMode workingMode)
        {
            bool shouldBeEnabled = workingMode == ExtensionWorkingMode.OnlyShowInGui;

            SetBranchPrefixCheckboxesEnabledState(shouldBeEnabled);

            if (shouldBeEnabled)
            {
                mBindIssuesRadioButtons.RadioButtons[0].IsChecked = true;
                return;
            }

            mBindIssuesRadioButtons.RadioButtons[1].IsChecked = true;
        }

        void SetBranchPrefixCheckboxesEnabledState(bool shouldBeEnabled)
        {
            foreach (IssueTrackerConfigurationParameterControl branchPrefixControl in mBranchPrefixes)
                branchPrefixControl.SetEnablement(shouldBeEnabled);
        }

        /// <summary>
        /// This is a linear search over the controls' current parameter names. With duplicate names
        /// the first match wins, and null is returned when nothing matches.
        /// </summary>
        static IssueTrackerConfigurationParameterControl GetParameterControlByName(
            string name,
            List<IssueTrackerConfigurationParameterControl> controlList)
        {
            foreach (IssueTrackerConfigurationParameterControl control in controlList)
            {
                if (control.GetConfigurationParameter().Name == name)
                    return control;
            }

            return null;
        }

        void BuildComponents(string issueTrackerName, IssueTrackerConfiguration config)
        {
            // The localized label is a format string, and the tracker name fills its placeholder.
            mIssueTrackerNameLabel = TextBlocks.CreateTextBlock(
                string.Format(
                    PlasticLocalization.GetString(PlasticLocalization.Name.TestIssueTrackerConfigurationLabel),
                    issueTrackerName));

            mIssueTrackerNameLabel.VerticalAlignment = VerticalAlignment.Center;
            mIssueTrackerNameLabel.FontWeight = FontWeight.Bold;
            mIssueTrackerNameLabel.Width = LABELS_WIDTH;

            // The order of these two labels fixes the radio indices: 0 is "only show issues" and 1
            // is "bind to changesets", which BIND_TO_CHANGESETS_INDEX and the handlers depend on.
            mBindIssuesRadioButtons = Buttons.CreateRadioButtonGroup(
                "BindIssuesGroup",
                new List<string>
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.OnlyShowIssuesLabel),
                    PlasticLocalization.GetString(PlasticLocalization.Name.BindToChangesetsLabel)
                });

            mBindIssuesRadioButtons.AddClickEvent(RadioButton_CheckedChanged);

            mTestConnectionButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.TestConnectionButton));

            mTestConnectionButton.Margin = new Avalonia.Thickness(5);
            mTestConnectionButton.Width = BUTTONS_WIDTH;

            // The handler is registered through the exception catcher so Dispose can remove it
            // with the matching UnsetClickEvent.
            mEventExceptionsCatcher.SetClickEvent(
                mTestConnectionButton,
                TestConnectionButton_Clicked);

            // The icon starts with no image; its source is set only after a connection test
            // finishes.
            mTestConnectionIcon = Images.CreateImage((IImage)null, 16);
            mTestConnectionIcon.Margin = ControlBuilder.Margin.DefaultLeft;

            var validationArea = new Ui.ValidationArea();
            validationArea.Margin = ControlBuilder.Margin.DefaultLeft;

            // The progress controls are tied to the validation area and the test button used
            // during TestConnectionForConfig.
            mProgressControls = new Ui.ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label,
                mTestConnectionButton);

            mContentPanel = new StackPanel();
            mContentPanel.Margin = new Avalonia.Thickness(0, 5, 0, 0);

            Panel intTrackerGroup = new StackPanel();

            intTrackerGroup.Children.Add(
                EntriesPacker.CreateHPanel(
                    0,
                    mIssueTrackerNameLabel,
                    mTestConnectionButton,
                    mTestConnectionIcon,
                    validationArea));

            intTrackerGroup.Children.Add(mBindIssuesRadioButtons.RadioButtons[0]);
            intTrackerGroup.Children.Add(mBindIssuesRadioButtons.RadioButtons[1]);

            // Both lists must exist before the loop, because CreateParameterControl appends to
            // them.
            mBranchPrefixes = new List<IssueTrackerConfigurationParameterControl>();
            mParameterControls = new List<IssueTrackerConfigurationParameterControl>();

            foreach (IssueTrackerConfigurationParameter configParameter in config.GetAllParameters())
            {
                CreateParameterControl(configParameter);
            }

            // This runs after all controls are created, so the branch prefix enablement reaches
            // every prefix control.
            CheckWorkingModeCheckbox(config.WorkingMode);

            Children.Add(intTrackerGroup);
            Children.Add(GetContentPanel());
        }

        /// <summary>
        /// If several parameters share a type, a later host or user replaces the earlier control.
        /// The first password is kept and later ones are ignored. Branch prefixes and untyped
        /// parameters are all appended.
        /// </summary>
        void CreateParameterControl(IssueTrackerConfigurationParameter parameter)
        {
            switch (parameter.Type)
            {
                case IssueTrackerConfigurationParameterType.Host:
                    mHost = new IssueTrackerConfigurationParameterControl(parameter);
                    break;
                case IssueTrackerConfigurationParameterType.User:
                    mUser = new IssueTrackerConfigurationParameterControl(parameter);
                    break;
                case IssueTrackerConfigurationParameterType.Password:
                    if (mPassword == null)
                        mPassword = new IssueTrackerConfigurationParameterControl(parameter);
                    break;
                case IssueTrackerConfigurationParameterType.BranchWorkItemPrefix:
                    mBranchPrefixes.Add(new IssueTrackerConfigurationParameterControl(parameter));
                    break;
                default:
                    mParameterControls.Add(new IssueTrackerConfigurationParameterControl(parameter));
                    break;
            }
        }

        RadioButtonGroup mBindIssuesRadioButtons;
        TextBlock mIssueTrackerNameLabel;
        Image mTestConnectionIcon;
        Button mTestConnectionButton;
        Panel mContentPanel;
        IProgressControls mProgressControls;

        /// <summary>
        /// This may be null; TestConnectionButton_Clicked checks it before any test runs.
        /// </summary>
        readonly IPlasticIssueTrackerExtension mTestExtension;

        IssueTrackerConfigurationParameterControl mHost;
        IssueTrackerConfigurationParameterControl mUser;
        IssueTrackerConfigurationParameterControl mPassword;
        /// <summary>
        /// Branch prefix controls are kept apart from other parameters so their enablement can
        /// follow the working mode.
        /// </summary>
        List<IssueTrackerConfigurationParameterControl> mBranchPrefixes;
        List<IssueTrackerConfigurationParameterControl> mParameterControls;

        /// <summary>
        /// Shared by BuildComponents and Dispose to register and remove the test button click
        /// handler.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        const int TASKCONTROL_CONFIG_AREA_HEIGHT = 175;
        const int BUTTONS_WIDTH = 200;
        const int LABELS_WIDTH = 275;
        /// <summary>
        /// Must match the position of the "bind to changesets" label in the radio group built in
        /// BuildComponents.
        /// </summary>
        const int BIND_TO_CHANGESETS_INDEX = 1;
    }
}
