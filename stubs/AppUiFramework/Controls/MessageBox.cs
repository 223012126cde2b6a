// Stand-in for the AppUiFramework UI toolkit: modal message boxes that return the button the user pressed.
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Layout;

namespace AppUiFramework.Controls
{
    public enum MessageBoxButtons
    {
        Ok,
        OK = Ok,
        YesNo,
        YesNoCancel
    }

    public enum MessageBoxIcon
    {
        None,
        Information,
        Warning,
        Warn = Warning,
        Error,
        Question
    }

    public static class MessageBox
    {
        public static DialogResult ShowStandardMessage(
            Window parent, string title, string message,
            MessageBoxButtons buttons, MessageBoxIcon icon, DialogResult defaultResult)
        {
            switch (buttons)
            {
                case MessageBoxButtons.YesNo:
                    return ShowCustomMessage(parent, title, message,
                        YES, NO, null, icon, defaultResult);
                case MessageBoxButtons.YesNoCancel:
                    return ShowCustomMessage(parent, title, message,
                        YES, CANCEL, NO, icon, defaultResult);
                default:
                    return ShowCustomMessage(parent, title, message,
                        OK, null, null, icon, defaultResult);
            }
        }

        public static DialogResult ShowCustomMessage(
            Window parent, string title, string message,
            string positiveButtonText, string neutralButtonText, string negativeButtonText,
            MessageBoxIcon icon, DialogResult defaultResult)
        {
            MessageBoxDialog dialog = new MessageBoxDialog(
                title, message, positiveButtonText, neutralButtonText, negativeButtonText, null);
            return dialog.ShowDialogSync<DialogResult>(parent);
        }

        public static DialogResult ShowCustomMessageWithLearnMore(
            Window parent, string title, string message,
            string positiveButtonText, string neutralButtonText, string negativeButtonText,
            MessageBoxIcon icon, DialogResult defaultResult, Control learnMore)
        {
            MessageBoxDialog dialog = new MessageBoxDialog(
                title, message, positiveButtonText, neutralButtonText, negativeButtonText, learnMore);
            return dialog.ShowDialogSync<DialogResult>(parent);
        }

        public static DialogResult ShowCustomMessageWithDontShowAgainCheckBox(
            Window parent, string title, string message,
            string positiveButtonText, out bool checkBoxValue,
            string neutralButtonText, string negativeButtonText,
            MessageBoxIcon icon, DialogResult defaultResult, Control dontShowAgainContent)
        {
            CheckBox checkBox = new CheckBox();
            checkBox.Content = dontShowAgainContent;

            MessageBoxDialog dialog = new MessageBoxDialog(
                title, message, positiveButtonText, neutralButtonText, negativeButtonText, checkBox);
            DialogResult result = dialog.ShowDialogSync<DialogResult>(parent);

            checkBoxValue = checkBox.IsChecked == true;
            return result;
        }

        public static async Task<(DialogResult, bool)> ShowCustomMessageWithDontShowAgainCheckBoxAsync(
            Window parent, string title, string message,
            string positiveButtonText, string neutralButtonText, string negativeButtonText,
            MessageBoxIcon icon, DialogResult defaultResult, Control dontShowAgainContent)
        {
            CheckBox checkBox = new CheckBox();
            checkBox.Content = dontShowAgainContent;

            MessageBoxDialog dialog = new MessageBoxDialog(
                title, message, positiveButtonText, neutralButtonText, negativeButtonText, checkBox,
                DialogResult.Positive, DialogResult.Neutral);
            DialogResult result = await dialog.ShowDialog<DialogResult>(parent);

            return (result, checkBox.IsChecked == true);
        }

        public static Task<DialogResult> ShowQuestionAsync(
            Window parent, string title, string message,
            string button1Text, string button2Text, string button3Text)
        {
            MessageBoxDialog dialog = new MessageBoxDialog(
                title, message, button1Text, button2Text, button3Text, null,
                DialogResult.Button1, DialogResult.Button2);
            return dialog.ShowDialog<DialogResult>(parent);
        }

        class MessageBoxDialog : PlasticDialog
        {
            internal MessageBoxDialog(
                string title, string message,
                string positiveButtonText, string neutralButtonText, string negativeButtonText,
                Control extraContent,
                DialogResult positiveResult = DialogResult.Ok,
                DialogResult neutralResult = DialogResult.Cancel)
            {
                Title = title;
                Width = DIALOG_WIDTH;

                SetExplanation(message);

                if (extraContent != null)
                    AddComponents(extraContent);

                AddButtons(
                    CreateButton(positiveButtonText, positiveResult),
                    CreateButton(neutralButtonText, neutralResult),
                    CreateButton(negativeButtonText, DialogResult.No));
            }

            Button CreateButton(string text, DialogResult result)
            {
                if (text == null)
                    return null;

                bool bIsPrimary = result == DialogResult.Ok || result == DialogResult.Positive;
                Button button = bIsPrimary ?
                    ControlBuilder.Buttons.CreatePrimaryButton(text) :
                    ControlBuilder.Buttons.CreateButton(text);
                button.IsDefault = bIsPrimary;
                button.Click += (sender, args) => Close(result);
                return button;
            }

            const int DIALOG_WIDTH = 480;
        }

        const string OK = "OK";
        const string YES = "Yes";
        const string NO = "No";
        const string CANCEL = "Cancel";
    }
}
