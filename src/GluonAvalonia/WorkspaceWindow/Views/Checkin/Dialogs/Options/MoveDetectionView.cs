/*
 * Builds the move-detection tab of the options dialog as a vertical stack: descriptions, the
 * find-moved checkbox, three dependent matching checkboxes, and a similarity slider with a
 * percentage label. The owning dialog reads and writes these controls through the internal
 * properties, and calls UpdateSliderLabelValue and EnableFindMovedOptions after loading values.
 * Clicking the find-moved checkbox enables or disables the dependent controls, and pointer moves
 * over the slider refresh the percentage label. Dispose removes both handlers that BuildComponents
 * registers through the shared catcher.
 */
using System;

using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Exceptions;

using PlasticGui;
using PlasticGui.WorkspaceWindow.PendingChanges;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Dialogs.Options;

using Codice.Client.Commands;

namespace GluonAvalonia.WorkspaceWindow.Views.Checkin.Dialogs.Options
{
    class MoveDetectionView : StackPanel
    {
        internal CheckBox FindMovedCheckBox { get { return mFindMovedCheckBox; } }
        internal CheckBox MatchBinaryFilesCheckBox { get { return mMatchBinaryFilesCheckBox; } }
        internal CheckBox MatchTextFilesCheckBox { get { return mMatchTextFilesCheckBox; } }
        internal CheckBox PreferSameNameMatchCheckBox { get { return mPreferSameNameMatchCheckBox; } }
        internal Slider Slider { get { return mSlider; } }

        /// <summary>
        /// All controls and handlers are created here, so the properties are set once construction
        /// returns.
        /// </summary>
        internal MoveDetectionView()
        {
            BuildComponents();
        }

        /// <summary>
        /// Switches only the controls that refine move matching. The find-moved checkbox itself
        /// stays enabled, so it can turn them back on.
        /// </summary>
        internal void EnableFindMovedOptions(bool bEnabled)
        {
            mMatchBinaryFilesCheckBox.IsEnabled = bEnabled;
            mMatchTextFilesCheckBox.IsEnabled = bEnabled;
            mPreferSameNameMatchCheckBox.IsEnabled = bEnabled;
            mSlider.IsEnabled = bEnabled;
        }

        /// <summary>
        /// Formats with at most two decimals and no trailing zeros: 80 shows as 80% and 72.456 as
        /// 72.46%.
        /// </summary>
        internal void UpdateSliderLabelValue(double value)
        {
            mSimilarityPercentageValueTextBlock.Text =
                value.ToString("0.##") + "%";
        }

        /// <summary>
        /// Not an IDisposable implementation; the dialog calls it from its own Dispose to remove
        /// the click and pointer-moved handlers registered in BuildComponents.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mFindMovedCheckBox, FindMovedCheckButton_Click);
            mEventExceptionsCatcher.UnsetPointerMovedEvent(mSlider, Slider_PointerChanged);
        }

        /// <summary>
        /// Raised on pointer movement over the slider rather than on value changes, so the label
        /// follows dragging with the mouse.
        /// </summary>
        void Slider_PointerChanged(object sender, EventArgs e)
        {
            UpdateSliderLabelValue(Convert.ToDouble(mSlider.Value));
        }

        /// <summary>
        /// Reads the box's state after the click and enables or disables the dependent controls to
        /// match.
        /// </summary>
        void FindMovedCheckButton_Click(object sender, EventArgs e)
        {
            EnableFindMovedOptions(mFindMovedCheckBox.IsChecked.Value);
        }

