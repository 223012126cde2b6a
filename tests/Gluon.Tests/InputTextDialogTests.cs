using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;

using AppUiFramework;

using PlasticAvalonia.Ui;

using Xunit;

namespace Gluon.Tests
{
    public class InputTextDialogTests
    {
        [AvaloniaFact]
        public void OkReturnsTheTypedText()
        {
            string accepted = null;
            InputTextDialog dialog = new InputTextDialog(
                400, 100, "Rename", null, "Rename", "Name", "old",
                (text, closer, progress) =>
                {
                    accepted = text;
                    closer.CloseDialog();
                });

            Window owner = new Window();
            owner.Show();

            Dispatcher.UIThread.Post(() =>
            {
                dialog.NameEntry.Text = "  new name ";
                dialog.OkButton.RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Button.ClickEvent));
            });

            DialogResult result = dialog.ShowDialogSync<DialogResult>(owner);

            Assert.Equal(DialogResult.Ok, result);
            Assert.Equal("new name", accepted);
        }
    }
}
