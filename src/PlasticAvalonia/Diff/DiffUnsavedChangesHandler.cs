/*
 * Asks the user what to do with unsaved diff edits, offering Save, Cancel and Don't Save. Each
 * overload returns early and reports no cancellation when there is nothing to check or no unsaved
 * changes. Otherwise it shows a localized question and hands the result to IsCancelled, which runs
 * the target's SaveChanges when the user picks saving. The async overload uses a message box owned
 * by the diff window and returns the cancel flag; the other three use GuiMessage synchronously and
 * report the flag through an out parameter.
 */
using System.Threading.Tasks;

using Avalonia.Controls;

using Codice.Client.Common;
using static Codice.Client.Common.GuiMessage;
using PlasticGui;

namespace PlasticAvalonia.Diff
{
    internal static class DiffUnsavedChangesHandler
    {
        /// <summary>
        /// Returns true only when the user cancels; false means the caller can go on, either
        /// because nothing was unsaved or because the chosen answer was not a cancel.
        /// </summary>
        internal static async Task<bool> HandleUnsavedChanges(
            PlasticAvalonia.WorkspaceWindow.Views.Diff.DiffWindow diffWindow)
        {
            if (diffWindow?.DiffView?.DiffViewer == null)
                return false;

            if (!diffWindow.DiffView.DiffViewer.HasUnsavedChanges())
                return false;

            // Brought to the front before the owned message box opens, so the question is shown
            // over the window holding the edits.
            diffWindow.BringToFront();

            AppUiFramework.DialogResult result = await AppUiFramework.Controls.MessageBox.ShowQuestionAsync(
                diffWindow,
                GetTitle(),
                GetMessage(),
                GetSaveButtonText(),
                GetCancelButtonText(),
                GetDontSaveButtonText());

            return IsCancelled(result, diffWindow.DiffView.DiffViewer.SaveChanges);
        }

        internal static void HandleUnsavedChanges(
            DiffViewer diffViewer,
            out bool cancel)
        {
            // Defaults to not cancelled, so every early return lets the caller continue.
            cancel = false;

            if (diffViewer == null)
                return;

            if (!diffViewer.HasUnsavedChanges())
                return;

            GuiMessageResponseButton result = GuiMessage.ShowQuestion(
                GetTitle(),
                GetMessage(),
                GetSaveButtonText(),
                GetCancelButtonText(),
                GetDontSaveButtonText());

            cancel = IsCancelled(result, diffViewer.SaveChanges);
        }

        internal static void HandleUnsavedChanges(
            DiffAvalonia.DiffControl diffControl,
            out bool cancel)
        {
            cancel = false;

            if (diffControl == null)
                return;

            if (!diffControl.HasUnsavedChanges())
                return;

            GuiMessageResponseButton result = GuiMessage.ShowQuestion(
                GetTitle(),
                GetMessage(),
                GetSaveButtonText(),
                GetCancelButtonText(),
                GetDontSaveButtonText());

            cancel = IsCancelled(result, diffControl.SaveChanges);
        }

        internal static void HandleUnsavedChanges(
            ContentControl contentControl,
            out bool cancel)
        {
            cancel = false;

            if (!contentControl.HasUnsavedChanges())
                return;

            GuiMessageResponseButton result = GuiMessage.ShowQuestion(
                GetTitle(),
                GetMessage(),
                GetSaveButtonText(),
                GetCancelButtonText(),
                GetDontSaveButtonText());

            cancel = IsCancelled(result, contentControl.SaveChanges);
        }

        static string GetTitle()
        {
            return PlasticLocalization.GetString(
                PlasticLocalization.Name.UnsavedDiffChangesTitle);
        }

        static string GetMessage()
        {
            return PlasticLocalization.GetString(
                PlasticLocalization.Name.UnsavedDiffChangesMessage);
        }

        static string GetSaveButtonText()
        {
            return PlasticLocalization.GetString(
                PlasticLocalization.Name.SaveButton);
        }

        static string GetCancelButtonText()
        {
            return PlasticLocalization.GetString(
                PlasticLocalization.Name.CancelButton);
        }

        static string GetDontSaveButtonText()
        {
            return PlasticLocalization.GetString(
                PlasticLocalization.Name.DontSaveButton);
        }

        /// <summary>
        /// Button1 runs saveChanges and then reports no cancellation; Button2 or Cancel reports
        /// cancellation without saving; any other result continues without saving. If saveChanges
        /// throws, the exception leaves this method.
        /// </summary>
        static bool IsCancelled(AppUiFramework.DialogResult result, System.Action saveChanges)
        {
            switch (result)
            {
                case AppUiFramework.DialogResult.Button1:
                    saveChanges();
                    break;
                case AppUiFramework.DialogResult.Button2:
                case AppUiFramework.DialogResult.Cancel:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Button1 runs saveChanges before reporting no cancellation, and a Cancel result reports
        /// cancellation.
        /// </summary>
        static bool IsCancelled(GuiMessageResponseButton result, System.Action saveChanges)
        {
            switch (result)
            {
                case GuiMessageResponseButton.Button1:
                    saveChanges();
                    break;
                case GuiMessageResponseButton.Cancel:
                    return true;
            }

            return false;
        }
    }
}
