/*
 * Implements IGuiMessage on top of the framework's MessageBox. Each interface method goes through
 * one of a few helpers, which use either standard or custom button texts and can add a learn-more
 * link or a don't-show-again check box. GetMessageBoxIcon turns the message type into an icon, and
 * GetResponse turns the DialogResult into a positive, neutral or negative answer. The boolean
 * overloads return true only for a Positive answer. Dialogs are parented to the window given at
 * construction or, if that is null, to a foreground window found through a function built on first
 * use.
 */
using System;

using Avalonia.Controls;

using AppUiFramework;
using AppUiFramework.Controls;

using Codice.Client.Common;
using static Codice.Client.Common.GuiMessage;

using PlasticGui;

namespace PlasticAvalonia.Ui
{
    internal class PlasticGuiMessage : IGuiMessage
    {
        /// <summary>
        /// window may be null; GetParentWindow then finds a foreground window for each dialog.
        /// </summary>
        internal PlasticGuiMessage(Window window)
        {
            mWindow = window;
        }

        void IGuiMessage.ShowMessage(string title, string message, GuiMessageType messageType)
        {
            ShowMessageWithOkbutton(title, message, messageType);
        }

        void IGuiMessage.ShowError(string message)
        {
            // ShowError has no title parameter, so it uses the default title from
            // GuiMessage.GetTitle.
            ShowMessageWithOkbutton(GuiMessage.GetTitle(), message, GuiMessageType.Error);
        }

        GuiMessageResponseButton IGuiMessage.ShowQuestion(
            string title,
            string message,
            string positiveButtonText,
            string neutralButtonText,
            string negativeButtonText)
        {
            return ShowQuestionWithCustomButtonTexts(
                title, message, positiveButtonText, neutralButtonText, negativeButtonText,
                GuiMessageType.Question);
        }

        GuiMessageResponseButton IGuiMessage.ShowQuestion(
            string title,
            string message,
            string positiveButtonText,
            string neutralButtonText,
            string negativeButtonText,
            GuiMessageType messageType)
        {
            return ShowQuestionWithCustomButtonTexts(
                title,
                message,
                positiveButtonText,
                neutralButtonText,
                negativeButtonText,
                messageType);
        }

        GuiMessageResponseButton IGuiMessage.ShowQuestionWithCheckBox(
            string title,
            string message,
            string positiveButtonText,
            string neutralButtonText,
            string negativeButtonText,
            GuiMessageType messageType,
            MultiLinkLabelData dontShowAgainContent,
            out bool checkBoxValue)
        {
            return ShowQuestionWithCustomButtonTextsAndCheckBox(
                title,
                message,
                positiveButtonText,
                neutralButtonText,
                negativeButtonText,
                GuiMessageType.Question,
                dontShowAgainContent,
                out checkBoxValue);
        }

        bool IGuiMessage.ShowQuestion(string title, string message, string yesButton)
        {
            // The localized "No" goes in the neutral slot and there is no negative button; only
            // the first button counts as true.
            return ShowQuestionWithCustomButtonTexts(
                title,
                message,
                yesButton,
                PlasticLocalization.GetString(PlasticLocalization.Name.No),
                null,
                GuiMessageType.Question) == GuiMessageResponseButton.Positive;
        }

        bool IGuiMessage.ShowQuestionWithLearnMore(
            string title,
            string message,
            string yesButton,
            string noButton,
            MultiLinkLabelData learnMoreContent)
        {
            // noButton fills the neutral slot and the negative slot is null, so only the positive
            // button gives true.
            return ShowQuestionWithCustomButtonTextsAndLearnMore(
                title,
                message,
                yesButton,
                noButton,
                null,
                GuiMessageType.Question,
                learnMoreContent) == GuiMessageResponseButton.Positive;
        }

        bool IGuiMessage.ShowYesNoQuestion(string title, string message)
        {
            return ShowQuestionWithStandardButtonTexts(
                title,
                message,
                MessageBoxButtons.YesNo,
                GuiMessageType.Question) == GuiMessageResponseButton.Positive;
        }

        GuiMessageResponseButton IGuiMessage.ShowYesNoCancelQuestion(string title, string message)
        {
            return ShowQuestionWithStandardButtonTexts(
                title,
                message,
                MessageBoxButtons.YesNoCancel,
                GuiMessageType.Question);
        }

        bool IGuiMessage.ShowYesNoQuestionWithType(string title, string message, GuiMessageType messageType)
        {
            return ShowQuestionWithStandardButtonTexts(
                title,
                message,
                MessageBoxButtons.YesNo,
                messageType) == GuiMessageResponseButton.Positive;
        }

        GuiMessageResponseButton ShowQuestionWithCustomButtonTexts(
            string title,
            string message,
            string positiveButtonText,
            string neutralButtonText,
            string negativeButtonText,
            GuiMessageType type)
        {
            DialogResult result = MessageBox.ShowCustomMessage(
                GetParentWindow(),
                title,
                message,
                positiveButtonText,
                neutralButtonText,
                negativeButtonText,
                GetMessageBoxIcon(type),
                DialogResult.Ok);

            return GetResponse(result);
        }

