/*
 * Keeps the latest status message for one view type and pushes every change through an INotify
 * callback. Each Show* method builds a new Message with its severity and sends it at once, along
 * with the view type given at construction. ClearNotification sends null instead, so the receiver
 * must accept a null message. CurrentMessage and HasSuccessMessage let callers inspect what was
 * last sent.
 */
using System;

using PlasticGui;

namespace PlasticAvalonia.Ui
{
    public class NotifyStatusBar
    {
        public Message CurrentMessage { get { return mCurrentMessage; } }

        public NotifyStatusBar(ViewType viewType, INotify notify)
        {
            mViewType = viewType;
            mNotify = notify;
        }

        public void ClearNotification()
        {
            mCurrentMessage = null;

            // The receiver gets null here, not an empty Message.
            ShowCurrentMessage();
        }

        /// <summary>
        /// Re-sends the stored message, which may be null after ClearNotification or before any
        /// Show* call.
        /// </summary>
        public void ShowCurrentMessage()
        {
            mNotify.ShowMessage(mViewType, mCurrentMessage);
        }

        public void ShowProgress(string message)
        {
            UpdateCurrentMessage(
                    Message.Type.Progress,
                    message);
        }

        public void ShowNotification(string message)
        {
            UpdateCurrentMessage(
                    Message.Type.Info,
                    message);
        }

        public void ShowSuccess(string message)
        {
            UpdateCurrentMessage(
                Message.Type.Success,
                message);
        }

        public void ShowWarning(string message)
        {
            UpdateCurrentMessage(
                Message.Type.Warning,
                message);
        }

        public void ShowError(string message)
        {
            UpdateCurrentMessage(
                Message.Type.Error,
                message);
        }

        public bool HasSuccessMessage()
        {
            // No message yet, or one that was cleared, does not count as success.
            if (mCurrentMessage == null)
                return false;

            return mCurrentMessage.MessageType == Message.Type.Success;
        }

        /// <summary>
        /// Replaces the stored message rather than changing it, so a Message obtained earlier
        /// through CurrentMessage keeps its old readonly contents.
        /// </summary>
        void UpdateCurrentMessage(
            Message.Type messageSeverity,
            string messageText)
        {
            mCurrentMessage = new Message(
                messageSeverity, messageText);

            mNotify.ShowMessage(mViewType, mCurrentMessage);
        }

        public class Message
        {
            public enum Type
            {
                Progress,
                Info,
                Warning,
                Success,
                Error
            }

            public readonly Type MessageType;
            public readonly string MessageText;

            public Message(Type messageSeverity, string messageText)
            {
                MessageType = messageSeverity;
                MessageText = messageText;
            }
        }

        public interface INotify
        {
            void ShowMessage(
                ViewType viewType, Message message);
        }

        /// <summary>
        /// Null until the first Show* call and again after ClearNotification.
        /// </summary>
        Message mCurrentMessage;

        readonly INotify mNotify;
        readonly PlasticGui.ViewType mViewType;
    }
}
