/*
 * Before a switch, asks the user whether to shelve pending changes or to switch without shelving,
 * and turns the answer into a ShelvePendingChangesAction. ConfirmContinue shows the modal dialog
 * synchronously and maps its DialogResult: No means shelve and switch, Yes means do not shelve,
 * and anything else cancels. The dialog holds a two-option radio group. When
 * warnOverwriteExistingShelves is set, a warning row tracks the shelve option and a second
 * confirmation is required before closing with that choice. Handlers wired in BuildComponents
 * through the instance catcher are detached in Dispose, which the using block in ConfirmContinue
 * calls.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;

using log4net.Repository.Hierarchy;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Controls;
using AppUiFramework.Theme;
using AppUiFramework.ControlBuilder;

using Codice.Client.Commands;

using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.Update
{
    internal class ShelvePendingChangesDialog : PlasticDialog, IDisposable
    {
        internal static ShelvePendingChangesAction ConfirmContinue(
            Window window,
            string srcObject,
            string dstObject,
            bool canBringPendingChanges,
            bool warnOverwriteExistingShelves)
        {
            using (ShelvePendingChangesDialog dlg = new (
                              srcObject,
                              dstObject,
                              canBringPendingChanges,
                              warnOverwriteExistingShelves))
            {
                // Blocks until the dialog closes; the using block then disposes it, detaching its
                // handlers.
                DialogResult result = dlg.ShowDialogSync<DialogResult>(window);

                // The result values run against their names: Yes is produced for the second radio
                // option (do not shelve) and No for the first (shelve and switch). Cancel, or a
                // close that sets neither, falls through to Cancel.
                if (result == DialogResult.Yes)
                    return ShelvePendingChangesAction.DoNotShelve;

                if (result == DialogResult.No)
                    return ShelvePendingChangesAction.ShelveAndSwitch;

                return ShelvePendingChangesAction.Cancel;
            }
        }

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new();

        ShelvePendingChangesDialog(
            string srcObject,
            string dstObject,
            bool canBringPendingChanges,
            bool warnOverwriteExistingShelves)
        {
            // Kept for the handlers, which use it to know whether the overwrite confirmation
            // applies and whether the warning panel exists.
            mWarnOverwriteExistingShelves = warnOverwriteExistingShelves;

            Title = PlasticLocalization.GetString(
                PlasticLocalization.Name.ConfirmSwitch);

            Width = DIALOG_WIDTH;

            // The out arguments are the readonly fields themselves, so each assignment inside
            // BuildComponents writes the field directly. That is why AddButtons there can already
            // read mSwitchButton and mCancelButton.
            BuildComponents(
                srcObject, dstObject,
                canBringPendingChanges, warnOverwriteExistingShelves,
                out mSwitchButton,
                out mCancelButton,
                out mRadioButtonGroup,
                out mWarningPanel);
        }

        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                  mSwitchButton,
                  SwitchButton_Clicked);

            mEventExceptionsCatcher.UnsetClickEvent(
                  mCancelButton,
                  CancelButton_Clicked);

            // Indexes 0 and 1 are the two radio buttons created from the two-item option list in
            // BuildComponents.
            mEventExceptionsCatcher.UnsetIsCheckedChangedEvent(
                mRadioButtonGroup.RadioButtons[0],
                RadioButton_CheckedChanged);

            mEventExceptionsCatcher.UnsetIsCheckedChangedEvent(
                mRadioButtonGroup.RadioButtons[1],
                RadioButton_CheckedChanged);
        }

        void SwitchButton_Clicked(object sender, EventArgs e)
        {
            // Only the shelve option (index 0) can overwrite existing shelves, so only that option
            // asks. Declining the confirmation returns early and leaves the dialog open for
            // another choice.
            if (mWarnOverwriteExistingShelves &&
                mRadioButtonGroup.GetCheckedRadioButtonIndex() == 0 &&
                !AskForOverwriteConfirmation())
                return;

            // Index 0 (shelve and switch) closes with No, and any other selection closes with Yes;
            // ConfirmContinue maps these back to actions.
            if (mRadioButtonGroup.GetCheckedRadioButtonIndex() == 0)
            {
                Close(DialogResult.No);
                return;
            }

            Close(DialogResult.Yes);
        }

        bool AskForOverwriteConfirmation()
        {
            // True only if the user picks the accept button; Cancel or any other result gives
            // false.
            return MessageBox.ShowCustomMessage(
                        this,
                        PlasticLocalization.GetString(PlasticLocalization.Name.OverwriteShelvesTitle),
                        PlasticLocalization.GetString(PlasticLocalization.Name.OverwriteShelvesMessage),
                        PlasticLocalization.GetString(PlasticLocalization.Name.ScmExtAccept),
                        null,
                        PlasticLocalization.GetString(PlasticLocalization.Name.Cancel),
                        MessageBoxIcon.Warning,
                        DialogResult.Yes) == DialogResult.Yes;
        }

        void CancelButton_Clicked(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        void RadioButton_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // Without the warning flag, mWarningPanel is null, so this return also keeps the next
            // line from dereferencing it.
            if (!mWarnOverwriteExistingShelves)
                return;

            // The warning is visible exactly while the shelve option, index 0, is checked.
            mWarningPanel.IsVisible = mRadioButtonGroup.
                                GetCheckedRadioButtonIndex() == 0;
        }

        void BuildComponents(
            string srcObject,
            string dstObject,
            bool canBringPendingChanges,
            bool warnOverwriteExistingShelves,
            out Button switchButton,
            out Button cancelButton,
            out RadioButtonGroup radioButtonGroup,
            out Panel warningPanel)
        {
            string radioButtonGroupName = "ShelveAndSwitchRadioGroup";

            // The order matters. Index 0 is shelve-and-switch, formatted with the source object,
            // and index 1 is do-not-shelve, formatted with the destination object. The click and
            // checked handlers rely on these indexes.
            List<string> options = new()
            {
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ShelveAndSwitchRadioOption,
                    srcObject),
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.DoNotShelveRadioOption,
                    dstObject),
            };

            radioButtonGroup = ControlBuilder.Buttons.
                                CreateRadioButtonGroup(
                                    radioButtonGroupName,
                                    options,
                                    TextTrimming.CharacterEllipsis);

            radioButtonGroup.RadioButtons[0].FontWeight = FontWeight.DemiBold;
            radioButtonGroup.RadioButtons[1].FontWeight = FontWeight.DemiBold;

            mEventExceptionsCatcher.SetIsCheckedChangedEvent(
                radioButtonGroup.RadioButtons[0],
                RadioButton_CheckedChanged);
            mEventExceptionsCatcher.SetIsCheckedChangedEvent(
                radioButtonGroup.RadioButtons[1],
                RadioButton_CheckedChanged);

            // When pending changes can't be brought over, the do-not-shelve option is disabled and
            // only the shelve option stays selectable.
            if (!canBringPendingChanges)
                radioButtonGroup.RadioButtons[1].IsEnabled = false;

            switchButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.SwitchButton));
            // IsDefault and IsCancel let Enter trigger Switch and Escape trigger Cancel.
            switchButton.IsDefault = true;

            mEventExceptionsCatcher.SetClickEvent(
                switchButton, SwitchButton_Clicked);

            cancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.Cancel));
            cancelButton.IsCancel = true;

            mEventExceptionsCatcher.SetClickEvent(
                cancelButton, CancelButton_Clicked);

            Image image = CreateImage();
            image.VerticalAlignment = VerticalAlignment.Top;

            StackPanel panel = new();

            TextBlock questionText = ControlBuilder.TextBlocks.CreateMultilineTextBlock(
               PlasticLocalization.GetString(PlasticLocalization.Name.DirtyBranchchQuestion));
            questionText.Margin = ControlBuilder.Margin.DefaultBottom * 2;

            panel.Children.Add(questionText);
            panel.Children.Add(
                CreateRadioButtonAndExplanation(
                    radioButtonGroup.RadioButtons[0],
                    PlasticLocalization.GetString(PlasticLocalization.Name.ShelveAndSwitchExplanation)));

            panel.Children.Add(
                CreateRadioButtonAndExplanation(
                    radioButtonGroup.RadioButtons[1],
                    PlasticLocalization.GetString(PlasticLocalization.Name.DoNotShelveExplanation)));

            // warningPanel stays null unless the flag is set; RadioButton_CheckedChanged checks
            // the same flag before touching it.
            warningPanel = null;
            if (warnOverwriteExistingShelves)
            {
                warningPanel = CreateOverwriteExistingShelvesWarningPanel();
                warningPanel.Margin = ControlBuilder.Margin.DefaultTop * 2;

                panel.Children.Add(warningPanel);
            }

            DockPanel dockPanel = new();

            // The image and the text panel fill two of the AddChildren slots, and the nulls leave
            // the others empty.
            dockPanel.AddChildren(
                null,
                image,
                panel,
                null,
                null);

            AddComponents(dockPanel);
            // mSwitchButton and mCancelButton already hold the buttons here, through the out
            // parameters assigned above.
            AddButtons(mSwitchButton, mCancelButton, null);
        }

        Panel CreateOverwriteExistingShelvesWarningPanel()
        {
            StackPanel panel = new();

            panel.Orientation = Orientation.Horizontal;
            panel.Spacing = 5;

            Image warningImage = ControlBuilder.Images.CreateImage(
                PlasticImages.GetImage(PlasticImages.Name.WarnWithCircle,
                ThemeBrushes.Name.WarningIconWhite), 20);

            TextBlock warningLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.OverwriteShelvesLabel));
            warningLabel.VerticalAlignment = VerticalAlignment.Center;
            warningLabel.FontSize = ThemeFontSizes.GetFontSize(
                ThemeFontSizes.Name.MediumTableRow);

            panel.Children.Add(warningImage);
            panel.Children.Add(warningLabel);

            return panel;
        }

        static Image CreateImage()
        {
            PlasticImages.Name imageName = PlasticImages.Name.BigWarnYellowTriangle;

            Image image = ControlBuilder.Images.
                            CreateImage(PlasticImages.GetImage(imageName));

            // Gives a 48 by 48 icon, with 20 units of right margin separating it from the text.
            image.Width = image.Height = 48;
            image.Margin = new Thickness(0, 0, 20, 0);

            return image;
        }

        static Panel CreateRadioButtonAndExplanation(
            RadioButton radioButton, string explanationText)
        {
            StackPanel panel = new ();

            // Clearing MinHeight lets the radio button size to its own content.
            radioButton.MinHeight = 0;

            TextBlock explanationTextBlock = ControlBuilder.TextBlocks.CreateDescriptionTextBlock(
               explanationText);
            // A left margin of 25 indents the explanation under the radio button's label.
            explanationTextBlock.Margin = new Thickness(25, 0, 0, 0);
            explanationTextBlock.TextWrapping = TextWrapping.Wrap;

            panel.Margin = ControlBuilder.Margin.DefaultBottom * 2;

            panel.Children.Add(radioButton);
            panel.Children.Add(explanationTextBlock);

            return panel;
        }

        const int DIALOG_WIDTH = 540;

        readonly bool mWarnOverwriteExistingShelves;
        readonly Button mSwitchButton;
        readonly Button mCancelButton;
        readonly RadioButtonGroup mRadioButtonGroup;
        readonly Panel mWarningPanel;
    }
}
