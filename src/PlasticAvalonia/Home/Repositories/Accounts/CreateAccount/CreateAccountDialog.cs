/*
 * Shows a modal account dialog whose content is a CreateAccountPanel set up for one of four modes:
 * adding an account, editing an account's credentials, requesting credentials for a server, or
 * requesting them for a server with a working mode. Each entry point builds the dialog through a
 * private factory and shows it over the parent window. When the dialog closes with
 * DialogResult.Ok, the entry point returns the panel's credentials and account type; any other
 * result gives null. The panel drives the dialog back through IContainer to activate or close it.
 * The async entry points also catch exceptions, report them and return null, while the synchronous
 * ones let exceptions propagate.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

using Codice.CM.Common;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Home;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

namespace PlasticAvalonia.Home.Repositories.Accounts.CreateAccount
{
    internal class CreateAccountDialog : PlasticDialog, CreateAccountPanel.IContainer, IDisposable
    {
        internal CreateAccountPanel CreateAccountPanel { get => mCreateAccountPanel; }

        /// <summary>
        /// Holds what the panel contained when the dialog closed with Ok; UserName reads the user
        /// data out of the credentials.
        /// </summary>
        internal class CreateAccountResult
        {
            internal readonly Credentials Credentials;
            internal readonly UserAccount.Type Type;

            internal string UserName { get => Credentials.User.Data; }

            internal CreateAccountResult(
                Credentials credentials,
                UserAccount.Type accountType)
            {
                Credentials = credentials;
                Type = accountType;
            }
        }

        /// <summary>
        /// Awaits the modal dialog without blocking. A failure anywhere, including while building
        /// the dialog, is reported through ExceptionsHandler and becomes null, so callers cannot
        /// tell a cancel from an error.
        /// </summary>
        internal static async Task<CreateAccountResult> CreateAccountAsync(
            string userName,
            IPlasticWebRestApi restApi,
            Window parent)
        {
            try
            {
                using (CreateAccountDialog dialog = CreateAccount(userName, restApi))
                {
                    // The result is the value passed to Close, either by the panel through
                    // IContainer.Close or by the Escape handler.
                    var result = await dialog.ShowDialog<DialogResult>(parent);

                    if (result != DialogResult.Ok)
                        return null;

                    return new CreateAccountResult(
                        dialog.mCreateAccountPanel.AccountCredentials,
                        dialog.mCreateAccountPanel.AccountType);
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
                return null;
            }
        }

        internal static async Task<CreateAccountResult> EditCredentialsAsync(
            UserAccount accountToEdit,
            IPlasticWebRestApi restApi,
            Window parent)
        {
            try
            {
                using (CreateAccountDialog dialog = EditCredentials(accountToEdit, restApi))
                {
                    var result = await dialog.ShowDialog<DialogResult>(parent);

                    if (result != DialogResult.Ok)
                        return null;

                    return new CreateAccountResult(
                        dialog.mCreateAccountPanel.AccountCredentials,
                        dialog.mCreateAccountPanel.AccountType);
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// Blocks on ShowDialogSync until the dialog closes; unlike the async entry points,
        /// exceptions are not caught here.
        /// </summary>
        internal static CreateAccountResult RequestCredentialsForServer(
            string server,
            IPlasticWebRestApi restApi,
            Window parent)
        {
            using (CreateAccountDialog dialog = RequestCredentials(server, restApi))
            {
                var result = dialog.ShowDialogSync<DialogResult>(parent);

                if (result != DialogResult.Ok)
                    return null;

                return new CreateAccountResult(
                    dialog.mCreateAccountPanel.AccountCredentials,
                    dialog.mCreateAccountPanel.AccountType);
            }
        }

        internal static CreateAccountResult RequestCredentialsForServerWithWorkingMode(
            string server,
            SEIDWorkingMode workingMode,
            IPlasticWebRestApi restApi,
            Window parent)
        {
            using (CreateAccountDialog dialog = RequestCredentialsWithWorkingMode(
                server, workingMode, restApi))
            {
                var result = dialog.ShowDialogSync<DialogResult>(parent);

                if (result != DialogResult.Ok)
                    return null;

                return new CreateAccountResult(
                    dialog.mCreateAccountPanel.AccountCredentials,
                    dialog.mCreateAccountPanel.AccountType);
            }
        }

        /// <summary>
        /// Releases the panel and detaches the closing handler hooked in InitializeWindow.
        /// </summary>
        void IDisposable.Dispose()
        {
            mCreateAccountPanel.Dispose();

            mEventExceptionsCatcher.UnsetClosingEvent(this, Window_Closing);
            mEventExceptionsCatcher.SetKeyDownEvent(this, Dialog_KeyDown);
        }

        void CreateAccountPanel.IContainer.Activate()
        {
            Activate();
        }

        /// <summary>
        /// Lets the panel end the dialog; the result passed here is what the entry points compare
        /// against DialogResult.Ok.
        /// </summary>
        void CreateAccountPanel.IContainer.Close(DialogResult dialogResult)
        {
            Close(dialogResult);
        }

        /// <summary>
        /// The dialog is created first so it can be handed to the panel factory, and then the panel
        /// is set as the window content.
        /// </summary>
        static CreateAccountDialog CreateAccount(string userName, IPlasticWebRestApi restApi)
        {
            var dialog = new CreateAccountDialog(PlasticLocalization.GetString(PlasticLocalization.Name.AddAccount));
            dialog.mCreateAccountPanel = CreateAccountPanel.CreateAccount(
                userName, false, restApi, dialog, dialog);
            dialog.Content = dialog.mCreateAccountPanel;
            return dialog;
        }

        static CreateAccountDialog EditCredentials(UserAccount accountToEdit, IPlasticWebRestApi restApi)
        {
            var dialog = new CreateAccountDialog(PlasticLocalization.GetString(PlasticLocalization.Name.EditCredentialsDialogTitle));
            dialog.mCreateAccountPanel = CreateAccountPanel.EditCredentials(accountToEdit, restApi, dialog, dialog);
            dialog.Content = dialog.mCreateAccountPanel;
            return dialog;
        }

        /// <summary>
        /// Uses the same title as editing credentials; only the panel mode differs.
        /// </summary>
        static CreateAccountDialog RequestCredentials(string server, IPlasticWebRestApi restApi)
        {
            var dialog = new CreateAccountDialog(PlasticLocalization.GetString(PlasticLocalization.Name.EditCredentialsDialogTitle));
            dialog.mCreateAccountPanel = CreateAccountPanel.RequestCredentialsForServer(server, restApi, dialog, dialog);
            dialog.Content = dialog.mCreateAccountPanel;
            return dialog;
        }

        static CreateAccountDialog RequestCredentialsWithWorkingMode(
            string server, SEIDWorkingMode workingMode, IPlasticWebRestApi restApi)
        {
            var dialog = new CreateAccountDialog(PlasticLocalization.GetString(PlasticLocalization.Name.EditCredentialsDialogTitle));
            dialog.mCreateAccountPanel = CreateAccountPanel.RequestCredentialsForServerWithWorkingMode(server, workingMode, restApi, dialog, dialog);
            dialog.Content = dialog.mCreateAccountPanel;
            return dialog;
        }

        /// <summary>
        /// The constructor is private, so dialogs come only from the factories, and each factory
        /// sets mCreateAccountPanel before the window is shown.
        /// </summary>
        CreateAccountDialog(string title)
        {
            InitializeWindow(title);
        }

        void InitializeWindow(string title)
        {
            Title = title;

            Icon = PlasticImages.GetApplicationWindowIcon();
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.DialogBackground);
            Padding = new Thickness(0);
            Width = WIDTH;
            CanResize = false;

            // Both handlers are wired through the shared EventExceptionsCatcher, the same object
            // Dispose uses to unhook them.
            mEventExceptionsCatcher.SetClosingEvent(this, Window_Closing);
            mEventExceptionsCatcher.SetKeyDownEvent(this, Dialog_KeyDown);
        }

        /// <summary>
        /// Releases the panel as soon as the window starts closing, whether through Ok, Cancel or
        /// Escape.
        /// </summary>
        void Window_Closing(object sender, CancelEventArgs args)
        {
            ((IDisposable)this).Dispose();
        }

        /// <summary>
        /// Escape cancels the dialog from anywhere inside it, and marking the event handled stops
        /// it from reaching other handlers. Other keys pass through untouched.
        /// </summary>
        void Dialog_KeyDown(object sender, KeyEventArgs args)
        {
            if (args.Key != Key.Escape)
                return;

            args.Handled = true;
            Close(DialogResult.Cancel);
        }

        /// <summary>
        /// Set by a factory right after construction and never reassigned.
        /// </summary>
        CreateAccountPanel mCreateAccountPanel;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// Fixed width applied in InitializeWindow; CanResize is off, so the user cannot change it.
        /// </summary>
        const int WIDTH = 450;
    }
}
