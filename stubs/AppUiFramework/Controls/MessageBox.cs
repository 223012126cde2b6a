// Stand-in for the AppUiFramework UI toolkit: modal message boxes that return the button the user pressed.
using Avalonia.Controls;
using Avalonia.Layout;

namespace AppUiFramework.Controls
{
    public enum MessageBoxButtons
    {
        Ok,
        YesNo,
        YesNoCancel
    }

    public enum MessageBoxIcon
    {
        None,
        Information,
        Warning,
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

        class MessageBoxDialog : PlasticDialog
        {
            internal MessageBoxDialog(
                string title, string message,
                string positiveButtonText, string neutralButtonText, string negativeButtonText,
                Control extraContent)
            {
                Title = title;
                Width = DIALOG_WIDTH;

                SetExplanation(message);

                if (extraContent != null)
                    AddComponents(extraContent);

                AddButtons(
                    CreateButton(positiveButtonText, DialogResult.Ok),
                    CreateButton(neutralButtonText, DialogResult.Cancel),
                    CreateButton(negativeButtonText, DialogResult.No));
            }

            Button CreateButton(string text, DialogResult result)
            {
                if (text == null)
                    return null;

                Button button = result == DialogResult.Ok ?
                    ControlBuilder.Buttons.CreatePrimaryButton(text) :
                    ControlBuilder.Buttons.CreateButton(text);
                button.IsDefault = result == DialogResult.Ok;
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
