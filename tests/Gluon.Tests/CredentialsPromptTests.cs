/*
 * Signs in through the credentials prompt in a headless Avalonia session, with a users file in the
 * config directory pairing user alice with password secret. A dialog handler is registered before
 * the prompt is opened, so it can fill the dialog the prompt shows. The handler first submits a
 * wrong password, waits for the validation label to mention a password, then submits the right
 * one. The test checks the first error, the returned credentials and the stored account list.
 */
using System.IO;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;

using Codice.CM.Common;
using Codice.Client.Common.Connection.AskCredentialsToUser;

using PlasticGui.WorkspaceWindow.Home;

using PlasticAvalonia.Home.Repositories.Accounts.CreateAccount;
using PlasticAvalonia.Ui;

using Xunit;

namespace Gluon.Tests
{
    public class CredentialsPromptTests : TempConfigDir
    {
        [AvaloniaFact]
        public void SignsInWithTheStoreUsersPasswordAndSavesTheAccount()
        {
            File.WriteAllLines(Path.Combine(ConfigDir, "users.conf"), new string[] { "alice:secret" });
            Window owner = Ui.ShowOwner();
            string firstError = null;

            Ui.WhenDialogShown(owner, dialog =>
            {
                SignInOnPremisesView view = ((CreateAccountDialog)dialog).CreateAccountPanel.SignInOnPremisesView;
                view.UserNameEntry.Text = "alice";
                view.PasswordEntry.Text = "wrong";
                Ui.Click(view.SignInButton);
                // The retry waits for the first rejection message, so firstError holds that
                // message when the assertion reads it.
                Ui.When(() => view.ValidationArea.Label.Text.Contains("password"), () =>
                {
                    firstError = view.ValidationArea.Label.Text;
                    view.PasswordEntry.Text = "secret";
                    Ui.Click(view.SignInButton);
                });
            });

            DialogData result = new CredentialsUIImpl(() => owner).AskUserForCredentials(
                "localhost:8087", SEIDWorkingMode.UPWorkingMode);

            Assert.Contains("Wrong password", firstError);
            Assert.True(result.Result);
            Assert.Equal("alice", result.Credentials.User.Data);
            // Only one account is expected even though sign-in was tried twice, and it records the
            // server passed to the prompt.
            UserAccount account = Assert.Single(UserAccounts.Load());
            Assert.Equal("localhost:8087", account.Server);
        }

    }
}
