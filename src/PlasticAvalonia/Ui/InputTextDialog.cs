/*
 * A modal dialog that asks for one line of text. It shows a title, an optional explanation, a
 * labelled text box filled with a default value, a validation area and OK/Cancel buttons. OK trims
 * the text and hands it, the dialog itself as closer, and the progress controls to the caller's
 * callback, so closing after OK is up to that callback. Cancel closes the dialog with a Cancel
 * result. Click handlers are attached through one exception catcher while the dialog is built and
 * detached through the same catcher in Dispose.
 */
using System;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;

using PlasticLocalization = PlasticGui.PlasticLocalization;
using EntriesPacker = AppUiFramework.EntriesPacker;

namespace PlasticAvalonia.Ui
{
    internal class InputTextDialog : PlasticDialog, IDisposable
    {
        internal TextBox NameEntry { get { return mName; } }
        internal Button OkButton { get { return mOkButton; } }
        internal Button CancelButton { get { return mCancelButton; } }
        /// <summary>
        /// Reads through mProgressControls, which BuildComponents creates last, so this is usable
        /// only once the constructor has finished.
        /// </summary>
        internal TextBox NotificationLabel { get { return mProgressControls.NotificationLabel; } }
        /// <summary>
        /// This same instance wraps both click handlers and must also be the one that removes them
        /// in Dispose.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        internal InputTextDialog(
            int width,
            int horizontalAlignment,
            string dialogTitle,
            string dialogExplanation,
            string okButtonCaption,
            string textBoxLabel,
            string defaultTextBoxValue,
            OkEventHandler onOk)
        {
            // May be null, in which case OK only trims the text and the dialog stays open.
            mOnOk = onOk;

            Title = dialogTitle;
            Width = width;
            BuildComponents(
                horizontalAlignment,
                dialogTitle,
                dialogExplanation,
                okButtonCaption,
                textBoxLabel,
                defaultTextBoxValue);

            // Must follow BuildComponents, because mName is created inside CreateNameArea.
            mName.SelectAllAndFocusAsync();
        }

        /// <summary>
        /// Explicit interface implementation, so it is reachable only through an IDisposable
        /// reference or a using statement.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mOkButton, OkButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Click);
        }

        void OkButton_Click(object sender, EventArgs e)
        {
            // The trimmed value is written back into the box, so "  main  " shows as "main" and is
            // passed as "main".
            mName.Text = mName.Text.Trim();

            // The dialog does not close itself here; the callback gets this dialog as an
            // IPlasticDialogCloser and the progress controls so it can validate, report and close.
            if (mOnOk != null)
                mOnOk(mName.Text, this, mProgressControls);
        }

        void CancelButton_Click(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        void BuildComponents(
            int horizontalAlignment,
            string dialogTitle,
            string dialogExplanation,
            string okButtonCaption,
            string textBoxLabel,
            string defaultTextBoxValue)
        {
            SetTitle(dialogTitle);

            if (!string.IsNullOrEmpty(dialogExplanation))
                SetExplanation(dialogExplanation);

            AddComponents(new Control[]
            {
                CreateNameArea(horizontalAlignment, defaultTextBoxValue, textBoxLabel)
            });

            // Its Progress and Label parts go to mProgressControls below, and the area itself sits
            // left of the buttons.
            ValidationArea validation = new ValidationArea();

            AddLeftPanelInButtonsArea(validation);

            mOkButton = ControlBuilder.Buttons.CreatePrimaryButton(okButtonCaption);
            // IsDefault lets Enter trigger OK, and IsCancel below lets Escape trigger Cancel.
            mOkButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(mOkButton, OkButton_Click);

            mCancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Click);

            AddButtons(mOkButton, mCancelButton, null);

            // Built after the buttons exist because the OK button is the only control passed in
            // the control list.
            mProgressControls = new ProgressControlsForDialogs(
                validation.Progress,
                validation.Label,
                new Control[] { mOkButton });
        }

        Panel CreateNameArea(
            int horizontalAlignment,
            string defaultTextBoxValue,
            string textBoxLabel)
        {
            // Assigned here, not in the constructor, so the text box exists before the constructor
            // selects and focuses it.
            mName = ControlBuilder.TextBoxes.CreateTextBox();
            mName.Text = defaultTextBoxValue;

            return EntriesPacker.CreateEntriesHPanel(
              horizontalAlignment,
              ControlBuilder.TextBlocks.CreateTextBlock(textBoxLabel),
              mName);
        }

        /// <summary>
        /// The callback OK invokes: the trimmed text, an object that can close the dialog, and the
        /// controls for showing progress or validation messages.
        /// </summary>
        internal delegate void OkEventHandler(
            string text,
            PlasticGui.IPlasticDialogCloser closer,
            ProgressControlsForDialogs progressControls);

        ProgressControlsForDialogs mProgressControls;
        TextBox mName;
        Button mOkButton;
        Button mCancelButton;
        OkEventHandler mOnOk;
    }
}
