/*
 * Opens XMergeWindow for a merge and returns a task that completes when the window closes. The
 * window is modal over an owner when one is given, and a plain window otherwise. Every window gets
 * a style that replaces the template of check boxes carrying the embeddedInTextEditor class with a
 * small bordered box showing a check mark. LaunchWait also reports whether the result file was
 * written while the window was open.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Reactive;
using Avalonia.Styling;

using AppUiFramework;

using Codice.CM.Client.Differences.Merge;

namespace XMergeAvalonia
{
    internal static class XMergeWindowLauncher
    {
        internal static Task LaunchDialogAsync(MergeToolInfo toolInfo, MergeInfo mergeInfo)
        {
            return ShowAsync(GetForegroundWindow.ForApp(Application.Current), toolInfo, mergeInfo);
        }

        /// <summary>
        /// Compares the UTC last-write time before and after the window runs. A missing file counts
        /// as DateTime.MinValue, so creating the file returns true, while leaving it untouched or
        /// removing it returns false.
        /// </summary>
        internal static async Task<bool> LaunchWait(Window owner, MergeToolInfo toolInfo)
        {
            DateTime lastWriteBefore = GetLastWriteTime(toolInfo.ResultFile);

            await ShowAsync(owner, toolInfo, new MergeInfo(toolInfo));

            return GetLastWriteTime(toolInfo.ResultFile) > lastWriteBefore;
        }

        internal static Task ShowAndWaitClose(Window owner, Window window)
        {
            if (owner != null)
                return window.ShowDialog(owner);

            // Without an owner there is no modal dialog to await, so the task is completed from
            // the Closed event instead.
            TaskCompletionSource closed = new TaskCompletionSource();
            window.Closed += (sender, e) => closed.SetResult();
            window.Show();
            return closed.Task;
        }

        static Task ShowAsync(Window owner, MergeToolInfo toolInfo, MergeInfo mergeInfo)
        {
            XMergeWindow window = new XMergeWindow();
            window.Styles.Add(BuildEmbeddedCheckBoxStyle());
            window.Initialize(toolInfo, mergeInfo);

            return ShowAndWaitClose(owner, window);
        }

        static DateTime GetLastWriteTime(string file)
        {
            return File.Exists(file) ? File.GetLastWriteTimeUtc(file) : DateTime.MinValue;
        }

        static Style BuildEmbeddedCheckBoxStyle()
        {
            // Applies only to CheckBox controls that carry the embeddedInTextEditor class, and
            // leaves other check boxes unchanged.
            Style result = new Style(selector => selector.OfType<CheckBox>().Class(EMBEDDED_CHECKBOX_CLASS));
            result.Setters.Add(new Setter(
                TemplatedControl.TemplateProperty,
                new FuncControlTemplate<CheckBox>(BuildEmbeddedCheckBox)));
            return result;
        }

        /// <summary>
        /// The template builds a new check mark for each check box and keeps its visibility in step
        /// with IsChecked, so both null and false hide it. The glyph is 2 points smaller than the
        /// 13-pixel box so it fits inside the border.
        /// </summary>
        static Control BuildEmbeddedCheckBox(CheckBox checkBox, INameScope scope)
        {
            TextBlock checkMark = new TextBlock
            {
                Text = CHECK_MARK,
                FontSize = EMBEDDED_CHECKBOX_SIZE - 2,
                Foreground = Brushes.Black,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            checkBox.GetObservable(ToggleButton.IsCheckedProperty).Subscribe(
                new AnonymousObserver<bool?>(isChecked => checkMark.IsVisible = isChecked == true));

            return new Border
            {
                Width = EMBEDDED_CHECKBOX_SIZE,
                Height = EMBEDDED_CHECKBOX_SIZE,
                BorderThickness = new Thickness(1),
                BorderBrush = Brushes.Gray,
                Background = Brushes.White,
                Child = checkMark
            };
        }

        const string EMBEDDED_CHECKBOX_CLASS = "embeddedInTextEditor";
        const string CHECK_MARK = "\u2713";
        const double EMBEDDED_CHECKBOX_SIZE = 13;
    }
}
