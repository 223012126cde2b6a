/*
 * Drives two modal prompts headlessly. Each test registers a callback with Ui.WhenDialogShown
 * before calling the blocking method that opens the dialog, so the callback can press buttons
 * while that call waits. The encryption test checks that the prompt rejects an empty entry and
 * that the returned string decrypts to the typed text with the surrounding spaces removed. The
 * question test checks how the pressed button maps to the method's return value.
 */
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;

using Codice.Client.Common;
using Codice.Utils;

using PlasticAvalonia.Ui;

using Xunit;

namespace Gluon.Tests
{
    public class PromptsTests
    {
        [AvaloniaFact]
        public void EncryptionPromptRefusesAnEmptyPasswordAndReturnsTheTypedOneEncrypted()
        {
            Window owner = Ui.ShowOwner();
            string emptyError = null;

            // The handler has to be in place before the prompt opens, because
            // GetEncryptionEncryptedPassword does not return until the dialog closes.
            Ui.WhenDialogShown(owner, dialog =>
            {
                TextBox password = Ui.Descendants<TextBox>(dialog).First(t => t.PasswordChar != default(char));
                Button ok = Ui.Descendants<Button>(dialog).First(b => b.IsDefault);

                // The first press happens with the field still empty; the dialog stays open and
                // its read-only box receives the error text that the first assertion checks.
                Ui.Click(ok);
                emptyError = Ui.Descendants<TextBox>(dialog).First(t => t.IsReadOnly).Text;

                // The leading and trailing spaces are deliberate; the final assertion expects the
                // decrypted value without them.
                password.Text = "  s3cret ";
                Ui.Click(ok);
            });

            string encrypted = new MissingEncryptionPasswordPromptHandler(() => owner)
                .GetEncryptionEncryptedPassword("localhost:8087");

            Assert.False(string.IsNullOrEmpty(emptyError));
            Assert.Equal("s3cret", CryptoServices.GetDecryptedPassword(encrypted));
        }

        [AvaloniaFact]
        public void QuestionReturnsTheButtonTheUserPressed()
        {
            Window owner = Ui.ShowOwner();
            GuiMessage.IGuiMessage messages = new PlasticGuiMessage(owner);

            Ui.WhenDialogShown(owner, dialog => Ui.Click(Ui.ButtonWith(dialog, "No")));
            bool answeredNo = messages.ShowYesNoQuestion("Delete", "Delete the workspace?");

            // "Remove" is the first custom label passed to ShowQuestion, and the assertion expects
            // it to come back as Positive.
            Ui.WhenDialogShown(owner, dialog => Ui.Click(Ui.ButtonWith(dialog, "Remove")));
            GuiMessage.GuiMessageResponseButton custom = messages.ShowQuestion(
                "Locks", "Remove the lock?", "Remove", "Keep", null);

            Assert.False(answeredNo);
            Assert.Equal(GuiMessage.GuiMessageResponseButton.Positive, custom);
        }
    }
}
