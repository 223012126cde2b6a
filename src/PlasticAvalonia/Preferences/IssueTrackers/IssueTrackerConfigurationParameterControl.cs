/*
 * Builds and backs the editing control for one issue tracker configuration parameter, choosing the
 * control by the parameter's Type: a check box for Bool, a centered text block for Label, and a
 * name-labelled text box for anything else, masked for Password. GetControl must run first, since
 * GetConfigurationParameter, SetEnablement and UpdateParameterData work through the control fields
 * it fills. Password values are held encrypted in the parameter and shown decrypted: the text box
 * receives CryptoServices.GetDecryptedPassword of the stored value, and GetConfigurationParameter
 * encrypts the typed text again.
 */
using Avalonia;
using Avalonia.Controls;

using AppUiFramework;
using AppUiFramework.ControlBuilder;

using Codice.Client.IssueTracker;
using Codice.Utils;

namespace PlasticAvalonia.Preferences.IssueTrackers
{
    internal class IssueTrackerConfigurationParameterControl
    {
        internal IssueTrackerConfigurationParameterControl(
            IssueTrackerConfigurationParameter parameter)
        {
            mParameter = parameter;
        }

        /// <summary>
        /// A null parameter yields a null control. Each call builds a new control and overwrites
        /// the field the other methods read, so only the latest control stays linked to this
        /// instance.
        /// </summary>
        internal Control GetControl(
            bool bIsNarrowLabelRequested)
        {
            if (mParameter == null)
                return null;

            if (mParameter.Type == IssueTrackerConfigurationParameterType.Bool)
            {
                return BuildBooleanParameterControl();
            }

            if (mParameter.Type == IssueTrackerConfigurationParameterType.Label)
            {
                return BuildLabelParameterControl();
            }

            return BuildTextParameterControl(bIsNarrowLabelRequested);
        }

        /// <summary>
        /// Returns a new object rather than changing the stored parameter: Name, Type and IsGlobal
        /// are copied, and only Value is read back from the control. For Bool, text and Password
        /// types this needs the control from GetControl, or the field read is null.
        /// </summary>
        internal IssueTrackerConfigurationParameter GetConfigurationParameter()
        {
            var result = new IssueTrackerConfigurationParameter();

            result.Name = mParameter.Name;
            result.Value = GetParameterValue();
            result.Type = mParameter.Type;
            result.IsGlobal = mParameter.IsGlobal;

            return result;
        }

        /// <summary>
        /// The check box takes precedence; a Label parameter has neither field, so the call changes
        /// nothing.
        /// </summary>
        internal void SetEnablement(bool value)
        {
            if (mBoolValueCheckbox != null)
            {
                mBoolValueCheckbox.IsEnabled = value;
                return;
            }

            if (mTextValueTextbox == null)
                return;

            mTextValueTextbox.IsEnabled = value;
        }

        /// <summary>
        /// The guard checks the stored parameter, not the new one, so an instance created with null
        /// never takes updates. The new parameter replaces the stored one before its Type is read,
        /// so the branch follows the new type; if no control of that kind was built, only the
        /// stored parameter changes.
        /// </summary>
        internal void UpdateParameterData(IssueTrackerConfigurationParameter param)
        {
            if (mParameter == null)
                return;

            mParameter = param;

            if (mParameter.Type == IssueTrackerConfigurationParameterType.Bool)
            {
                if (mBoolValueCheckbox != null)
                    mBoolValueCheckbox.IsChecked = ParseParameterBooleanValue(param);

                return;
            }

            if (mParameter.Type == IssueTrackerConfigurationParameterType.Label)
            {
                if (mLabelValueLabel != null)
                    mLabelValueLabel.Text = param.Value;

                return;
            }

            if (mTextValueTextbox == null)
                return;

            if (mParameter.Type == IssueTrackerConfigurationParameterType.Password)
            {
                mTextValueTextbox.Text = CryptoServices.GetDecryptedPassword(
                    mParameter.Value);

                return;
            }

            mTextValueTextbox.Text = mParameter.Value;
        }