        /// <summary>
        /// Adds the children in display order. The Create methods also assign the control fields
        /// and register handlers, so they run before any property is read.
        /// </summary>
        void BuildComponents()
        {
            Avalonia.Controls.TextBlock description = AppUiFramework.ControlBuilder.TextBlocks.CreateMultilineTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.OptionsMovedMatchingViewDescription));

            Avalonia.Controls.TextBlock findMovedDescription =
                PendingChangesOptionsControlBuilder.CreateMultilineIndentedTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.FindMovedDescription));

            Avalonia.Controls.TextBlock movedMatchingDescription =
                AppUiFramework.ControlBuilder.TextBlocks.CreateMultilineTextDescriptorBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.MovedMatchingDescription));
            // A left margin of 50 indents this description beneath the slider row.
            movedMatchingDescription.Margin = new Avalonia.Thickness(50, 5, 0, 0);

            Children.Add(description);
            Children.Add(CreateFindMovedArea());
            Children.Add(findMovedDescription);
            Children.Add(CreateMatchBinaryFilesArea());
            Children.Add(CreateMatchTextFilesArea());
            Children.Add(CreatePreferSameNameMatchArea());
            Children.Add(CreatePercentageArea());
            Children.Add(movedMatchingDescription);
        }

        /// <summary>
        /// The find-moved checkbox is the only checkbox here with a click handler. Its area is
        /// non-indented, while the three dependent areas below it are indented.
        /// </summary>
        Panel CreateFindMovedArea()
        {
            mFindMovedCheckBox = PendingChangesOptionsControlBuilder.CreateDemiBoldCheckBox(
                    PlasticLocalization.GetString(PlasticLocalization.Name.FindMovedCheckboxTitle));
            mEventExceptionsCatcher.SetClickEvent(mFindMovedCheckBox, FindMovedCheckButton_Click);

            Avalonia.Controls.TextBlock description =
                PendingChangesOptionsControlBuilder.CreateMultilineIndentedTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.FindMovedCheckboxDescription));

            return PendingChangesOptionsControlBuilder.CreateNonIndentedArea(
                mFindMovedCheckBox,
                description);
        }

        Panel CreateMatchBinaryFilesArea()
        {
            mMatchBinaryFilesCheckBox = PendingChangesOptionsControlBuilder.CreateDemiBoldCheckBox(
                    PlasticLocalization.GetString(PlasticLocalization.Name.MatchSameExtensionCBTitle));
            Avalonia.Controls.TextBlock description =
                PendingChangesOptionsControlBuilder.CreateMultilineIndentedTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.MatchSameExtensionCBDescription));

            return PendingChangesOptionsControlBuilder.CreateIndentedArea(
                mMatchBinaryFilesCheckBox,
                description);
        }

        Panel CreateMatchTextFilesArea()
        {
            mMatchTextFilesCheckBox = PendingChangesOptionsControlBuilder.CreateDemiBoldCheckBox(
                    PlasticLocalization.GetString(PlasticLocalization.Name.MatchSameExtensionTxtCBTitle));
            Avalonia.Controls.TextBlock description =
                PendingChangesOptionsControlBuilder.CreateMultilineIndentedTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.MatchSameExtensionTxtCBDescription));

            return PendingChangesOptionsControlBuilder.CreateIndentedArea(
                mMatchTextFilesCheckBox,
                description);
        }

        Panel CreatePreferSameNameMatchArea()
        {
            mPreferSameNameMatchCheckBox = PendingChangesOptionsControlBuilder.CreateDemiBoldCheckBox(
                    PlasticLocalization.GetString(PlasticLocalization.Name.PreferSameNameCheckboxTitle));
            Avalonia.Controls.TextBlock description =
                PendingChangesOptionsControlBuilder.CreateMultilineIndentedTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.PreferSameNameCheckboxDescription));

            return PendingChangesOptionsControlBuilder.CreateIndentedArea(
                mPreferSameNameMatchCheckBox,
                description);
        }

        /// <summary>
        /// The slider spans 40 to 100 as a similarity percentage, which GetOptions turns into an
        /// allowed change fraction of 0 to 0.6. The value label starts empty until the owner or a
        /// pointer move sets it.
        /// </summary>
        Panel CreatePercentageArea()
        {
            Avalonia.Controls.TextBlock label =
                AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(PlasticLocalization.Name.SimilarityPercentageTitle));
            label.Margin = new Avalonia.Thickness(25, 0, 0, 0);
            label.FontWeight = FontWeight.DemiBold;

            mSlider = AppUiFramework.ControlBuilder.Sliders.CreateSlider();
            mSlider.Maximum = 100;
            mSlider.Minimum = 40;
            mSlider.Width = 300D;
            mEventExceptionsCatcher.SetPointerMovedEvent(mSlider, Slider_PointerChanged);

            mSimilarityPercentageValueTextBlock =
                AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock(string.Empty);
            mSimilarityPercentageValueTextBlock.VerticalAlignment = VerticalAlignment.Center;

            return EntriesPacker.CreateHPanel(25, label, mSlider, mSimilarityPercentageValueTextBlock);
        }

        CheckBox mFindMovedCheckBox;
        CheckBox mMatchBinaryFilesCheckBox;
        CheckBox mMatchTextFilesCheckBox;
        CheckBox mPreferSameNameMatchCheckBox;
        Slider mSlider;
        TextBlock mSimilarityPercentageValueTextBlock;

        /// <summary>
        /// Registers the click and pointer-moved handlers in BuildComponents and removes them again
        /// in Dispose.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
