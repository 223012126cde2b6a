/*
 * Supplies an encryption password for a server when one is needed. It does so by showing the
 * encryption configuration dialog through GUIActionRunner, parented to whatever window the
 * supplied function returns at that moment, and returns the encrypted password, or null if the
 * user does not confirm.
 */
using System;

using Avalonia.Controls;
using Codice.Client.Common.Encryption;

using AppUiFramework;

namespace PlasticAvalonia.Ui
{
    internal class MissingEncryptionPasswordPromptHandler :
        ClientEncryptionServiceProvider.IEncryptioPasswordProvider
    {
        internal MissingEncryptionPasswordPromptHandler(Func<Window> getWindow)
        {
            mGetWindow = getWindow;
        }

        public string GetEncryptionEncryptedPassword(string server)
        {
            string result = null;

            // The lambda writes into the captured result; if it has not run by the time
            // RunGuiAction returns, null is returned.
            GUIActionRunner.RunGuiAction(() =>
            {
                Window parentWindow = mGetWindow();

                PlasticGui.EncryptionConfigurationDialogData data =
                    EncryptionConfigurationDialog.RequestEncryptionPassword(
                        server, parentWindow);

                // A false Result means the dialog was not confirmed, so no password is returned.
                if (!data.Result)
                {
                    result = null;
                    return;
                }

                result = data.EncryptedPassword;
            });

            return result;
        }

        Func<Window> mGetWindow;
    }
}