        Control BuildBooleanParameterControl()
        {
            mBoolValueCheckbox = Checkboxes.CreateCheckBox(mParameter.Name);

            mBoolValueCheckbox.IsChecked = ParseParameterBooleanValue(mParameter);
            mBoolValueCheckbox.Margin = new Thickness(5, 5, 0, 5);

            return mBoolValueCheckbox;
        }

        Control BuildLabelParameterControl()
        {
            mLabelValueLabel = TextBlocks.CreateLabelTextBlock(mParameter.Value);

            mLabelValueLabel.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center;
            mLabelValueLabel.Margin = new Thickness(5, 15, 5, 15);

            return mLabelValueLabel;
        }

        Panel BuildTextParameterControl(
         bool bIsNarrowLabelRequested)
        {
            // The label is the parameter name followed by a colon, at the fixed LABEL_WIDTH of
            // 185.
            Avalonia.Controls.TextBlock parameterTextBlock = TextBlocks.
                CreateLabelTextBlock(mParameter.Name + ":");

            parameterTextBlock.Width = LABEL_WIDTH;
            parameterTextBlock.Margin = ControlBuilder.Margin.DefaultLeft;

            // Password parameters get a masked text box showing the decrypted value; every other
            // type that is neither Bool nor Label gets a plain text box with the raw value.
            mTextValueTextbox =
                mParameter.Type == IssueTrackerConfigurationParameterType.Password ?
                    TextBoxes.CreatePasswordTextBox() : TextBoxes.CreateTextBox();

            mTextValueTextbox.Width = GetTextBoxWidth(bIsNarrowLabelRequested);

            mTextValueTextbox.Text =
                mParameter.Type == IssueTrackerConfigurationParameterType.Password ?
                CryptoServices.GetDecryptedPassword(mParameter.Value) : mParameter.Value;

            var result = EntriesPacker.CreateHPanel(
                0,
                parameterTextBlock,
                mTextValueTextbox);

            result.Margin = ControlBuilder.Margin.DefaultVertical;

            return result;
        }

        string GetParameterValue()
        {
            if (mParameter.Type == IssueTrackerConfigurationParameterType.Bool)
            {
                // IsChecked is a nullable bool, so this gives "True" or "False", which
                // ParseParameterBooleanValue reads back case-insensitively; an indeterminate state
                // gives an empty string.
                return mBoolValueCheckbox.IsChecked.ToString();
            }

            if (mParameter.Type == IssueTrackerConfigurationParameterType.Label)
            {
                return mParameter.Value;
            }

            if (mParameter.Type == IssueTrackerConfigurationParameterType.Password)
            {
                // The text box holds plain text, so it is encrypted again before the value leaves
                // this class.
                return CryptoServices.GetEncryptedPassword(mTextValueTextbox.Text);
            }

            return mTextValueTextbox.Text;
        }

        static int GetTextBoxWidth(bool bIsNarrowLabelRequested)
        {
            // True gives the 350-wide box and false the 122-wide one.
            return bIsNarrowLabelRequested ? TEXTBOX_WIDTH : SMALL_TEXTBOX_WIDTH;
        }

        static bool ParseParameterBooleanValue(IssueTrackerConfigurationParameter parameter)
        {
            // Anything bool.TryParse rejects, including null, empty or "yes", becomes false;
            // "True" and "true" both become true.
            if (!bool.TryParse(parameter.Value, out bool result))
                return false;

            return result;
        }

        /// <summary>
        /// Replaced by UpdateParameterData; its Name, Type and Value drive which control is built
        /// and what it first shows.
        /// </summary>
        IssueTrackerConfigurationParameter mParameter;

        /// <summary>
        /// A single GetControl call sets at most one of these three fields, matching the
        /// parameter's Type.
        /// </summary>
        TextBox mTextValueTextbox;
        CheckBox mBoolValueCheckbox;
        TextBlock mLabelValueLabel;

        const int LABEL_WIDTH = 185;
        const int SMALL_TEXTBOX_WIDTH = 122;
        const int TEXTBOX_WIDTH = 350;
    }
}
