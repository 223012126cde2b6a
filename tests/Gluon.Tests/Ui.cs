/*
 * Helpers that drive a headless Avalonia UI from tests by pumping the dispatcher on the test
 * thread. When polls a condition on a 20 ms dispatcher timer and runs its action once the
 * condition holds. RunJobsUntil uses it to cancel a nested main loop, so a wait ends on the
 * condition or after 5 s without throwing. WhenDialogShown builds on When and must be registered
 * before the call that opens a modal dialog, because that call blocks until the dialog closes. The
 * remaining helpers find controls after flushing pending jobs, raise clicks directly, and set up
 * an "open with" program that copies files.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Open;

namespace Gluon.Tests
{
    internal static class Ui
    {
        /// <summary>
        /// Dialogs under test need an owner window that is visible.
        /// </summary>
        internal static Window ShowOwner()
        {
            Window result = new Window();
            result.Show();
            return result;
        }

        internal static void WhenDialogShown(Window owner, Action<Window> action)
        {
            // The most recently owned window is taken as the dialog just opened. The action runs
            // only once.
            When(() => owner.OwnedWindows.Count > 0, () => action(owner.OwnedWindows.Last()));
        }

        internal static void When(Func<bool> condition, Action action)
        {
            // Returning true keeps the timer running and false stops it, so the action runs at
            // most once. If the condition never holds, polling goes on for the rest of the
            // session.
            DispatcherTimer.Run(() =>
            {
                if (!condition())
                    return true;

                action();
                return false;
            }, TimeSpan.FromMilliseconds(POLL_MS));
        }

        internal static void RunJobsUntil(Func<bool> condition)
        {
            // The token source cancels itself after TIMEOUT_MS, so whichever comes first, the
            // condition or the timeout, ends the loop below.
            using (CancellationTokenSource loopEnd = new CancellationTokenSource(TIMEOUT_MS))
            {
                When(condition, loopEnd.Cancel);
                // Runs queued dispatcher work, including completions that background jobs post to
                // the UI thread, until the token is cancelled.
                Dispatcher.UIThread.MainLoop(loopEnd.Token);
            }
        }

        internal static T[] Descendants<T>(Control control)
        {
            // Flushes pending layout and templating so newly shown controls are part of the visual
            // tree before it is walked.
            Dispatcher.UIThread.RunJobs();
            return control.GetVisualDescendants().OfType<T>().ToArray();
        }

        internal static Button ButtonWith(Control control, string text)
        {
            return Descendants<Button>(control).First(b => (b.Content as string) == text);
        }

        internal static void Click(Button button)
        {
            button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        /// Registers one "open with" entry that runs /bin/cp -t into a fresh "copies" folder, so
        /// opening a revision with it leaves a file a test can read. Returns that folder.
        /// </summary>
        internal static string ConfigureACopyProgramToOpenWith(string tempDir)
        {
            string result = Directory.CreateDirectory(Path.Combine(tempDir, "copies")).FullName;
            PlasticGuiConfig.WriteSection("OpenWith", JsonSerializer.SerializeToNode(new[]
                { new OpenWithProgram { Header = "Copy", Path = "/bin/cp", Arguments = "-t " + result } }));
            return result;
        }

        internal static void ClickOpenWithCopy(ContextMenu menu)
        {
            // Finds the Open submenu, then the single custom entry whose localized header carries
            // the "Copy" name. Single throws if zero or several match.
            menu.Items.OfType<MenuItem>().First(item => item.Header as string ==
                    PlasticLocalization.GetString(PlasticLocalization.Name.MenuOpen))
                .Items.OfType<MenuItem>().Single(item => item.Header as string ==
                    PlasticLocalization.GetString(PlasticLocalization.Name.MenuOpenWithCustom, "Copy"))
                .RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        }

        const int POLL_MS = 20;
        const int TIMEOUT_MS = 5000;
    }
}