        GuiMessageResponseButton ShowQuestionWithCustomButtonTextsAndLearnMore(
            string title,
            string message,
            string positiveButtonText,
            string neutralButtonText,
            string negativeButtonText,
            GuiMessageType type,
            MultiLinkLabelData learnMoreContent)
        {
            // The learn-more data is turned into a message box label with
            // MultiLinkLabel.BuildForMessageBox before being passed in.
            DialogResult result = MessageBox.ShowCustomMessageWithLearnMore(
                GetParentWindow(),
                title,
                message,
                positiveButtonText,
                neutralButtonText,
                negativeButtonText,
                GetMessageBoxIcon(type),
                DialogResult.Ok,
                MultiLinkLabel.BuildForMessageBox(learnMoreContent));

            return GetResponse(result);
        }

        GuiMessageResponseButton ShowQuestionWithCustomButtonTextsAndCheckBox(
            string title,
            string message,
            string positiveButtonText,
            string neutralButtonText,
            string negativeButtonText,
            GuiMessageType type,
            MultiLinkLabelData dontShowAgainContent,
            out bool checkBoxValue)
        {
            // checkBoxValue comes straight from the message box and is passed back unchanged
            // through the caller's out parameter.
            DialogResult result = MessageBox.ShowCustomMessageWithDontShowAgainCheckBox(
                GetParentWindow(),
                title,
                message,
                positiveButtonText,
                out checkBoxValue,
                neutralButtonText,
                negativeButtonText,
                GetMessageBoxIcon(type),
                DialogResult.Ok,
                MultiLinkLabel.BuildForMessageBox(dontShowAgainContent));

            return GetResponse(result);
        }

        GuiMessageResponseButton ShowQuestionWithStandardButtonTexts(
            string title,
            string message,
            MessageBoxButtons buttons,
            GuiMessageType type)
        {
            DialogResult result = MessageBox.ShowStandardMessage(
                GetParentWindow(),
                title,
                message,
                buttons,
                GetMessageBoxIcon(type),
                DialogResult.Ok);

            return GetResponse(result);
        }

        void ShowMessageWithOkbutton(string title, string message, GuiMessageType messageType)
        {
            // The DialogResult is ignored because a message with one OK button has no choice to
            // report.
            MessageBox.ShowStandardMessage(
                GetParentWindow(),
                title,
                message,
                AppUiFramework.Controls.MessageBoxButtons.Ok,
                GetMessageBoxIcon(messageType),
                DialogResult.Ok);
        }

        /// <summary>
        /// Starts at Positive, so any DialogResult without a case below also counts as Positive.
        /// Example: Cancel maps to Neutral and No to Negative.
        /// </summary>
        static GuiMessageResponseButton GetResponse(DialogResult dialogResult)
        {
            GuiMessageResponseButton result = GuiMessageResponseButton.Positive;

            switch (dialogResult)
            {
                // A dialog closed without a button (None) is treated like Cancel, not like a
                // refusal.
                case DialogResult.None:
                    result = GuiMessageResponseButton.Neutral;
                    break;
                case DialogResult.Ok:
                    result = GuiMessageResponseButton.Positive;
                    break;
                case DialogResult.Cancel:
                    result = GuiMessageResponseButton.Neutral;
                    break;
                case DialogResult.No:
                    result = GuiMessageResponseButton.Negative;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Any type without a case keeps MessageBoxIcon.None, so no icon is shown.
        /// </summary>
        static MessageBoxIcon GetMessageBoxIcon(GuiMessageType type)
        {
            MessageBoxIcon result = MessageBoxIcon.None;

            switch(type)
            {
                case GuiMessageType.Informational:
                    result = MessageBoxIcon.Information;
                    break;
                case GuiMessageType.Warning:
                    result = MessageBoxIcon.Warning;
                    break;
                case GuiMessageType.Error:
                    result = MessageBoxIcon.Error;
                    break;
                case GuiMessageType.Question:
                    result = MessageBoxIcon.Question;
                    break;
            }

            return result;
        }

        /// <summary>
        /// The explicit window always wins. Otherwise the lookup function is built once and cached,
        /// but called on every dialog, so each dialog is parented to the window that is in the
        /// foreground at that moment.
        /// </summary>
        Window GetParentWindow()
        {
            if (mWindow != null)
                return mWindow;

            if (mGetWindow == null)
            {
                // Built from the running Avalonia application, so this path needs
                // Application.Current to exist when the first dialog is shown.
                mGetWindow = GetForegroundWindow.BuildFunction(Avalonia.Application.Current);
            }

            return mGetWindow();
        }

        Window mWindow;
        Func<Window> mGetWindow;
    }
}
