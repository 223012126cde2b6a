// Stand-in for the Codice client message service: hands each message to the UI that the program registers.
using System;

namespace Codice.Client.Common
{
    public static class GuiMessage
    {
        public enum GuiMessageType
        {
            Informational,
            Warning,
            Error,
            Question
        }

        public enum GuiMessageResponseButton
        {
            Positive,
            Neutral,
            Negative,
            No = Neutral,
            Cancel = Negative,
            Button1 = Positive
        }

        public interface IGuiMessage
        {
            void ShowMessage(string title, string message, GuiMessageType messageType);
            void ShowError(string message);
            GuiMessageResponseButton ShowQuestion(
                string title, string message,
                string positiveButtonText, string neutralButtonText, string negativeButtonText);
            GuiMessageResponseButton ShowQuestion(
                string title, string message,
                string positiveButtonText, string neutralButtonText, string negativeButtonText,
                GuiMessageType messageType);
            GuiMessageResponseButton ShowQuestionWithCheckBox(
                string title, string message,
                string positiveButtonText, string neutralButtonText, string negativeButtonText,
                GuiMessageType messageType, MultiLinkLabelData dontShowAgainContent, out bool checkBoxValue);
            bool ShowQuestion(string title, string message, string yesButton);
            bool ShowQuestionWithLearnMore(
                string title, string message, string yesButton, string noButton,
                MultiLinkLabelData learnMoreContent);
            bool ShowYesNoQuestion(string title, string message);
            GuiMessageResponseButton ShowYesNoCancelQuestion(string title, string message);
            bool ShowYesNoQuestionWithType(string title, string message, GuiMessageType messageType);
        }

        public static void Initialize(IGuiMessage guiMessage)
        {
            mGuiMessage = guiMessage;
        }

        public static string GetTitle()
        {
            return TITLE;
        }

        public static void ShowMessage(string title, string message, GuiMessageType messageType)
        {
            mGuiMessage.ShowMessage(title, message, messageType);
        }

        public static void ShowInformation(string title, string message)
        {
            mGuiMessage.ShowMessage(title, message, GuiMessageType.Informational);
        }

        public static void ShowError(string message)
        {
            mGuiMessage.ShowError(message);
        }

        public static bool ShowQuestion(string title, string message, string yesButton)
        {
            return mGuiMessage.ShowQuestion(title, message, yesButton);
        }

        public static GuiMessageResponseButton ShowQuestion(
            string title, string message,
            string positiveButtonText, string neutralButtonText, string negativeButtonText)
        {
            return mGuiMessage.ShowQuestion(
                title, message, positiveButtonText, neutralButtonText, negativeButtonText);
        }

        public static bool ShowYesNoQuestion(string title, string message)
        {
            return mGuiMessage.ShowYesNoQuestion(title, message);
        }

        public static GuiMessageResponseButton ShowYesNoCancelQuestion(string title, string message)
        {
            return mGuiMessage.ShowYesNoCancelQuestion(title, message);
        }

        static IGuiMessage mGuiMessage;

        const string TITLE = "Gluon";
    }

    public class MultiLinkLabelData
    {
        public readonly string Text;
        public readonly string LinkText;
        public readonly Action LinkAction;

        public MultiLinkLabelData(string text, string linkText, Action linkAction)
        {
            Text = text;
            LinkText = linkText;
            LinkAction = linkAction;
        }
    }
}
